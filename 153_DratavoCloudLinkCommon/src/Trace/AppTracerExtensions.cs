using System;

namespace Dratavo.CloudLink.Common.Trace
{
    /// <summary>
    /// Provides a number of useful extensions for <see cref="IAppTracer"/> objects.
    /// </summary>
    public static class AppTracerExtensions
    {
        /// <summary>
        /// Logs an error-level exception message.
        /// </summary>
        /// <param name="tracer">An application logging component.</param>
        /// <param name="exception">An exception object.</param>
        public static void Error(this IAppTracer tracer, Exception exception)
        {
            // A null tracer makes this a no-op; the interpolation prints a null exception as an
            // empty message and otherwise uses the exception's ToString, stack trace included.
            tracer?.Error($"{exception}");
        }
    }
}
