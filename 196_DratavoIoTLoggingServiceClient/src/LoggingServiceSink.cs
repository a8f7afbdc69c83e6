/*
 * Connects Serilog to the logging service: each emitted event is appended to a logging queue,
 * which buffers events in log files and passes them to an oldest-first uploader that talks HTTP to
 * the service at the given base address. The settings constructor builds that whole chain, pushes
 * the buffer size and flush period into the queue, and opens it. The other constructor takes a
 * ready-made queue instead. Disposal flushes the queue and then closes it.
 */
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.LoggingService.Client.Buffer;
using Dratavo.IoT.LoggingService.Client.Network;
using System;

namespace Dratavo.IoT.LoggingService.Client
{
    public class LoggingServiceSink : ILogEventSink, IDisposable
    {
        private string baseAddress;
        private int bufferSize;
        private int inactivityTimeout;
        private ILoggingQueue loggingQueue;

        public LoggingServiceSink(string baseAddress, int bufferSize, int inactivityTimeout)
        {
            ConfigureInternalSettings(baseAddress, bufferSize, inactivityTimeout);
            
            // The field is still unset at this point in this constructor, so this branch always
            // builds the HTTP client, the file buffer and the uploader.
            if (loggingQueue == null)
            {
                var loggingServiceApiClient = GlobalLogManager.InitializeLsClient(() => new HttpLoggingServiceApiClient(this.baseAddress));
                var logFileBuffer = Factory.CreateLogBufferFile();
                var oldestFirstLogFilesUploader = new OldestFirstLogFilesUploader(loggingServiceApiClient, logFileBuffer.BufferFileDirectory);

                loggingQueue = Factory.CreateLoggingQueue(logFileBuffer, oldestFirstLogFilesUploader);
            }

            PassOptionsToQueue();
            
            loggingQueue.Open();
        }

        /// <summary>
        /// Options are not passed and Open is not called here, so the caller must configure and
        /// open the queue it hands in.
        /// </summary>
        public LoggingServiceSink(ILoggingQueue loggingQueue)
        {
            this.loggingQueue = loggingQueue;
        }

        private void PassOptionsToQueue()
        {
            loggingQueue.MaxBufferSize = bufferSize;
            // inactivityTimeout is taken as milliseconds, so 5000 gives a 5-second flush period.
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
        /// Lets a logger configuration add this sink through WriteTo, building a fully opened sink
        /// from the three settings.
        /// </summary>
        public static LoggerConfiguration LoggingServiceSink(
            this LoggerSinkConfiguration loggerConfiguration,
            string baseAddress,
            int bufferSize,
            int inactivityTimeout)
            => loggerConfiguration.Sink(new LoggingServiceSink(baseAddress, bufferSize, inactivityTimeout));
    }
}
