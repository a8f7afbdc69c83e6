/*
 * Publishes rate-limiting telemetry. OnActivate builds the two metric trackers, and SetRates then
 * pushes the total granted permits and the current buffer size into them as gauge values.
 */
using Dratavo.Connect.Telemetry;

namespace Dratavo.Connect.Common.RateLimiting
{
    public abstract class RateLimitingTeleHub : TelemetryHub
    {
        private ICounterMetricTracker totalGrantedTracker;
        private ICounterMetricTracker bufferSizeTracker;
        protected override void OnActivate()
        {
            totalGrantedTracker = this.BuildSimpleCounterMetric("TotalGranted", MetricsTypes.IncrementalCounter);
            bufferSizeTracker = this.BuildSimpleCounterMetric("BufferSize", MetricsTypes.Gauge);
        }

        /// <summary>
        /// OnActivate must have run first, because both trackers stay null until then and this call
        /// would throw.
        /// </summary>
        public void SetRates(long totalGranted, int bufferSize)
        {
            this.totalGrantedTracker.SetGauge(totalGranted);
            this.bufferSizeTracker.SetGauge(bufferSize);
        }
    }
}
