using System.Globalization;

namespace Dratavo.Diagnostics;

/// <summary>
/// Exception overloads for <see cref="IProgramTrace"/>.
/// </summary>
public static class ProgramTraceExtensions
{
    /// <summary>
    /// Writes the exception's details to the named log with the given severity.
    /// </summary>
    public static void WriteException(this IProgramTrace trace, TraceLevel severity, string logName, Exception exception)
    {
        if (trace == null)
            throw new ArgumentNullException(nameof(trace));

        if (exception == null)
            throw new ArgumentNullException(nameof(exception));

        trace.Write(severity, logName, InternalTraceHelper.FormatErrorMessage(exception, string.Empty));
    }

    /// <summary>
    /// Writes a composite-format message (invariant culture) to the named log.
    /// </summary>
    public static void Write(this IProgramTrace trace, TraceLevel severity, string logName, string format, params object[] arguments)
    {
        if (trace == null)
            throw new ArgumentNullException(nameof(trace));

        trace.Write(severity, logName, string.Format(CultureInfo.InvariantCulture, format, arguments));
    }
}
