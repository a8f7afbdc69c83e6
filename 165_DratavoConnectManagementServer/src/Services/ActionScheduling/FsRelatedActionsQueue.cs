/*
 * A priority queue for two filesystem-related request types, each with its own
 * CommonQueueResourceManager. The default manager serves GlobalActionFsRelated: each id costs one
 * ActionSchedulerQueueLength unit while queued and one FsRelatedActiveTransactions unit to
 * process, on top of one FsRelatedActiveTransactionsWorkers unit.
 * CommunicationServiceActionFsRelated has no per-id processing cost and needs only the worker
 * unit. Both managers need DetachMinUnitsAmount, from which their minimum split requirement is
 * built, and both take their maximum requirement from the config and the resource monitor.
 */
using Dratavo.Connect.Common.ResourceManagement;
using Dratavo.Connect.ManagementServer.Services.ResourceManagement;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling;

internal class FsRelatedActionsQueue : PriorityQueueActionsQueueBase
{
	#region Private static fields

	private static readonly HashSet<RequestTypeIds> relatedRequestTypeIds = new HashSet<RequestTypeIds>()
	{
		RequestTypeIds.CommunicationServiceActionFsRelated,
		RequestTypeIds.GlobalActionFsRelated
	};
	#endregion

	#region public Override properties
	public override HashSet<RequestTypeIds> RelatedRequestTypeIds => relatedRequestTypeIds;

	public override string QueueId => nameof(FsRelatedActionsQueue);

	public override ResourceConditionOrigins ResourceConditionOrigin => ResourceConditionOrigins.FsRelatedActionsQueue;
	#endregion
	#region Constructor

	public FsRelatedActionsQueue(IQueuesToolsLocator toolsLocator)
		: base(toolsLocator)
	{
	}
	#endregion

	#region Override method

	protected override QueueResourceManagersCollection BuildResourceManagers(ActionSchedulerQueueConfig config)
	{
		// A null config or missing value throws ArgumentException before any manager is built.
		if (config?.DetachMinUnitsAmount == null)
		{
			throw new ArgumentException($"{nameof(ActionSchedulerQueueConfig.DetachMinUnitsAmount)} is not configured for {QueueId}");
		}

		// The per-id requirement and per-id price are the same single transaction unit, and the
		// base requirement equals the worker price, so what is checked is what is charged.
		var globalActionFsRelatedManager = new CommonQueueResourceManager(
			QueueId,
			ToolsLocator.ResourceMonitor)
		{
			QueueingPricePerId = new ResourcesCollection(
				new ResourcesIdValuePair(ResourceTypeIds.ActionSchedulerQueueLength, 1)),
			ProcessingRequirementsPerId = new ResourcesCollection(
				new ResourcesIdValuePair(ResourceTypeIds.FsRelatedActiveTransactions, 1)),
			ProcessingRequirementsBase = new ResourcesCollection(
				new ResourcesIdValuePair(ResourceTypeIds.FsRelatedActiveTransactionsWorkers, 1)),
			ProcessingPricePerId = new ResourcesCollection(
				new ResourcesIdValuePair(ResourceTypeIds.FsRelatedActiveTransactions, 1)),
			WorkerPricePerId = new ResourcesCollection(),
			WorkerPriceBase = new ResourcesCollection(
				new ResourcesIdValuePair(ResourceTypeIds.FsRelatedActiveTransactionsWorkers, 1)),
		};
		// Built from the configured unit count and this manager's own per-id and base
		// requirements, so changing those also changes the minimum split.
		globalActionFsRelatedManager.MinSplitRequirements = new ResourcesCollection(
			config.DetachMinUnitsAmount.Value,
			globalActionFsRelatedManager.ProcessingRequirementsPerId,
			globalActionFsRelatedManager.ProcessingRequirementsBase);
		// The upper bound comes from the config together with the current resource monitor, using
		// the same requirement records.
		globalActionFsRelatedManager.MaxPossibleRequirements = config.GetMaximalPossibleRequirement(
			ToolsLocator.ResourceMonitor,
			globalActionFsRelatedManager.ProcessingRequirementsPerId,
			globalActionFsRelatedManager.ProcessingRequirementsBase);

		var queueResourceManagers = new QueueResourceManagersCollection(
			globalActionFsRelatedManager);

		var communicationServiceActionFsRelatedManager = new CommonQueueResourceManager(
			QueueId,
			ToolsLocator.ResourceMonitor)
		{
			QueueingPricePerId = new ResourcesCollection(
				new ResourcesIdValuePair(ResourceTypeIds.ActionSchedulerQueueLength, 1)),
			ProcessingRequirementsPerId = new ResourcesCollection(),
			ProcessingRequirementsBase = new ResourcesCollection(
				new ResourcesIdValuePair(ResourceTypeIds.FsRelatedActiveTransactionsWorkers, 1)),
			ProcessingPricePerId = new ResourcesCollection(),
			WorkerPricePerId = new ResourcesCollection(),
			WorkerPriceBase = new ResourcesCollection(
				new ResourcesIdValuePair(ResourceTypeIds.FsRelatedActiveTransactionsWorkers, 1)),
		};
		// The same construction as for the first manager, but over an empty per-id record.
		communicationServiceActionFsRelatedManager.MinSplitRequirements = new ResourcesCollection(
			config.DetachMinUnitsAmount.Value,
			communicationServiceActionFsRelatedManager.ProcessingRequirementsPerId,
			communicationServiceActionFsRelatedManager.ProcessingRequirementsBase);
		communicationServiceActionFsRelatedManager.MaxPossibleRequirements = config.GetMaximalPossibleRequirement(
			ToolsLocator.ResourceMonitor,
			communicationServiceActionFsRelatedManager.ProcessingRequirementsPerId,
			communicationServiceActionFsRelatedManager.ProcessingRequirementsBase);

		// CommunicationServiceActionFsRelated is mapped to the manager that has no per-id thread cost, while the
		// default manager, which does charge threads, serves every other type in this queue.
		queueResourceManagers.AddRequestSpecificManager(
			RequestTypeIds.CommunicationServiceActionFsRelated,
			communicationServiceActionFsRelatedManager);

		// The first manager, passed to the constructor, serves every type not mapped by
		// AddRequestSpecificManager.
		return queueResourceManagers;
	}
	#endregion
}
