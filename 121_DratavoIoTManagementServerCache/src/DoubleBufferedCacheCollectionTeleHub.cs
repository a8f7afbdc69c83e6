/*
 * Publishes telemetry for the double-buffered cache collections. A stateable length metric goes up
 * by one, by any delta, or down by a removed count. Counters track buffer switches and failures,
 * and StartDbSync hands out a stopwatch bound to the flush time counter. The tracker fields are
 * assigned only in OnActivate, so they stay null until it has run.
 */
using System.Diagnostics.Metrics;
using Dratavo.IoT.Telemetry;

namespace Dratavo.IoT.ManagementServer.Cache
{
    public class DoubleBufferedCacheCollectionTeleHub : TelemetryHub
    {
        public new const string HubId = "DoubleBufferedCache";

        public override string Id => HubId;

        private ICounterMetricTracker length;
        private ICounterMetricTracker  flushSyncTimeMs;
        private ICounterMetricTracker flushesCount;
        private ICounterMetricTracker switchesCount;
        private ICounterMetricTracker failures;

        protected override void OnActivate()
        {
            length = BuildSimpleCounterMetric("CommonLength", MetricsTypes.Stateable);
            flushSyncTimeMs = BuildSimpleCounterMetric("CommonFlushTimeMs", MetricsTypes.Counter);
            flushesCount = BuildSimpleCounterMetric("CommonFlushes", MetricsTypes.Counter);
            switchesCount = BuildSimpleCounterMetric("CommonSwitches", MetricsTypes.Counter);
            failures = BuildSimpleCounterMetric("CommonFailures", MetricsTypes.Counter);
        }

        public void ItemAdded()
        {
            length.Increment(null);
        }

        public void ChangeItemsCount(long count)
        {
            length.Change(count, null);
        }

        public void ItemRemoved(long count)
        {
            // Negates the count, so removing 5 items moves the length metric by -5 rather than +5.
            length.Change(-1 * count, null);
        }

        public void CountSwitches()
        {
            switchesCount.Increment(null);
        }

        public void CountFailures()
        {
            failures.Increment(null);
        }

        public ITelemetryStopwatch StartDbSync()
        {
            return new TelemetryStopwatch(flushSyncTimeMs);
        }
    }
}
