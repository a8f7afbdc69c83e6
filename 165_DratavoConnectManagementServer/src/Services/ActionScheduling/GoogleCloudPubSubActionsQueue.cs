/*
 * A priority queue for GoogleCloudPubSub requests, with one resource manager used for every
 * request. Each id costs one ActionSchedulerQueueLength unit while queued and one
 * GoogleCloudPubSubWorkload unit to process. A container also needs one GoogleCloudPubSubWorkers
 * unit, which is also its worker price. DetachMinUnitsAmount must be configured; it sets the
 * smallest split, and the config sets the largest.
 */
using Dratavo.Connect.Common.ResourceManagement;
using Dratavo.Connect.ManagementServer.Services.ResourceManagement;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling;

internal class GoogleCloudPubSubActionsQueue : PriorityQueueActionsQueueBase
{

	#region Private static fields

	private static readonly HashSet<RequestTypeIds> relatedRequestTypeIds = new()
	{
		RequestTypeIds.GoogleCloudPubSub
	};
	#endregion

	public override HashSet<RequestTypeIds> RelatedRequestTypeIds => relatedRequestTypeIds;

	public override string QueueId => nameof(GoogleCloudPubSubActionsQueue);

	public override ResourceConditionOrigins ResourceConditionOrigin => ResourceConditionOrigins.GoogleCloudPubSubQueue;

	public GoogleCloudPubSubActionsQueue(IQueuesToolsLocator toolsLocator)
		: base(toolsLocator)
	{
	}

	protected override QueueResourceManagersCollection BuildResourceManagers(ActionSchedulerQueueConfig config)
	{
		// Checked first, so a missing value fails Configure before the manager is built.
		if (config?.DetachMinUnitsAmount == null)
		{
			throw new ArgumentException($"{nameof(ActionSchedulerQueueConfig.DetachMinUnitsAmount)} is not configured for {QueueId}");
		}

		// Requirement and price per id match, so the workload that is checked is the workload that
		// is consumed.
		var googleCloudPubSubActionManager = new CommonQueueResourceManager(
			QueueId,
			ToolsLocator.ResourceMonitor)
		{
			QueueingPricePerId = new ResourcesCollection(
				new ResourcesIdValuePair(ResourceTypeIds.ActionSchedulerQueueLength, 1)),
			ProcessingRequirementsPerId = new ResourcesCollection(
				new ResourcesIdValuePair(ResourceTypeIds.GoogleCloudPubSubWorkload, 1)),
			ProcessingRequirementsBase = new ResourcesCollection(
				new ResourcesIdValuePair(ResourceTypeIds.GoogleCloudPubSubWorkers, 1)),
			ProcessingPricePerId = new ResourcesCollection(
				new ResourcesIdValuePair(ResourceTypeIds.GoogleCloudPubSubWorkload, 1)),
			WorkerPricePerId = new ResourcesCollection(),
			WorkerPriceBase = new ResourcesCollection(
				new ResourcesIdValuePair(ResourceTypeIds.GoogleCloudPubSubWorkers, 1)),
		};
		// Combines the configured minimum unit count with the per-id and base requirements.
		googleCloudPubSubActionManager.MinSplitRequirements = new ResourcesCollection(
			config.DetachMinUnitsAmount.Value,
			googleCloudPubSubActionManager.ProcessingRequirementsPerId,
			googleCloudPubSubActionManager.ProcessingRequirementsBase);
		// The upper bound is taken from the config and the current resource monitor.
		googleCloudPubSubActionManager.MaxPossibleRequirements = config.GetMaximalPossibleRequirement(
			ToolsLocator.ResourceMonitor,
			googleCloudPubSubActionManager.ProcessingRequirementsPerId,
			googleCloudPubSubActionManager.ProcessingRequirementsBase);

		// No request-specific manager is added, so every request uses this one.
		return new QueueResourceManagersCollection(
			googleCloudPubSubActionManager);
	}
}
