/*
 * Telemetry for MultiTaskBuffer: one counter per worker plus queue, processed, failed, duration
 * and task-count metrics. OnActivate sizes the per-worker counters from the count given to
 * Configure, so Configure must come first; MultiTaskBuffer calls Configure and then Activate.
 * Register methods use the counters built in OnActivate.
 */
using Dratavo.IoT.Telemetry;

namespace Dratavo.IoT.Common.MultiTaskBufferization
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
            // If Configure never ran, tasksCount is 0 and no per-worker counters exist.
            tasksCounters = new ICounterMetricTracker[tasksCount];

            for (int i = 0; i < tasksCount; i++)
            {
                tasksCounters[i] = BuildSimpleCounterMetric($"Task{i}", MetricsTypes.IncrementalCounter);
            }
            
            // RegisterMessageIn increments and RegisterMessageOut decrements this counter, so it
            // tracks how many items are waiting.
            queuedMessages = BuildSimpleCounterMetric("QueuedMessages", MetricsTypes.IncrementalCounter | MetricsTypes.UpDown);
            processedMessages = BuildSimpleCounterMetric("ProcessedMessages", MetricsTypes.IncrementalCounter);
            failedMessages = BuildSimpleCounterMetric("FailedMessages", MetricsTypes.IncrementalCounter);
            tasksCountMetric = BuildSimpleCounterMetric("TasksCount", MetricsTypes.IncrementalCounter | MetricsTypes.Gauge);

            timeSpendForMessageProcessing = BuildSimpleCounterMetric("ProcessedMessagesDurationMs", MetricsTypes.IncrementalCounter);
            inQueueMessagesTime = BuildSimpleCounterMetric("InQueueMessagesDurationMs", MetricsTypes.IncrementalCounter);

            // The worker count is published once, as a uint, when the hub is activated.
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
            // Indexes at or beyond the configured count are ignored instead of overrunning the
            // array.
            if (index < tasksCount)
            {
                tasksCounters[index].Increment();
            }
        }

        public ITelemetryStopwatch GetMessageProcessingStopwatch()
        {
            // Each call wraps the shared duration counter in a new stopwatch, one per message.
            return new TelemetryStopwatch(timeSpendForMessageProcessing);
        }

        public ITelemetryStopwatch GetinQueueMessageStopwatch()
        {
            return new TelemetryStopwatch(inQueueMessagesTime);
        }
    }
}
