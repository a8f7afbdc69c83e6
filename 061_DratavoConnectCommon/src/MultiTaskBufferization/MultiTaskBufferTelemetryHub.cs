/*
 * Collects a MultiTaskBuffer's counters: queue depth, processed and failed messages, per-task
 * message counts, the task count, and time spent waiting and being processed. Configure stores the
 * task count, and OnActivate then uses it to size the per-task counters, which is why
 * MultiTaskBuffer calls Configure before Activate. The buffer's add path and worker tasks then
 * call the Register methods and stopwatches.
 */
using Dratavo.Connect.Telemetry;

namespace Dratavo.Connect.Common.MultiTaskBufferization
{
    public abstract class MultiTaskBufferTelemetryHub : TelemetryHub, IMultiTaskBufferTelemetryHub
    {
        private ICounterMetricTracker[] tasksCounters;
        private ICounterMetricTracker queuedMessages;
        private ICounterMetricTracker inQueueMessagesTime;
        private ICounterMetricTracker processedMessages;
        private ICounterMetricTracker failedMessages;
        private ICounterMetricTracker tasksCountMetric;
        private ICounterMetricTracker timeSpendForMessageProcessing;
        private int tasksCount;

        public void Configure(int tasksCount)
        {
            this.tasksCount = tasksCount;
        }

        protected override void OnActivate()
        {
            // Sized from the configured count, so if Configure was never called this stays zero
            // and no per-task counters are built.
            tasksCounters = new ICounterMetricTracker[tasksCount];

            for (var i = 0; i < tasksCount; i++)
            {
                tasksCounters[i] = BuildSimpleCounterMetric($"Task{i}", MetricsTypes.IncrementalCounter);
            }

            // Up/down counter: raised when an item is written and lowered when a worker takes it,
            // so it tracks items still waiting.
            queuedMessages = BuildSimpleCounterMetric("QueuedMessages", MetricsTypes.IncrementalCounter | MetricsTypes.UpDown);
            processedMessages = BuildSimpleCounterMetric("ProcessedMessages", MetricsTypes.IncrementalCounter);
            failedMessages = BuildSimpleCounterMetric("FailedMessages", MetricsTypes.IncrementalCounter);
            tasksCountMetric = BuildSimpleCounterMetric("TasksCount", MetricsTypes.IncrementalCounter | MetricsTypes.Gauge);
            timeSpendForMessageProcessing = BuildSimpleCounterMetric("ProcessedMessagesDurationMs", MetricsTypes.IncrementalCounter);
            inQueueMessagesTime = BuildSimpleCounterMetric("InQueueMessagesDurationMs", MetricsTypes.IncrementalCounter);
            tasksCountMetric.SetGauge((uint)tasksCount);
        }

        public void RegisterMessageIn()
        {
            queuedMessages.Increment();
        }

        public void RegisterMessageOut()
        {
            queuedMessages.Decrement();
        }

        public void RegisterProcessedMessage()
        {
            processedMessages.Increment();
        }

        public void RegisterFailedMessages()
        {
            failedMessages.Increment();
        }

        public void RegisterTaskMessage(int index)
        {
            // Indexes at or above the configured count are dropped rather than read past the
            // array; with four tasks, index 4 is ignored.
            if (index >= tasksCount)
            {
                return;
            }
            tasksCounters[index].Increment();
        }

        /// <summary>
        /// Each call wraps the shared duration counter in a new stopwatch. MultiTaskBuffer disposes
        /// the in-queue stopwatch when a worker dequeues the item, and it wraps the handler call in
        /// the processing stopwatch.
        /// </summary>
        public ITelemetryStopwatch GetMessageProcessingStopwatch()
        {
            return new TelemetryStopwatch(timeSpendForMessageProcessing);
        }

        public ITelemetryStopwatch GetinQueueMessageStopwatch()
        {
            return new TelemetryStopwatch(inQueueMessagesTime);
        }
    }
}
