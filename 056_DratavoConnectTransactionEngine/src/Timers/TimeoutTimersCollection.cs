/*
 * Tracks items with expiry times in buckets of granularitySec seconds and, on a periodic timer,
 * passes each item of every bucket older than the current one to the expiry handler. AddItem and
 * RemoveItem only enqueue into concurrent queues. Every structural change is made inside
 * OnTimerTick, under a non-blocking lock, so the plain dictionaries and priority queue are touched
 * by one tick at a time. Init must be called to start the timer, and Dispose stops it. Buckets are
 * ordered by their key in a priority queue, and a per-item map lets a re-added item move between
 * buckets.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Dratavo.Connect.Common.Extensions;
using Serilog;
using System.Reflection;
using Dratavo.Connect.Common.Timers;

namespace Dratavo.Connect.Common.Timers
{
    public class TimeoutTimersCollection<T> : IDisposable
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodInfo.GetCurrentMethod()!.DeclaringType!);

        /// <summary>
        /// Default bucket width. It also sets the tick interval, so an item can fire up to about
        /// two widths after its expiry.
        /// </summary>
        public const int DefaultGranularitySec = 20;

        protected class PeriodContainer
        {
            public HashSet<T> Items { get; } = new HashSet<T>();
        }

        /// <summary>
        /// Pending additions, each carrying an absolute expiry that was computed when AddItem was
        /// called.
        /// </summary>
        private ConcurrentQueue<(DateTime periodKey, T item)> newItems = new ConcurrentQueue<(DateTime, T)>();
        /// <summary>
        /// Pending removals are applied after all pending additions in the same tick. So an item
        /// that is added and then removed between ticks ends up removed, and so does one that is
        /// removed and then re-added.
        /// </summary>
        private ConcurrentQueue<T> removedItems = new ConcurrentQueue<T>();
        private PriorityQueue<PeriodContainer, DateTime> orderedPeriods = new PriorityQueue<PeriodContainer, DateTime>();
        protected Dictionary<DateTime, PeriodContainer> keyToPeriodContainer = new Dictionary<DateTime, PeriodContainer>();
        /// <summary>
        /// Each tracked item maps to its one current bucket. This is what lets re-adding or
        /// removing an item find it.
        /// </summary>
        private Dictionary<T, PeriodContainer> itemToPeriodContainer = new Dictionary<T, PeriodContainer>();
        private Action<T> processExpiredItemsHandler;

        protected ITimer timer;
        private ITimeTimerFactory timeTimerFactory;
        private string id;
        protected int granularitySec;

        public TimeoutTimersCollection(string id, ITimeTimerFactory timerFactory, Action<T> processExpiredItemsHandler, int granularitySec = DefaultGranularitySec)
        {
            timeTimerFactory = timerFactory;
            this.id = id;
            this.granularitySec = granularitySec;
            this.processExpiredItemsHandler = processExpiredItemsHandler;
        }

        public void Init()
        {
            int intervalMs = granularitySec * 1000;
            int delay = intervalMs + intervalMs / 2;
            // For example, granularitySec 20 gives a 20000 ms interval with the first tick after
            // 30000 ms.
            timer = timeTimerFactory.BuildTimer(TimerTickHandler, null, delay, intervalMs);
        }

        public void AddItem(T item, int expiredInMs)
        {
            // The expiry is measured from this call, not from when the next tick picks the item
            // up.
            newItems.Enqueue((GetCurrentUtcTime().AddMilliseconds(expiredInMs), item));
        }

        public void RemoveItem(T item)
        {
            removedItems.Enqueue(item);
        }

        public void Dispose()
        {
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
        }

        protected virtual void OnTimerTick()
        {
            // A zero timeout means that if the previous tick is still running, this tick returns
            // at once and the queues wait for the next tick.
            if (!Monitor.TryEnter(timerCallbackLocker, 0))
            {
                return;
            }

            try
            {
                while (newItems.TryDequeue(out var itemInfo))
                {
                    AddItemInternal(itemInfo.item, itemInfo.periodKey);
                }

                while (removedItems.TryDequeue(out T item))
                {
                    RemoveItemInternal(item);
                }

                var utcNow = GetCurrentUtcTime();
                var currentPeriodKey = GetPeriodKey(utcNow);
                // Only buckets strictly older than the current one are expired. With granularity
                // 20 at 10:00:37, the current key is 10:00:20, so bucket 10:00:00 is processed
                // while an item that expires at 10:00:25 waits until 10:00:40.
                while (orderedPeriods.TryPeek(out var container, out var periodKey) && periodKey < currentPeriodKey)
                {
                    Log.Debug("{Id}: processing period container ({ToStringIso}) with {ItemsCount} items", id, periodKey.ToStringISO(), container.Items.Count);
                    foreach (var item in container.Items)
                    {
                        try
                        {
                            processExpiredItemsHandler.Invoke(item);
                            // If the handler throws, the item's map entry still points at this
                            // bucket, which is being dropped. A later RemoveItem or AddItem for
                            // that item clears it.
                            itemToPeriodContainer.Remove(item);
                        }
                        catch (Exception e)
                        {
                            Log.Error(e, "{Id}: failed to process timeout for the item {Item}", id, item);
                        }
                    }

                    keyToPeriodContainer.Remove(periodKey);
                    // Dequeue removes the same bucket that TryPeek returned, because it is still
                    // the minimum.
                    orderedPeriods.Dequeue();
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "{Id}: failed to process a timer tick", id);
            }
            finally
            {
                Monitor.Exit(timerCallbackLocker);
            }
        }

        protected virtual DateTime GetCurrentUtcTime()
        {
            return timeTimerFactory.DateTimeUtc;
        }

        private object timerCallbackLocker = new object();
        private void TimerTickHandler(object state)
        {
           OnTimerTick();
        }

        private void AddItemInternal(T item, DateTime expiration)
        {
            DateTime periodKey = GetPeriodKey(expiration);

            if (!keyToPeriodContainer.TryGetValue(periodKey, out var container))
            {
                container = new PeriodContainer();
                keyToPeriodContainer.Add(periodKey, container);
                orderedPeriods.Enqueue(container, periodKey);
            }

            RemoveItemInternal(item);
            container.Items.Add(item);
            // Adding the same item again takes it out of the older container and points it at the
            // newer one.
            itemToPeriodContainer[item] = container;
        }

        private void RemoveItemInternal(T item)
        {
            if (itemToPeriodContainer.Remove(item, out var container))
            {
                container.Items.Remove(item);
            }
        }

        private DateTime GetPeriodKey(DateTime expiration)
        {
            // Buckets start again at each minute. With granularity 20, 10:05:47.3 maps to 10:05:40
            // and the milliseconds are dropped. With 25, the buckets begin at 0, 25 and 50, so the
            // last one spans only 10 seconds. granularitySec must be non-zero, or this line throws
            // DivideByZeroException.
            int second = expiration.Second - expiration.Second % granularitySec;
            return new DateTime(expiration.Year, expiration.Month, expiration.Day, expiration.Hour, expiration.Minute, second);
        }
    }
}
