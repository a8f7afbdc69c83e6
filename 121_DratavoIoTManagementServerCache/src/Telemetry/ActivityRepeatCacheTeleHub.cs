/*
 * Reports activity repeat cache telemetry. One gauge is overwritten with each maxChainId passed
 * in, and one counter is bumped each time the repeat limit is hit. Both trackers are created in
 * OnActivate.
 */
using System.Diagnostics.Metrics;
using Dratavo.IoT.Telemetry;

namespace Dratavo.IoT.ManagementServer.Cache.Telemetry
{
    public class ActivityRepeatCacheTeleHub : TelemetryHub
    {
        public new const string HubId = "ActivityRepeatCache";

        public override string Id => HubId;

        private ICounterMetricTracker maxChainIdCounter;
        private ICounterMetricTracker repeatLimitReachedCounter;

        protected override void OnActivate()
        {
            maxChainIdCounter = this.BuildSimpleCounterMetric("MaxChainId", MetricsTypes.Gauge);
            repeatLimitReachedCounter = this.BuildSimpleCounterMetric("RepeatLimitReached", MetricsTypes.Counter);
        }

        public void OnChainIdGenerated(uint maxChainId)
        {
            // SetGauge replaces the previous value instead of adding to it, so the metric shows
            // the latest figure reported.
            maxChainIdCounter.SetGauge(maxChainId);
        }

        public void OnRepeatLimitReached()
        {
            repeatLimitReachedCounter.Increment(null);
        }
    }
}
