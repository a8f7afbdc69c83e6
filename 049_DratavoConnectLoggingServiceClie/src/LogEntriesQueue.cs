/*
 * Passes log events from callers to the file buffer and drives flushing. Appended arrays go to a
 * processing queue whose action tags them with the user name and writes them to the buffer. A full
 * buffer, a scheduler tick or Close triggers a flush that compresses the buffer and calls the
 * uploader.
 */
using Serilog.Events;
using Dratavo.Connect.Common.ActionQueue;
using Dratavo.Connect.LoggingService.Utilities.Scheduled;
using Dratavo.Connect.LoggingService.Utilities.Telemetry;
using Dratavo.Connect.LoggingService.Utilities.UserName;

namespace Dratavo.Connect.LoggingService.Client.Buffer;

public interface ILoggingQueue
{
    int MaxBufferSize { set; }

    void Append(LogEvent logEvent);

    void Append(LogEvent[] logEvents);

    void SetFlushPeriod(TimeSpan period);

    bool Flush();

    void Open();

    void Close();
}

public class LoggingQueue : ILoggingQueue, ISchedulerListener
{
    private readonly ILogBuffer logBuffer;
    private readonly ILogFileCompressor logFileCompressor;
    private readonly IUserNameGetter userNameGetter;
    private readonly ILogFilesUploader logFilesUploader;
    private readonly IPeriodicScheduler periodicFlushScheduler;
    private readonly object flushLock = new();
    private readonly ActionQueueSingleAction<LogEvent[]> loggingEventsProcessingQueue;

    public LoggingQueue(
        ILogBuffer logBuffer,
        ILogFileCompressor logFileCompressor,
        IUserNameGetter userNameGetter,
        ILogFilesUploader logFilesUploader,
        IPeriodicScheduler periodicFlushScheduler
    )
    {
        this.logBuffer = logBuffer;
        this.logFileCompressor = logFileCompressor;
        this.userNameGetter = userNameGetter;
        this.logFilesUploader = logFilesUploader;
        this.periodicFlushScheduler = periodicFlushScheduler;
        loggingEventsProcessingQueue = new(AddLoggingEventsToBuffer);
    }

    public int MaxBufferSize { set => logBuffer.MaxBufferSize = value; }

    public void Open()
    {
        logBuffer.Open();
        periodicFlushScheduler.Register(this);
    }

    public void Append(LogEvent logEvent)
    {
        loggingEventsProcessingQueue.Append([logEvent]);
    }

    public void Append(LogEvent[] logEvents)
    {
        loggingEventsProcessingQueue.Append(logEvents);
    }

    private async Task AddLoggingEventsToBuffer(LogEvent[] logEvents)
    {
        // The user name is looked up once and shared by every event in the batch; Select is lazy,
        // so pairing happens as the buffer enumerates it under its own lock.
        var userName = userNameGetter.TryGetCurrentUserName();

        var logEventsWithUserName = logEvents.Select(x => (x, userName));

        var hasMoreCapacity = logBuffer.Append(logEventsWithUserName);

        if (!hasMoreCapacity)
        {
            // Flush runs on the thread pool and is not awaited, so this action returns without
            // waiting for compression and upload.
            _ = Task.Run(Flush);
        }
    }

    public bool Flush()
    {
        // If a flush is already running, this call returns true at once instead of waiting;
        // Monitor is reentrant, so the Flush called inside Close's lock on the same thread still
        // gets in.
        if (!Monitor.TryEnter(flushLock))
        {
            return true;
        }

        try
        {
            using var _ = LogClientTelemetryHub.Instance?.StartCompression();
            var compressedFilesDirectory = logFileCompressor.CompressIntoFile();
            // LogBufferFile.CompressIntoFile returns its directory even when the buffer is empty,
            // so with it the upload and scheduler restart follow every flush that gets the lock.
            if (compressedFilesDirectory != null)
            {
                logFilesUploader.UploadLogs();
                periodicFlushScheduler.Restart();
            }
        }
        catch
        {
            return false;
        }
        finally
        {
            Monitor.Exit(flushLock);
        }

        return true;
    }

    public void SetFlushPeriod(TimeSpan period)
    {
        if (period == TimeSpan.Zero)
        {
            periodicFlushScheduler.Stop();
            return;
        }
        periodicFlushScheduler.Restart(period, period);
    }

    public void TimeElapsed()
    {
        Flush();
    }

    public void Close()
    {
        // After the processing queue is disposed, the final flush, uploader close and buffer close
        // run while flushLock is held, so no other flush overlaps them.
        loggingEventsProcessingQueue.Dispose();
        lock (flushLock)
        {
            Flush();
            logFilesUploader?.Close();
            logBuffer?.Close();
        }
        periodicFlushScheduler?.Stop();
    }
}
