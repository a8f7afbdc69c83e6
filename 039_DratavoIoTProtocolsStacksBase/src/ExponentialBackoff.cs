/*
 * Drives retries on a one-shot timer whose delay starts at MinDelay and grows by BackoffFactor
 * each time Schedule arms it. Schedule arms the timer and computes the next delay under
 * lockObject. When the timer fires, Callback runs OnRetryScheduled and clears isScheduled so the
 * next Schedule call can arm it again. Once the pending delay exceeds MaxDelay, Schedule disposes
 * the instance and later calls do nothing. For example, MinDelay 1 s, factor 2 and MaxDelay 5 s
 * arm 1 s, 2 s and 4 s, and the fourth call sees 8 s and stops.
 */
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Logging;
using System;
using System.Threading;

namespace Dratavo.IoT.Protocols.Stacks.Base
{
    /// <summary>
    /// Allows scheduling of actions when the backoff should occur.
    /// </summary>
    public class ExponentialBackoff : IDisposable
    {
        private readonly ExponentialBackoffConfig config;

        /// <summary>
        /// Log
        /// </summary>
        private ILogWrapper Log { get; } = GlobalLogManager.CreateLogWrapper<ExponentialBackoff>();

        private TimeSpan currentDelay;
        private readonly object lockObject = new object();

        /// <summary>
        /// Set while a retry is armed and not yet finished, so that overlapping Schedule calls are
        /// ignored.
        /// </summary>
        private readonly InterlockedToggle isScheduled;

        /// <summary>
        /// The timer for backoffs
        /// </summary>
        private readonly System.Threading.Timer timer;

        private bool disposed = false;
        /// <summary>
        /// Largest tick count that can be multiplied by BackoffFactor without leaving the range of
        /// long.
        /// </summary>
        private long implicitMaxTicks;

        /// <param name="config">
        /// Exponential backoff config. Its retry callback is invoked when the backoff timer elapses
        /// and must not be null.
        /// </param>
        public ExponentialBackoff(ExponentialBackoffConfig config)
        {
            // Only the retry callback is required; OnBeforeAttempt may be null.
            if (config?.OnRetryScheduled == null)
            {
                throw new ArgumentNullException(nameof(config), "onRetryScheduled callback cannot be null");
            }

            this.config = config;
            currentDelay = config.MinDelay;
            isScheduled = new InterlockedToggle();
            // Created disarmed; only Schedule arms it.
            timer = new(Callback, null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);

            // To avoid overflow when multiplying 
            // https://stackoverflow.com/a/3628066/1388156
            implicitMaxTicks = (long)(long.MaxValue / this.config.BackoffFactor);
        }

        /// <summary>
        /// Schedules the next back off attempt.
        /// </summary>
        public void Schedule()
        {
            lock (lockObject)
            {
                // A call while a retry is pending returns without effect, including one made from
                // inside OnRetryScheduled before the finally in Callback clears the flag.
                if (disposed || isScheduled.GetValue())
                {
                    return;
                }

                // This runs even on the call that then stops the backoff.
                config.OnBeforeAttempt?.Invoke();

                if (currentDelay > config.MaxDelay)
                {
                    Log.Info($"Max delay = {config.MaxDelay} was reached for exponential backoff. Stopping");
                    // Monitor locks are reentrant, so Dispose can take lockObject again from here.
                    Dispose();
                    return;
                }
                isScheduled.SetValue(true);
                timer.Change(currentDelay, Timeout.InfiniteTimeSpan);
                Log.Info($"Next retry attempt scheduled in {currentDelay}");

                if (currentDelay.Ticks < implicitMaxTicks)
                {
                    var nextDelay = (long)(currentDelay.Ticks * config.BackoffFactor);
                    currentDelay = TimeSpan.FromTicks(nextDelay);
                }
                else
                {
                    // Near overflow, the delay jumps one tick past MaxDelay so that the next
                    // Schedule stops instead of multiplying.
                    currentDelay = config.MaxDelay.Add(TimeSpan.FromTicks(1));
                }
            }
        }
        #region Event handlers

        /// <summary>
        /// Method is invoked when the backoff timer elapses.
        /// Method invokes the callback.
        /// </summary>
        /// <param name="obj"></param>
        private void Callback(object obj)
        {
            try
            {
                config.OnRetryScheduled();
            }
            catch
            {
                // Exceptions from the retry action are swallowed so they do not escape the timer
                // thread.
                Log.Error($"Failed to execute exponential backoff action");
            }
            finally
            {
                // Runs even after a failed retry, so Schedule can arm the timer again.
                isScheduled.SetValue(false);
            }
        }

        #endregion Event handlers

        public void Dispose()
        {
            lock (lockObject)
            {
                Log.Info("Disposing exponential backoff handler");
                // A repeated Dispose still logs but changes nothing.
                if (disposed)
                {
                    return;
                }

                disposed = true;
                timer.Dispose();
            }
        }
    }
}
