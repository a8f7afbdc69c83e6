using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.Protocols.Stacks.Base
{
    /// <summary>
    /// The configuration for an exponential backoff.
    /// </summary>
    public record ExponentialBackoffConfig
    {
        /// <summary>
        /// Gets or sets the minimum amount of time to wait for each retry attempt.
        /// </summary>
        public TimeSpan MinDelay = TimeSpan.FromMinutes(1);

        /// <summary>
        /// Gets or sets the maximum amount of time to wait for retry attempts before no longer retrying.
        /// </summary>
        public TimeSpan MaxDelay = TimeSpan.FromHours(16);

        /// <summary>
        /// Gets or sets the factor by which the time between subsequent retries should increase.
        /// </summary>
        public double BackoffFactor = 2d;

        /// <summary>
        /// Gets or sets the action to complete at the time of a retry attempt.
        /// </summary>
        public Action OnRetryScheduled;

        /// <summary>
        /// Gets or sets the action to complete before an attempt starts.
        /// </summary>
        public Action OnBeforeAttempt;
    }

    /// <summary>
    /// A class that handles an exponential backoff algorithm for retrying systems that may not work.
    /// Useful when there is a use case to occasionally check on a system until it becomes available.
    /// The intervals between attempts become increasing larger as time passes.
    /// </summary>
    public class ExponentialBackoff : IDisposable
    {
        private ILogWrapper Log { get; } = GlobalLogManager.CreateLogWrapper<ExponentialBackoff>();
        private readonly object lockObject = new();
        private readonly ExponentialBackoffConfig config;
        private TimeSpan currentDelay;
        private readonly InterlockedToggle isScheduled;
        private readonly Timer timer;
        private bool disposed;

        // Explicit Max for backoff factor ticks, so that the next value overflows the number of ticks
        // <see href="https://learn.microsoft.com/en-us/dotnet/api/system.datetime.ticks?view=net-9.0":/>
        // <see href="https://learn.microsoft.com/en-us/dotnet/api/system.timespan.ticks?view=net-9.0"/>
        private long implicitMaxTicks;

        /// <summary>
        /// Initialize a new instance of the <see cref="ExponentialBackoff"/> class.
        /// </summary>
        /// <param name="config"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public ExponentialBackoff(ExponentialBackoffConfig config)
        {
            // Both a null config and a null OnRetryScheduled throw. OnBeforeAttempt is optional.
            if (config?.OnRetryScheduled == null)
            {
                throw new ArgumentNullException(nameof(config), "onRetryScheduled callback cannot be null");
            }

            this.config = config;
            currentDelay = config.MinDelay;
            isScheduled = new InterlockedToggle();
            // The timer is created disarmed. Only Schedule arms it, and always for a single shot.
            timer = new Timer(Callback, null, Timeout.Infinite, Timeout.Infinite);
            // This is the largest tick count that can still be multiplied by BackoffFactor without
            // leaving the long range. With factor 2 it is long.MaxValue / 2, about 4.6e18 ticks.
            implicitMaxTicks = (long)(long.MaxValue / this.config.BackoffFactor);
        }

        /// <summary>
        /// Schedule the next attempt of an execution.
        /// </summary>
        public void Schedule()
        {
            lock (lockObject)
            {
                // While an attempt is pending, further calls do nothing. isScheduled is cleared
                // only after OnRetryScheduled returns, so a Schedule call made from inside that
                // callback is ignored too.
                if (disposed || isScheduled.GetValue())
                {
                    return;
                }

                // This runs under the lock, and it also runs on the call that then hits the
                // max-delay stop.
                config.OnBeforeAttempt?.Invoke();

                // With the defaults (1 minute, factor 2, 16 hours), delays run 1, 2, 4 ... 512
                // minutes, ten attempts in all. The next would be 1024 minutes, above 16 hours, so
                // the handler disposes itself instead.
                if (currentDelay > config.MaxDelay)
                {
                    Log.Info($"Max delay = {config.MaxDelay} was reached for exponential backoff. Stopping");
                    // The lock is re-entrant, so Dispose can take it here. Once disposed, every
                    // later Schedule call returns at once.
                    Dispose();
                    return;
                }

                // The flag is set before the timer is armed, so the callback's clearing of it
                // cannot come first.
                isScheduled.SetValue(true);
                _ = timer.Change(currentDelay, Timeout.InfiniteTimeSpan);
                Log.Info($"Next retry attempt scheduled in {currentDelay}");

                // The delay grows only after the timer is armed, so this attempt still uses the
                // old value.
                if (currentDelay.Ticks < implicitMaxTicks)
                {
                    var newTicks = (long)(currentDelay.Ticks * config.BackoffFactor);
                    currentDelay = TimeSpan.FromTicks(newTicks);
                }
                else
                {
                    // If the calculated delay exceeds the allowed limit (e.g., double.MaxValue),
                    // cap the current delay to slightly beyond the max delay threshold.
                    // (The extra 1 tick ensures the next evaluation will trigger the max-delay condition.)
                    currentDelay = config.MaxDelay + TimeSpan.FromTicks(1);
                }
            }
        }

        /// <summary>
        /// Exceptions from the retry action are swallowed and logged without their details. The
        /// flag is cleared either way, so Schedule can run again.
        /// </summary>
        private void Callback(object state)
        {
            try
            {
                config.OnRetryScheduled();
            }
            catch
            {
                Log.Error("Failed to execute exponential backoff action");
            }
            finally
            {
                isScheduled.SetValue(false);
            }
        }

        /// <summary>
        /// Disposes the current instance.
        /// </summary>
        public void Dispose()
        {
            lock (lockObject)
            {
                Log.Info("Disposing exponential backoff handler");
                // The log line comes before this check, so repeat calls still log.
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
