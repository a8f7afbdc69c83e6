using System;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.LoggingService.Client.Buffer;
using Dratavo.IoT.LoggingService.Client.Network;
using log4net.Appender;
using log4net.Core;

namespace Dratavo.IoT.LoggingService.Client
{
    /// <summary>
    /// Forwards log4net events to a buffered queue that uploads them to the logging service.
    /// </summary>
    public class LoggingServiceAppender : AppenderSkeleton
    {
        private string baseAddress;
        private int bufferSize;
        private int inactivityTimeout;
        private ILoggingQueue loggingQueue;

        public LoggingServiceAppender()
        {
        }

        public LoggingServiceAppender(ILoggingQueue loggingQueue)
        {
            this.loggingQueue = loggingQueue;
        }

        /// <summary>
        /// Gets a value indicating whether this appender requires an ILayout to format events.
        /// </summary>
        protected override bool RequiresLayout => false;

        public override void ActivateOptions()
        {
            // A queue passed to the constructor is kept as is; only the parameterless path builds
            // one, using the base address set by configuration before activation.
            if (loggingQueue == null)
            {
                var loggingQueueUploader = new OldestFirstLogFilesUploader(GlobalLogManager.InitializeLsClient(()=> new HttpLoggingServiceApiClient(baseAddress)));
                loggingQueue = Factory.CreateLoggingQueue(loggingQueueUploader);
            }

            // Options are pushed on every activation, including to an injected queue, so
            // configured values replace whatever the queue held.
            PassOptionsToQueue();
            loggingQueue.Open();
        }

        private void PassOptionsToQueue()
        {
            loggingQueue.MaxBufferSize = bufferSize;
            // The configured value is read as milliseconds; if none is configured, the flush
            // period is zero.
            loggingQueue.SetFlushPeriod(TimeSpan.FromMilliseconds(inactivityTimeout));
        }

        /// <summary>
        /// This method is called by the configurator when the configuration is being set.
        /// </summary>
        public void AddBaseAddress(string baseAddress)
        {
            this.baseAddress = baseAddress;
        }

        /// <summary>
        /// This method is called by the configurator when the configuration is being set.
        /// </summary>
        public void AddBufferSize(int bufferSize)
        {
            this.bufferSize = bufferSize;
        }

        /// <summary>
        /// This method is called by the configurator when the configuration is being set.
        /// </summary>
        public void AddInactivityTimeout(int inactivityTimeout)
        {
            this.inactivityTimeout = inactivityTimeout;
        }

        /// <summary>
        /// The timeout argument is ignored, and any exception from the queue is reported as a
        /// failed flush rather than thrown to log4net.
        /// </summary>
        public override bool Flush(int p)
        {
            try
            {
                return loggingQueue.Flush();
            }
            catch
            {
                return false;
            }
        }

        protected override void Append(LoggingEvent loggingEvent)
        {
            loggingQueue.Append(loggingEvent);
        }

        protected override void Append(LoggingEvent[] loggingEvents)
        {
            loggingQueue.Append(loggingEvents);
        }

        protected override void OnClose()
        {
            // The null check covers closing an appender that was never activated without an
            // injected queue.
            loggingQueue?.Close();
        }
    }
}
