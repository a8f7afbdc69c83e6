/*
 * Telemetry hub with the id "Workflow" that counts, per second, how many devices were aggregated
 * and how many aggregation batches ran.
 */
using Dratavo.IoT.Telemetry;

namespace Dratavo.IoT.ManagementServer.Services.ActionWorkflow
{
    public class WorkflowTeleHub : TelemetryHub, IWorkflowTeleHub
    {
        public const string HubId = "Workflow";

        private ICounterMetricTracker aggregatedDevicesCounter;
        private ICounterMetricTracker aggregationBuckets;

        public override string Id => HubId;

        protected override void OnActivate()
        {
            // The counters are created only here, so the Add methods need the hub to be activated
            // first.
            aggregatedDevicesCounter = BuildSimpleCounterMetric("AggregatedDevices", MetricsTypes.PerSecondMessage);
            aggregationBuckets = BuildSimpleCounterMetric("AggregationBatches", MetricsTypes.PerSecondMessage);
        }

        public void AddNumberOfProcessedDevices(long numberOfDevices)
        {
            // Adds the whole device count in one change instead of one increment per device.
            aggregatedDevicesCounter.Change(numberOfDevices, null);
        }

        public void AddAggregationBatches()
        {
            // Counts one batch per call.
            aggregationBuckets.Increment(null);
        }
    }
}
