/*
 * Telemetry hub for the action scheduler. Scheduler-wide gauges and counters are created when the
 * hub activates. Per-queue metrics are created when a queue registers, keyed by its QueueId.
 * Enqueue calls increase the queued-action and queued-item gauges and the dequeue calls decrease
 * them, with items counted by the request's normalised unit ids. Per-queue updates for a null or
 * unregistered queue are skipped, while the global metrics still change. Processing time and
 * throttling durations are measured through stopwatches bound to counters.
 */
using Dratavo.Connect.Telemetry;
using System.Collections.Concurrent;
using System.Linq;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling
{
    public class ActionSchedulerTeleHub : TelemetryHub
    {
        public const string HubId = "ActionScheduler";

        public override string Id => HubId;

        /// <summary>
        /// Per-queue metrics keyed by QueueId. Concurrent dictionaries let queues register and
        /// report from several threads.
        /// </summary>
        private ConcurrentDictionary<string, ICounterMetricTracker> queuesLength = new ConcurrentDictionary<string, ICounterMetricTracker>();
        private ConcurrentDictionary<string, ICounterMetricTracker> queuesItemsLength = new ConcurrentDictionary<string, ICounterMetricTracker>();
        private ConcurrentDictionary<string, ICounterMetricTracker> aggregated = new ConcurrentDictionary<string, ICounterMetricTracker>();
        private ConcurrentDictionary<string, ICounterMetricTracker> notAggregated = new ConcurrentDictionary<string, ICounterMetricTracker>();
        private ConcurrentDictionary<string, ICounterMetricTracker> throttlingCases = new ConcurrentDictionary<string, ICounterMetricTracker>();
        private ConcurrentDictionary<string, ICounterMetricTracker> throttlingDurationMs = new ConcurrentDictionary<string, ICounterMetricTracker>();
        private ConcurrentDictionary<string, ICounterMetricTracker> queuesOverloaded = new ConcurrentDictionary<string, ICounterMetricTracker>();
        /// <summary>
        /// The global trackers stay null until OnActivate runs, and the methods that use them do
        /// not check for null.
        /// </summary>
        private ICounterMetricTracker totalQueuedActions;
        private ICounterMetricTracker totalQueuedItems;
        private ICounterMetricTracker workersProcessingTimeMs;
        private ICounterMetricTracker expiredContainers;
        private ICounterMetricTracker failures;
        private ICounterMetricTracker workersTotalCount;

        protected override void OnActivate()
        {
            totalQueuedActions = BuildSimpleCounterMetric("TotalQueuedActions", MetricsTypes.Gauge);
            totalQueuedItems = BuildSimpleCounterMetric("TotalQueuedItems", MetricsTypes.Gauge);
            failures = BuildSimpleCounterMetric("Failures", MetricsTypes.Counter);
            expiredContainers = BuildSimpleCounterMetric("ExpiredContainers", MetricsTypes.Counter);
            workersProcessingTimeMs = BuildSimpleCounterMetric("WorkersProcessingTimeMs", MetricsTypes.Counter);
            workersTotalCount = BuildSimpleCounterMetric("WorkersTotalCount", MetricsTypes.Gauge);
        }

        public void RegisterQueue(IContainersQueue queue)
        {
            // GetOrAdd keeps registration idempotent: a queue id that is already known keeps its
            // existing metrics. Each metric name is the queue id plus a suffix, for example
            // CommonActionsQueueLength.
            queuesLength.GetOrAdd(queue.QueueId, (id) => BuildSimpleCounterMetric($"{id}Length", MetricsTypes.Gauge));
            queuesItemsLength.GetOrAdd(queue.QueueId, (id) => BuildSimpleCounterMetric($"{id}ItemsCount", MetricsTypes.Gauge));
            aggregated.GetOrAdd(queue.QueueId, (id) => BuildSimpleCounterMetric($"{id}Aggregated", MetricsTypes.Counter));
            notAggregated.GetOrAdd(queue.QueueId, (id) => BuildSimpleCounterMetric($"{id}NotAggregated", MetricsTypes.Counter));
            throttlingCases.GetOrAdd(queue.QueueId, (id) => BuildSimpleCounterMetric($"{id}ThrottlingCases", MetricsTypes.Counter));
            throttlingDurationMs.GetOrAdd(queue.QueueId, (id) => BuildSimpleCounterMetric($"{id}ThrottlingDurationMs", MetricsTypes.Counter));
            queuesOverloaded.GetOrAdd(queue.QueueId, (id) => BuildSimpleCounterMetric($"{id}Overloaded", MetricsTypes.Counter));
        }

        public void ActionWithItemsQueued(ActionRequestBase actionRequest, IContainersQueue queue)
        {
            totalQueuedActions.Increment();

            if (queue != null &&
                queuesLength.TryGetValue(queue.QueueId, out var queueLength))
            {
                queueLength.Increment();
            }

            // A null request or a null id list counts as one item, while an empty id list counts
            // as zero.
            int unitsCount = actionRequest?.AssociatedUnitsIdsNormalized?.Count() ?? 1;
            totalQueuedItems.Change(unitsCount);

            if (queue != null &&
                queuesItemsLength.TryGetValue(queue.QueueId, out var queueItemsLength))
            {
                queueItemsLength.Change(unitsCount);
            }
        }

        public void ActionDequeued(ActionQueueContainer container, IContainersQueue queue)
        {
            // Only the action count drops here; the matching item count is removed separately by
            // ItemsDequeued.
            totalQueuedActions.Decrement();

            if (queue != null &&
                queuesLength.TryGetValue(queue.QueueId, out var queueLength))
            {
                queueLength.Decrement();
            }
        }

        public void ItemsDequeued(ActionQueueContainer container, IContainersQueue queue)
        {
            int? unitsCount = container?.ActionRequest?.AssociatedUnitsIdsNormalized?.Count();
            // The unit count is negated for the decrement. When the count is unknown the product
            // is null and -1 is used instead, matching the default of 1 on enqueue. For example, 5
            // units give -5.
            int countWithSign = unitsCount * -1 ?? -1;

            totalQueuedItems.Change(countWithSign);

            if (queue != null &&
                queuesItemsLength.TryGetValue(queue.QueueId, out var queueItemsLength))
            {
                queueItemsLength.Change(countWithSign);
            }
        }

        public void QueueOverloaded(IContainersQueue queue)
        {
            if (queue != null &&
                queuesOverloaded.TryGetValue(queue.QueueId, out var queueOverload))
            {
                queueOverload.Increment();
            }
        }

        public void CountAggregated(IContainersQueue queue)
        {
            if (queue != null &&
                aggregated.TryGetValue(queue.QueueId, out var aggregatedQueue))
            {
                aggregatedQueue.Increment();
            }
        }

        public void CountNotAggregated(IContainersQueue queue)
        {
            if (queue != null &&
                notAggregated.TryGetValue(queue.QueueId, out var aggregatedQueue))
            {
                aggregatedQueue.Increment();
            }
        }

        public void CountFailures()
        {
            failures.Increment();
        }

        public void CountExpiredContainers()
        {
            expiredContainers.Increment();
        }

        public void SetWorkersTotalCount(int value)
        {
            workersTotalCount.SetGauge(value);
        }

        /// <summary>
        /// Each call returns a new stopwatch bound to the shared workers processing-time counter.
        /// </summary>
        public ITelemetryStopwatch StartActionProcessing() =>
            new TelemetryStopwatch(workersProcessingTimeMs);

        /// <summary>
        /// Counts one throttling case and returns a stopwatch bound to the queue's duration
        /// counter. It returns null for a null or unregistered queue, so callers must allow for
        /// null.
        /// </summary>
        public ITelemetryStopwatch ThrottlingStarted(IContainersQueue queue)
        {
            if (queue != null &&
                throttlingCases.TryGetValue(queue.QueueId, out var throttlingCase) &&
                throttlingDurationMs.TryGetValue(queue.QueueId, out var throttlingDuration))
            {
                throttlingCase.Increment();
                return new TelemetryStopwatch(throttlingDuration);
            }

            return null;
        }
    }
}
