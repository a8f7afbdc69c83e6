using System.Diagnostics;

namespace Dratavo.Diagnostics;

/// <summary>
/// Program-wide trace that writes messages to named logs.
/// </summary>
public interface IProgramTrace
{
    /// <summary>
    /// Gets the switch that decides which severities of the named log are written.
    /// </summary>
    TraceSwitch GetSwitch(string logName);

    /// <summary>
    /// Writes a message with the given severity to the named log.
    /// </summary>
    void Write(TraceLevel severity, string logName, string message);
}
