/*
 * Holds one cached byte payload with its metadata and size, and evicts it with a one-shot timer.
 * The constructor starts a timer for the sliding expiration, ResetSlidingExpirationTimer restarts
 * that countdown, and when it runs out EvictionEvent is raised with the item as both sender and
 * argument. The owner must call Dispose to stop and release the timer.
 */
using System;
using System.Timers;
using Timer = System.Timers.Timer;

namespace Dratavo.Connect.Common.Caching
{
    public class CacheItem<TMeta>
    {
        public CacheItem(string key, byte[] value, TMeta metadata, long size, DateTime timestampUtc, TimeSpan slidingExpiration)
        {
            this.Key = key;
            this.Value = value;
            this.Metadata = metadata;
            this.Size = size;
            this.TimestampUtc = timestampUtc;
            this.LastAccessedUtc = timestampUtc;

            // A zero or negative expiration makes the Timer Interval setter throw, so construction
            // fails.
            SlidingExpirationTimer = SetUpTimer(slidingExpiration);
        }

        public string Key { get; }
        public byte[] Value { get; }
        public TMeta Metadata { get; }
        public long Size { get; }
        public DateTime TimestampUtc { get; }
        public DateTime LastAccessedUtc { get; set; }

        private Timer SlidingExpirationTimer { get; }

        public event EventHandler<CacheItem<TMeta>> EvictionEvent;

        public void ResetSlidingExpirationTimer()
        {
            SlidingExpirationTimer.Stop();
            SlidingExpirationTimer.Start();
        }

        public void DisposeExpirationTimer()
        {
            SlidingExpirationTimer?.Stop();
            SlidingExpirationTimer?.Dispose();
        }

        public void Dispose() => DisposeExpirationTimer();

        /// <summary>
        /// System.Timers raises Elapsed on a thread-pool thread, so handlers run beside other cache
        /// calls.
        /// </summary>
        private void EvictTimerExpired(object sender, ElapsedEventArgs e)
        {
            this.EvictionEvent?.Invoke(this, this);
        }

        private Timer SetUpTimer(TimeSpan expiration)
        {
            var timer = new Timer
            {
                Interval = expiration.TotalMilliseconds,
                AutoReset = false
            };

            //Add eviction event on Elapsed
            timer.Elapsed += EvictTimerExpired;
            timer.Start();

            return timer;
        }
    }
}
