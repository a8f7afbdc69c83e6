namespace Dratavo.IoT.ManagementServer.Services.ActionScheduling
{
    /// <summary>
    /// Action scheduling resource load estimator which is doing nothing.
    /// </summary>
    internal class DummyResourceLoadEstimator : IResourceLoadEstimator
    {
        /// <inheritdoc/>
        public ResourceBasedConsumptionInfo EstimateRequiredConsumption(ActionRequestBase actionRequest)
        {
            // Reports zero required capacity for the action's own resource, so actions never wait
            // on capacity.
            return new ResourceBasedConsumptionInfo(actionRequest.AssociatedResourceId, 0);
        }
    }
}
