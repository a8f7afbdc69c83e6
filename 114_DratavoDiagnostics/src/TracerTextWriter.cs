using System.Text;

namespace Dratavo.Diagnostics;

/// <summary>
/// Represents a text writer that redirects output to an underlying <see cref="ITracer"/> implementation.
/// </summary>
/// <remarks>
/// The <see cref="TracerTextWriter"/> class is a derivative of <see cref="TextWriter"/> that provides capabilities for
/// tracing operations through the use of an <see cref="ITracer"/> instance. It buffers written text using an internal
/// <see cref="StringWriter"/> and flushes the text to the tracer output only upon disposal. This allows text to be
/// efficiently batched and traced in a single operation, minimizing intermediate calls.
///
/// The internal buffer is flushed at the point where the writer is disposed, ensuring that tracing operations are
/// finalized properly. The <see cref="TracerTextWriter"/> class is designed to be used in scenarios where tracing
/// messages need to be gathered and delivered to an arbitrary <see cref="ITracer"/> at a controlled rate or synchronized
/// point in an application.
///
/// Dispose this writer once your tracing operation is complete to ensure all buffered content is properly handled.
/// </remarks>
internal class TracerTextWriter : TextWriter
{
    private readonly ITracer _tracer;
    private readonly TraceLevel _traceLevel;
    private readonly StringWriter _writer = new();

    public TracerTextWriter(ITracer tracer, TraceLevel traceLevel)
    {
        _tracer = tracer;
        _traceLevel = traceLevel;
    }

    public override Encoding Encoding => _writer.Encoding;

    /// <summary>
    /// Only the single-character write is overridden. The base TextWriter routes its string and
    /// array writes through it, so all text lands in the buffer.
    /// </summary>
    public override void Write(char value)
    {
        _writer.Write(value);
    }

    protected override void Dispose(bool disposing)
    {
        // Only explicit disposal traces; the finalizer path returns without touching the tracer.
        if (!disposing)
            return;

        // The whole buffer goes out as one message, and it is an empty message if nothing was
        // written.
        _tracer.Write(_traceLevel, _writer.ToString());
        _writer.Dispose();
    }
}
