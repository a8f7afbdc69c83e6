using Serilog.Events;

namespace Dratavo.IoT.LoggingService.Client.Buffer;

public interface ILoggingQueue
{
    /// <summary>
    /// The number of buffered entries that triggers a flush.
    /// </summary>
    int MaxBufferSize { set; }

    void Append(LogEvent logEvent);
    /// <summary>
    /// Events are queued and written asynchronously.
    /// </summary>
    void Append(LogEvent[] logEvents);

    /// <summary>
    ///     Set a flush timer on a period.
    /// </summary>
    void SetFlushPeriod(TimeSpan period);

    /// <summary>
    ///     Force the buffered log to be compressed and uploaded.
    /// </summary>
    bool Flush();

    void Open();
    void Close();
}
