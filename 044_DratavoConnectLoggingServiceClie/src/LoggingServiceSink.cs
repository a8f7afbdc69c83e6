/*
 * Routes Serilog events into a buffering logging queue whose files are uploaded to the logging
 * service over HTTP. The three-argument constructor builds the chain: HTTP client, buffer file,
 * oldest-first uploader over the buffer directory, and the queue. It then passes the size and
 * flush settings to the queue and opens it. Emit appends each event, and Dispose flushes and then
 * closes the queue. The extension method registers the sink on a logger configuration with those
 * three settings.
 */
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.LoggingService.Client.Buffer;
using Dratavo.Connect.LoggingService.Client.Network;
using System;
namespace Dratavo.Connect.LoggingService.Client;

public class LoggingServiceSink : ILogEventSink, IDisposable
{
    private string baseAddress;
    private int bufferSize;
    private int inactivityTimeout;
    private ILoggingQueue loggingQueue;

    public LoggingServiceSink(string baseAddress, int bufferSize, int inactivityTimeout)
    {
        ConfigureInternalSettings(baseAddress, bufferSize, inactivityTimeout);

        if (loggingQueue == null)
        {
            // The factory reads this.baseAddress, so ConfigureInternalSettings must run before
            // this line.
            var loggingServiceApiClient = GlobalLogManager.InitializeLsClient(() => new HttpLoggingServiceApiClient(this.baseAddress));
            var loggingFile = Factory.CreateLogBufferFile();
            var fileUploader = new OldestFirstLogFilesUploader(loggingServiceApiClient, loggingFile.BufferFileDirectory);
            loggingQueue = Factory.CreateLoggingQueue(loggingFile, fileUploader);
        }

        PassOptionsToQueue();
        loggingQueue.Open();
    }

    /// <summary>
    /// Uses the given queue as is. No buffer size or flush period is passed to it, and Open is not
    /// called here.
    /// </summary>
    public LoggingServiceSink(ILoggingQueue loggingQueue)
    {
        this.loggingQueue = loggingQueue;
    }

    private void PassOptionsToQueue()
    {
        loggingQueue.MaxBufferSize = bufferSize;
        // inactivityTimeout is in milliseconds, so 5000 gives a five-second flush period.
        loggingQueue.SetFlushPeriod(TimeSpan.FromMilliseconds(inactivityTimeout));
    }

    private void ConfigureInternalSettings(string baseAddress, int bufferSize, int inactivityTimeout)
    {
        this.baseAddress = baseAddress;
        this.bufferSize = bufferSize;
        this.inactivityTimeout = inactivityTimeout;
    }

    public void Emit(LogEvent LogEvent)
    {
        loggingQueue.Append(LogEvent);
    }

    public void Dispose()
    {
        loggingQueue.Flush();
        loggingQueue?.Close();
    }
}

public static class LoggingServiceSinkExtension
{
    /// <summary>
    /// Each call builds a new sink, and with it a new buffer file, uploader and queue.
    /// </summary>
    public static LoggerConfiguration LoggingServiceSink(this LoggerSinkConfiguration loggerConfiguration,
        string baseAddress, int bufferSize, int inactivityTimeout)
    {
        return loggerConfiguration.Sink(new LoggingServiceSink(baseAddress, bufferSize, inactivityTimeout));
    }
}
