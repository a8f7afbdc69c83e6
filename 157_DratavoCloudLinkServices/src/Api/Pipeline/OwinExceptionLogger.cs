/*
 * OWIN logger that forwards only exceptions to the program trace, at Error level under the "Owin"
 * stream, and ignores entries that carry none.
 */
using System;
using System.Diagnostics;
using Microsoft.Owin.Logging;
using Dratavo.Diagnostics;

namespace Dratavo.CloudLink.Services.Api.Pipeline
{
    public static class OwinConstants
    {
        /// <summary>
        /// Trace stream name shared by OwinExceptionLogger and OwinExceptionTracer.
        /// </summary>
        public static string OwinTraceStream = "Owin";
    }

    public sealed class OwinExceptionLogger : ILogger
    {
        private readonly IProgramTrace _programTrace;

        public OwinExceptionLogger(IProgramTrace programTrace)
        {
            _programTrace = programTrace ?? throw new ArgumentNullException(nameof(programTrace));
        }

        public bool WriteCore(
            TraceEventType eventType,
            int eventId,
            object state,
            Exception exception,
            Func<object, Exception, string> formatter)
        {
            if (exception != null)
            {
                _programTrace.WriteException(Dratavo.Diagnostics.TraceLevel.Error, OwinConstants.OwinTraceStream, exception);
            }

            // Returns true for every call, whether or not anything was written.
            return true;
        }
    }
}
