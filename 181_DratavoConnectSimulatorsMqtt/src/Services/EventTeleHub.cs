using Dratavo.Connect.Telemetry;

namespace Dratavo.Connect.Simulators.Mqtt.Services
{
    /// <summary>
    /// Telemetry of the events the simulated devices send (print events of the Zebra RPC printers).
    /// </summary>
    public class EventTeleHub : TelemetryHub
    {
        public const string HubId = "Event";

        private ICounterMetricTracker printEventsSent;

        public override string Id => HubId;

        protected override void OnActivate()
        {
            printEventsSent = BuildSimpleCounterMetric("PrintEventsSent", MetricsTypes.IncrementalCounter);
        }

        public void CountPrintEventSent() => printEventsSent.Increment();
    }
}
