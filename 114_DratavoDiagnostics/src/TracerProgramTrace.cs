using System.Diagnostics;

namespace Dratavo.Diagnostics;

/// <summary>
/// Represents the default implementation of <see cref="IProgramTrace"/> interface, that is used to write log messages to a specified
/// <see cref="ITracer"/> instance.
/// </summary>
/// <remarks>
/// Some of the extensions that used to write log messages, defined within the <see cref="TracerExtensions"/>.
/// </remarks>
public sealed class TracerProgramTrace : IProgramTrace
{
    private readonly ITracer _tracer;

    /// <summary>
    /// Represents a default implementation of <see cref="IProgramTrace"/> interface, that is used to write log messages to a specified
    /// <see cref="ITracer"/> instance.
    /// </summary>
    /// <param name="tracer">Destination of the trace messages.</param>
    /// <remarks>
    /// Some of the extensions that used to write log messages, defined within the <see cref="TracerExtensions"/> static class.
    /// </remarks>
    public TracerProgramTrace(ITracer tracer)
    {
        _tracer = tracer ?? throw new ArgumentNullException(nameof(tracer));
    }

    /// <summary>
    /// Gets a <see cref="TraceSwitch"/> instance with the specified name and an empty description.
    /// </summary>
    /// <param name="logName">Name of the switch instance defined in program configuration.</param>
    /// <returns>A new <see cref="TraceSwitch"/> instance.</returns>
    public TraceSwitch GetSwitch(string logName)
    {
        // A new switch is created on every call and nothing is cached, so callers never share an
        // instance.
        return new TraceSwitch(logName, string.Empty);
    }

    /// <summary>
    /// Writes a logging message with a specified severity level to the configured tracer,
    /// prefixed by the log name for contextual information.
    /// </summary>
    /// <param name="severity">The severity level of the log message. Determines the type of information being recorded.</param>
    /// <param name="logName">The name used to identify or categorize the log message.</param>
    /// <param name="message">The message content to be logged.</param>
    public void Write(TraceLevel severity, string logName, string message)
    {
        // The log name and message are arguments, not part of the format, so braces in them are
        // written literally. "Db" and "open" give "[Db] open", and a null log name gives "[]
        // open". The constant format is never blank, so formatting never rejects it.
        _tracer.Write(severity, "[{0}] {1}", logName, message);
    }
}
