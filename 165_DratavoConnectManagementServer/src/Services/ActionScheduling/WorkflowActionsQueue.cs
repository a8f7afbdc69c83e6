/*
 * A workflow action queue built on the priority-queue base that accepts only WorkflowAction
 * requests and reports its resource condition as coming from the workflows queue. Its single
 * resource manager charges nothing for queueing. For each id it requires one database connection
 * per device and one device lock, and for each worker one workflows worker. Failed containers are
 * handed to the failure hook, which finishes at once. The queue's configuration must set
 * DetachMinUnitsAmount, or building the resource managers throws.
 */
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.ResourceManagement;
using Dratavo.Connect.ManagementServer.Services.ResourceManagement;
using ResourceConditionOrigins = Dratavo.Connect.ManagementServer.Services.ResourceManagement.ResourceConditionOrigins;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling;

internal class WorkflowActionsQueue : PriorityQueueActionsQueueBase
{
    /// <summary>
    /// A single static set is shared by every instance and returned by RelatedRequestTypeIds.
    /// </summary>
    private static readonly HashSet<RequestTypeIds> relatedRequestTypeIds = [RequestTypeIds.WorkflowAction];

    public override HashSet<RequestTypeIds> RelatedRequestTypeIds => relatedRequestTypeIds;
    public override string QueueId => "WorkflowActionsQueue";
    public override ResourceConditionOrigins ResourceConditionOrigin => ResourceConditionOrigins.WorkflowsQueue;

    /// <summary>
    /// When true, failed containers go to ProcessContainerAsFailedAsync below.
    /// </summary>
    protected override bool CallHandlerForFailedContainers => true;

    public WorkflowActionsQueue(IQueuesToolsLocator toolsLocator)
        : base(toolsLocator)
    {
    }

    protected override QueueResourceManagersCollection BuildResourceManagers(ActionSchedulerQueueConfig config)
    {
        // The per-id and base requirements repeated in MinSplitRequirements and
        // MaxPossibleRequirements must match ProcessingRequirementsPerId and
        // ProcessingRequirementsBase, so a change to one needs the same change in the others.
        var resourceManager = new CommonQueueResourceManager(QueueId, ToolsLocator.ResourceMonitor)
        {
            QueueingPricePerId = new ResourcesCollection(),
            ProcessingRequirementsPerId = new ResourcesCollection(
                new ResourcesIdValuePair(ResourceTypeIds.DbConnectionsPerDevice, 1),
                new ResourcesIdValuePair(ResourceTypeIds.DeviceLock, 1)),
            ProcessingRequirementsBase = new ResourcesCollection(
                new ResourcesIdValuePair(ResourceTypeIds.WorkflowsWorkers, 1)),
            ProcessingPricePerId = new ResourcesCollection(),
            WorkerPriceBase = new ResourcesCollection(
                new ResourcesIdValuePair(ResourceTypeIds.WorkflowsWorkers, 1)),
            MinSplitRequirements = config?.DetachMinUnitsAmount is not { } minUnitsConfig
                ? throw new ArgumentException("DetachMinUnitsAmount is not configured for " + QueueId)
                : new ResourcesCollection(
                    minUnitsConfig,
                    new ResourcesCollection(
                        new ResourcesIdValuePair(ResourceTypeIds.DbConnectionsPerDevice, 1),
                        new ResourcesIdValuePair(ResourceTypeIds.DeviceLock, 1)),
                    new ResourcesCollection(
                        new ResourcesIdValuePair(ResourceTypeIds.WorkflowsWorkers, 1))),
            MaxPossibleRequirements = config.GetMaximalPossibleRequirement(
                ToolsLocator.ResourceMonitor,
                new ResourcesCollection(
                    new ResourcesIdValuePair(ResourceTypeIds.DbConnectionsPerDevice, 1),
                    new ResourcesIdValuePair(ResourceTypeIds.DeviceLock, 1)),
                new ResourcesCollection(
                    new ResourcesIdValuePair(ResourceTypeIds.WorkflowsWorkers, 1)))
        };

        return new QueueResourceManagersCollection(resourceManager);
    }

    protected override Task ProcessContainerAsFailedAsync(ActionQueueContainer container)
    {
        // Note: this part intentionally left blank
        return Task.CompletedTask;
    }
}
