/*
 * A base for queues whose resource accounting is delegated to a QueueResourceManagersCollection
 * built by the subclass. Configure builds and validates the collection. After that, the enqueue,
 * dequeue and worker-finish hooks and the callback info forward to the manager the collection
 * picks for each container. Processing-done release goes to the collection as a whole. Configure
 * must run before any of these, or QueueResourceManagers is null.
 */
using Dratavo.Connect.ManagementServer.Services.ResourceManagement;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling;

internal abstract class EstimatedActionsQueueBase : ContainersQueueBase
{
	#region Protected fields

	/// <summary>
	/// The setter is private, so only Configure assigns this.
	/// </summary>
	protected virtual QueueResourceManagersCollection QueueResourceManagers { get; private set; }
	#endregion

	#region Protected abstract

	protected abstract QueueResourceManagersCollection BuildResourceManagers(ActionSchedulerQueueConfig config);
	#endregion

	#region Constructor

	protected EstimatedActionsQueueBase(IQueuesToolsLocator toolsLocator)
		: base(toolsLocator)
	{ }
	#endregion

	#region ActionSchedulerQueueBase

	public override void Configure(ActionSchedulerQueueConfig config)
	{
		QueueResourceManagers = BuildResourceManagers(config);
		// Validated right after it is built, so a bad setup surfaces during configuration, not on
		// the first request.
		QueueResourceManagers.Validate();
	}

	protected override ContainerCallbackInfo BuildContainerCallbackInfo(ActionQueueContainer container)
	{
		// The callback carries the per-id processing price of the manager chosen for this
		// container.
		return new ContainerCallbackInfo(container.TrackingId, container.ParentQueue, QueueResourceManagers.GetFor(container).CalculateProcessingPricePerIdForCallback(container));
	}

	protected override void ManageResourcesOnEnqueue(ActionQueueContainer container)
	{
		QueueResourceManagers.GetFor(container).ManageResourcesOnEnqueue(container);
	}

	protected override void ManageResourcesOnDequeue(ActionQueueContainer container)
	{
		QueueResourceManagers.GetFor(container).ManageResourcesOnDequeue(container);
	}

	protected override void ManageResourcesOnWorkerFinish(ActionQueueContainer container)
	{
		QueueResourceManagers.GetFor(container).ManageResourcesOnWorkerFinish(container);
	}

	protected override void ManageResourcesOnProcessingDone(IResourcesRecord resourcesToRelease)
	{
		// There is no container here, so the collection decides how to release the resources.
		QueueResourceManagers.ManageResourcesOnProcessingDone(resourcesToRelease);
	}
	#endregion
}
