using Dratavo.Connect.Telemetry;


namespace Dratavo.Connect.ManagementServer.Services.ActionWorkflow
{
    /// <summary>
    /// Implements <see cref="IWorkflowTeleHub"/>.
    /// </summary>
    public class WorkflowTeleHub : TelemetryHub, IWorkflowTeleHub
    {
        public const string HubId = "Workflow";

        /// <summary>
        /// Both trackers are null until OnActivate runs.
        /// </summary>
        private ICounterMetricTracker? aggregatedDevicesCounter, aggregationBuckets;

        public override string Id => HubId;

        /// <summary>
        /// Called when the <see cref="TelemetryHub.Activate"/> is called. Implementation must build/add
        /// instances of <see cref="IMetricTracker"/> to this object.
        /// </summary>
        protected override void OnActivate()
        {
            aggregatedDevicesCounter = this.BuildSimpleCounterMetric("AggregatedDevices", MetricsTypes.IncrementalCounter);
            aggregationBuckets = this.BuildSimpleCounterMetric("AggregationBatches", MetricsTypes.IncrementalCounter);
        }

        /// <summary>
        /// Assumes the hub has been activated; before OnActivate the null-forgiving access throws a
        /// NullReferenceException.
        /// </summary>
        public void AddNumberOfProcessedDevices(long numberOfDevices)
        {
            // Adds the given count rather than 1, so one call can record a whole batch of devices.
            aggregatedDevicesCounter!.Change(numberOfDevices, null);
        }

        /// <summary>
        /// Adds one per batch; dividing the AggregatedDevices total by this gives the average batch
        /// size.
        /// </summary>
        public void AddAggregationBatches()
        {
            aggregationBuckets!.Increment(null);
        }
    }
}
