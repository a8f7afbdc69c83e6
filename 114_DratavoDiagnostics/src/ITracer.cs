namespace Dratavo.Diagnostics;

/// <summary>
/// Destination of trace messages; <see cref="TracerExtensions"/> builds the formatted and exception
/// overloads on top of this one call.
/// </summary>
public interface ITracer
{
    /// <summary>
    /// Writes the text with the given severity.
    /// </summary>
    void Write(TraceLevel traceLevel, string text);
}
