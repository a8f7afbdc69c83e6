using Dratavo.IoT.Telemetry;

namespace Dratavo.IoT.ManagementServer.Services.Actions.ActionTracking
{
    /// <summary>
    /// <see cref="TelemetryHub"/> for DRATAVO Connect action callback manager
    /// </summary>
    public class ActionResultCallbackTeleHub : TelemetryHub, IActionResultCallbackTeleHub
    {
        public const string HubId = "ActionResultCallback";

        /// <summary>
        /// These fields are null until OnActivate runs, so the counter methods depend on the hub
        /// having been activated.
        /// </summary>
        private ICounterMetricTracker totalCallbacks;       // Total number of outstanding callbacks waiting for action results (this should stay stable)
        private ICounterMetricTracker failures;             // Running total of how many times a callback has resulted in a failure results (not including timeouts)
        private ICounterMetricTracker lostCallbacks;        // number of lost callbacks, being the number of times a valid callback had to be garbage collected because it was never disposed (missing using block)

        public override string Id => HubId;

        protected override void OnActivate()
        {
            // This is a gauge because created callbacks add to it and disposed ones take away;
            // other counters only grow.
            totalCallbacks = BuildSimpleCounterMetric("TotalCallbacks", MetricsTypes.Gauge);
            failures = BuildSimpleCounterMetric("Failures");
            lostCallbacks = BuildSimpleCounterMetric("LostCallbacks");
        }

        public void CallbackCreated() => totalCallbacks.Increment();

        public void CallbackDisposed() => totalCallbacks.Decrement();

        public void CountFailures() => failures.Increment();

        /// <summary>
        /// Counts callbacks that were collected without being disposed.
        /// </summary>
        public void LostCallbackDetected() => lostCallbacks.Increment();
    }
}
