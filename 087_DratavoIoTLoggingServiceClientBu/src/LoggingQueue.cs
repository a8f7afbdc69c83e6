/*
 * Accepts log events from callers and passes them through an action queue that appends them to the
 * buffer. It flushes when the buffer reports full or when the periodic scheduler fires. A flush
 * compresses the buffer and triggers an upload, and flushLock lets only one flush run at a time.
 * Open must come before appends. Close shuts down in order: it stops intake, runs a final flush,
 * then closes the uploader and the buffer.
 */
using Serilog.Events;
using Dratavo.IoT.Common.ActionQueue;
using Dratavo.IoT.LoggingService.Utilities.Scheduled;
using Dratavo.IoT.LoggingService.Utilities.Telemetry;
using Dratavo.IoT.LoggingService.Utilities.UserName;

namespace Dratavo.IoT.LoggingService.Client.Buffer;

public class LoggingQueue : ILoggingQueue, ISchedulerListener
{
    private readonly ILogBuffer logBuffer;
    private readonly ILogFileCompressor logFileCompressor;
    private readonly IUserNameGetter userNameGetter;
    private readonly ILogFilesUploader logFilesUploader;
    private readonly IPeriodicScheduler periodicFlushScheduler;
    private readonly ActionQueueSingleAction<LogEvent[]> loggingEventsProcessingQueue;
    private readonly object flushLock = new();


    public int MaxBufferSize
    {
        set => logBuffer.MaxBufferSize = value;
    }

    public LoggingQueue(ILogBuffer logBuffer, ILogFileCompressor logFileCompressor, IUserNameGetter userNameGetter,
        ILogFilesUploader logFilesUploader, IPeriodicScheduler periodicFlushScheduler)
    {
        this.logBuffer = logBuffer;
        this.logFileCompressor = logFileCompressor;
        this.userNameGetter = userNameGetter;
        this.logFilesUploader = logFilesUploader;
        this.periodicFlushScheduler = periodicFlushScheduler;
        // Every appended array is routed through this queue into AddLoggingEventsToBuffer.
        loggingEventsProcessingQueue = new ActionQueueSingleAction<LogEvent[]>(AddLoggingEventsToBuffer);
    }

    public void Open()
    {
        logBuffer.Open();
        periodicFlushScheduler.Register(this);
    }

    public void Append(LogEvent logEvent)
    {
        loggingEventsProcessingQueue.Append(new[] { logEvent });
    }

    public void Append(LogEvent[] logEvents)
    {
        loggingEventsProcessingQueue.Append(logEvents);
    }

    private async Task AddLoggingEventsToBuffer(LogEvent[] logEvents)
    {
        // The user name is read once per batch and attached to every event in it.
        var userName = userNameGetter.TryGetCurrentUserName();
        var performFlush = !logBuffer.Append(logEvents.Select(x => (x, userName)));

        if (performFlush)
        {
            // Flush runs on the thread pool and is not awaited, so compression and upload do not
            // hold up batch processing.
            _ = Task.Run(Flush);
        }
    }

    public bool Flush()
    {
        // if can't check the Monitor the file is being flushed.  return success
        if (!Monitor.TryEnter(flushLock))
        {
            return true;
        }

        try
        {
            using var compressionTelemetry = LogClientTelemetryHub.Instance?.StartCompression();
            var floderForUpload = logFileCompressor.CompressIntoFile();

            if (floderForUpload != null)
            {
                logFilesUploader.UploadLogs();
                periodicFlushScheduler.Restart();
            }
        }
        catch
        {
            // Any exception from compression or upload is swallowed and reported as false; by then
            // the buffer contents may already have been moved out of the buffer file.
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
        if (period != TimeSpan.Zero)
        {
            // The same period is passed as both arguments, for example 5 minutes for each;
            // TimeSpan.Zero instead turns periodic flushing off.
            periodicFlushScheduler.Restart(period, period);
        }
        else
        {
            periodicFlushScheduler.Stop();
        }
    }

    public void TimeElapsed()
    {
        // Called by the scheduler after Open registers this instance; the flush result is ignored.
        _ = Flush();
    }

    public void Close()
    {
        loggingEventsProcessingQueue.Dispose();
        // Holding flushLock waits for any running flush to finish. Because Monitor is reentrant,
        // the TryEnter inside Flush then succeeds on this thread, so the final flush actually
        // runs.
        lock (flushLock)
        {
            periodicFlushScheduler?.Stop();
            _ = Flush();
        }
        // Closed only after the final flush, so that flush can still read the buffer and upload.
        logFilesUploader?.Close();
        logBuffer?.Close();

        periodicFlushScheduler?.Stop();
    }
}
