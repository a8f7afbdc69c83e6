/*
 * Contract for a buffer of log events paired with user names; Append returns false once the buffer
 * is full, which LoggingQueue takes as the cue to flush.
 */
using Serilog.Events;

namespace Dratavo.IoT.LoggingService.Client.Buffer;

public interface ILogBuffer
{
    public int MaxBufferSize { set; }

    public bool Append(LogEvent logEvent, string userName);

    public bool Append(IEnumerable<(LogEvent, string)> logEvents);

    public void Close();

    public void Empty();

    public void Open();

    public MemoryStream ReadIntoMemoryStream();

    public bool IsEmpty();
}
