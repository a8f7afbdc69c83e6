/*
 * Keeps process-wide scheduling metrics in static fields that every caller shares: a count of
 * capacity currently under processing and an average of per-action processing time.
 * ConsumeCapacity and ReleaseCapacity change the count atomically and raise
 * ConsumedCapacityChangedEvent with the new total. CalculateAverageProcessingTime collects clamped
 * samples and, on every 500th sample, publishes a new average through SetAverageProcessingTime,
 * which raises AverageProcessingTimeChangedEvent. Event handlers run synchronously on the thread
 * that made the change.
 */
using log4net;
using System;
using System.Reflection;
using System.Threading;

namespace Dratavo.Connect.Common.ActionScheduling
{
    public class ActionSchedulingMetrics
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType);
        /// <summary>
        /// Each sample is clamped to 2..50 ms before it is added, so a 400 ms action counts as 50
        /// and a 0 ms action counts as 2.
        /// </summary>
        public const long MaxPossibleProcessingTimeMs = 50;
        public const long MinPossibleProcessingTimeMs = 2;
        private const int UpdateProcessingTimeGranularity = 500;
        /// <summary>
        /// AverageProcessingTime reports this value until the first batch of 500 samples has been
        /// averaged.
        /// </summary>
        private const long DefaultProcessingTimeMs = 25;
        
        /// <summary>
        /// Protected, so derived classes can read or write it directly; a direct write raises no
        /// event.
        /// </summary>
        protected static long capacityUnderProcessing = 0L;

        /// <summary>
        /// The minimum number of seconds between two update log messages. Updates that arrive in
        /// between are still applied; they are only not logged.
        /// </summary>
        public static int ThresholdMinRecalculationPeriodSec { get; set; } = 60;
        
        public static bool ThresholdRecalculationReportAsInfo { get; set; } = false;

        /// <summary>
        /// Interlocked.Read returns the whole 64-bit value, even on 32-bit platforms.
        /// </summary>
        public static long CapacityUnderProcessing => Interlocked.Read(ref capacityUnderProcessing);

        public static event Action<long> ConsumedCapacityChangedEvent;

        public static long ConsumeCapacity(long capacity = 1)
        {
            // Interlocked.Add returns the total after the add, so the event carries the value this
            // call produced rather than a later re-read.
            var newCapacity = Interlocked.Add(ref capacityUnderProcessing, capacity);
            ConsumedCapacityChangedEvent?.Invoke(newCapacity);
            
            return newCapacity;
        }

        public static void ReleaseCapacity(long capacity = 1)
        {
            // Releasing is an add of the negated amount; if more is released than was consumed,
            // the total goes below zero.
            var newCapacity = Interlocked.Add(ref capacityUnderProcessing, -1 * capacity);
            ConsumedCapacityChangedEvent?.Invoke(newCapacity);
        }

        private static long averageProcessingTime = DefaultProcessingTimeMs;

        public static long AverageProcessingTime => Interlocked.Read(ref averageProcessingTime);

        public static event Action<long> AverageProcessingTimeChangedEvent;

        public static void SetAverageProcessingTime(long averageProcessingTime)
        {
            Interlocked.Exchange(ref ActionSchedulingMetrics.averageProcessingTime, averageProcessingTime);
            AverageProcessingTimeChangedEvent?.Invoke(averageProcessingTime);
        }

        private static long TotalProcessingTime = 0;
        private static long TotalProcessingTimeCount = 0;
        private static DateTime lastTimeLogged = DateTime.MinValue;

        public static void CalculateAverageProcessingTime(long currentProcessingTime)
        {
            // restrict processing time to more predicable range
            currentProcessingTime = Math.Clamp(currentProcessingTime, MinPossibleProcessingTimeMs, MaxPossibleProcessingTimeMs);

            var newTotalProcessingTime = Interlocked.Add(ref TotalProcessingTime, currentProcessingTime);
            var newTotalProcessingTimeCount = Interlocked.Increment(ref TotalProcessingTimeCount);
            
            // reset statistic
            if (newTotalProcessingTimeCount % UpdateProcessingTimeGranularity == 0)
            {
                // When the count reaches a multiple of 500, the batch is closed: its total and 500
                // are subtracted, so only samples added meanwhile by other threads remain.
                var totalProcessingTime = Interlocked.Add(ref TotalProcessingTime, -1 * newTotalProcessingTime);
                var totalProcessingTimeCount = Interlocked.Add(ref TotalProcessingTimeCount, -1 * UpdateProcessingTimeGranularity);

                // Example: 500 samples totalling 5250 ms give 5250 / 500 = 10 ms, because integer
                // division truncates 10.5.
                var averageProcessingTime = newTotalProcessingTime / newTotalProcessingTimeCount;

                SetAverageProcessingTime(averageProcessingTime);

                var now = DateTime.UtcNow;

                // lastTimeLogged holds the earliest time the next message may be written. It
                // starts at MinValue, so the first update is logged.
                if (lastTimeLogged < now)
                {
                    lastTimeLogged = now.AddSeconds(ThresholdMinRecalculationPeriodSec);

                    // The totals in this message are the values left after the subtraction,
                    // usually zero, not the batch that produced the average.
                    string message = $"AverageProcessingTime is updated = {averageProcessingTime} (newTotalProcessingTime = {totalProcessingTime}, newTotalProcessingTimeCount = {totalProcessingTimeCount})";

                    if (ThresholdRecalculationReportAsInfo)
                    {
                        Log.Info(message);
                    }
                    else
                    {
                        Log.Debug(message);
                    }
                }
            }
        }
    }
}
