/*
 * A priority queue for CommunicationServiceActionLimitedConnectivity requests, with one resource
 * manager. Queued requests cost nothing, each id costs one
 * LimitedConnectivityDevicesActiveTransactions unit to process, and one
 * LimitedConnectivityDevicesWorkers unit serves as both base requirement and worker price. The
 * manager is built before DetachMinUnitsAmount is checked, but a missing value still throws before
 * anything is returned.
 */
using Dratavo.Connect.Common.ResourceManagement;
using Dratavo.Connect.ManagementServer.Services.ResourceManagement;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling;

internal class LimitedConnectivityDevicesActionsQueue : PriorityQueueActionsQueueBase
{
	#region Private static fields

	private static readonly HashSet<RequestTypeIds> relatedRequestTypeIds = new HashSet<RequestTypeIds>()
	{
		RequestTypeIds.CommunicationServiceActionLimitedConnectivity,
	};
	#endregion

	#region public Override properties
	public override HashSet<RequestTypeIds> RelatedRequestTypeIds => relatedRequestTypeIds;

	public override ResourceConditionOrigins ResourceConditionOrigin => ResourceConditionOrigins.LimitedConnectivityDevicesActionsQueue;

	public override string QueueId => nameof(LimitedConnectivityDevicesActionsQueue);
	#endregion
	#region Constructor

	public LimitedConnectivityDevicesActionsQueue(IQueuesToolsLocator toolsLocator)
		: base(toolsLocator)
	{ }
	#endregion

	protected override QueueResourceManagersCollection BuildResourceManagers(ActionSchedulerQueueConfig config)
	{
		var limitedConnectivityDevicesActionManager = new CommonQueueResourceManager(
			QueueId,
			ToolsLocator.ResourceMonitor)
		{
			QueueingPricePerId = new ResourcesCollection(),
			ProcessingRequirementsPerId = new ResourcesCollection(
				new ResourcesIdValuePair(ResourceTypeIds.LimitedConnectivityDevicesActiveTransactions, 1)),
			ProcessingRequirementsBase = new ResourcesCollection(
				new ResourcesIdValuePair(ResourceTypeIds.LimitedConnectivityDevicesWorkers, 1)),
			ProcessingPricePerId = new ResourcesCollection(
				new ResourcesIdValuePair(ResourceTypeIds.LimitedConnectivityDevicesActiveTransactions, 1)),
			WorkerPricePerId = new ResourcesCollection(),
			WorkerPriceBase = new ResourcesCollection(
				new ResourcesIdValuePair(ResourceTypeIds.LimitedConnectivityDevicesWorkers, 1)),
		};
		// A null config or missing value throws ArgumentException, and the manager built above is
		// never returned.
		if (config?.DetachMinUnitsAmount == null)
		{
			throw new ArgumentException($"{nameof(ActionSchedulerQueueConfig.DetachMinUnitsAmount)} is not configured for {QueueId}");
		}

		// The minimum split combines the configured unit count with the transaction-per-id and
		// worker-base requirements.
		limitedConnectivityDevicesActionManager.MinSplitRequirements = new ResourcesCollection(
			config.DetachMinUnitsAmount.Value,
			limitedConnectivityDevicesActionManager.ProcessingRequirementsPerId,
			limitedConnectivityDevicesActionManager.ProcessingRequirementsBase);
		// The maximum requirement comes from the config and the current resource monitor.
		limitedConnectivityDevicesActionManager.MaxPossibleRequirements = config.GetMaximalPossibleRequirement(
			ToolsLocator.ResourceMonitor,
			limitedConnectivityDevicesActionManager.ProcessingRequirementsPerId,
			limitedConnectivityDevicesActionManager.ProcessingRequirementsBase);

		// This single manager serves every request in the queue.
		return new QueueResourceManagersCollection(
			limitedConnectivityDevicesActionManager);
	}
}
