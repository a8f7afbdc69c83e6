/*
 * Collects repeated error messages and logs each one once per window with a count, instead of on
 * every occurrence. TryReportError only counts, under a lock, and starts a timer. The timer
 * callback takes the same lock, logs and drops each message whose window has passed, and stops the
 * timer once nothing is left.
 */
namespace Dratavo.Connect.Common.Logging
{
    using Serilog;
    using Dratavo.Connect.Common.Extensions;
    using System;
    using System.Collections.Generic;

    public class ThrottledErrorLogger
    {
        private class MessageInfo
        {
            public long Count = 0;
            /// <summary>
            /// The window starts when a message is first counted, not when the timer fires.
            /// </summary>
            public DateTimeOffset StartWindowTime = DateTimeOffset.UtcNow;
        }

        private Dictionary<string, MessageInfo> logHistory = new Dictionary<string, MessageInfo>();
        private int delaySec;
        private System.Threading.Timer cleanupTimer = null;
        private object locker = new object();
        private ILogger logger;


        public ThrottledErrorLogger(ILogger logger, int delaySec = 60)
        {
            this.logger = logger;
            this.delaySec = delaySec;

        }

        public void TryReportError(string message)
        {
            lock (locker)
            {
                // The same text shares one entry, so repeats only raise Count; nothing is logged
                // here.
                logHistory.GetOrAdd(message, i => new MessageInfo()).Count++;
                if (cleanupTimer == null)
                {
                    // The delay and the period are both delaySec + 1 seconds. With the default of
                    // 60, the callback runs every 61000 ms, so a message is reported roughly 60 to
                    // 122 seconds after it first appears.
                    cleanupTimer = new System.Threading.Timer(CleanupTimerHandler, null, 1000 * (1 + this.delaySec), 1000 * (1 + this.delaySec));
                }
            }
        }

        private void CleanupTimerHandler(object state)
        {
            try
            {
                lock (locker)
                {
                    DateTimeOffset now = DateTimeOffset.UtcNow;
                    // An entry is due once its window began at least delaySec seconds ago; the
                    // logged seconds are truncated, so 61.4 becomes 61.
                    DateTimeOffset outdateTime = now.AddSeconds(-1 * delaySec);

                    foreach (var message in logHistory)
                    {

                        if (message.Value.StartWindowTime <= outdateTime)
                        {
                            logger.Error("{err} (happened {n} times during last {x} second)", message.Key, message.Value.Count, (int)((now - message.Value.StartWindowTime).TotalSeconds));

                            logHistory.Remove(message.Key);

                        }
                    }

                    // Disposing the timer when nothing is pending lets the next TryReportError
                    // start a fresh one.
                    if (logHistory.Count == 0)
                    {
                        cleanupTimer.Dispose();
                        cleanupTimer = null;
                    }
                }
            }
            catch (Exception ex)
            {
                // On any failure the pending counts are discarded unreported.
                this.logHistory.Clear();
                logger.Error(ex, "Failed to process cleanup handler of throttled error logger");
            }
        }
    }
}
