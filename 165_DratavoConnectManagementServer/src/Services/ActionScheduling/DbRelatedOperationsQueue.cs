/*
 * A priority queue for the three DB request types, which prices requests with a
 * DbQueueResourceManager and runs each one by invoking its handler. BuildResourceManagers creates
 * the manager and keeps a reference that EvaluateContainer uses later, so configuration must come
 * before any container is evaluated. Valid and failed containers take the same path. Exceptions
 * from a handler are logged and counted, not rethrown.
 */
using System.Reflection;

using Serilog;

using Dratavo.Connect.ManagementServer.Services.ResourceManagement;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling;

internal class DbRelatedOperationsQueue : PriorityQueueActionsQueueBase
{
	#region Private static fields
	private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

	private static readonly HashSet<RequestTypeIds> relatedRequestTypeIds = new HashSet<RequestTypeIds>()
	{
		RequestTypeIds.DbOperation,
		RequestTypeIds.DbSoftMaintenance,
		RequestTypeIds.DbHardMaintenance
	};
	#endregion

	#region Private fields

	private DbQueueResourceManager dbQueueResourceManager;
	#endregion

	#region Public override properties

	public override HashSet<RequestTypeIds> RelatedRequestTypeIds => relatedRequestTypeIds;

	public override string QueueId => "DbOperations";

	public override ResourceConditionOrigins ResourceConditionOrigin => ResourceConditionOrigins.DbOperations;
	#endregion

	#region Constructor

	public DbRelatedOperationsQueue(IQueuesToolsLocator toolsLocator)
		: base(toolsLocator)
	{ }
	#endregion

	#region Overrides methods

	protected override QueueResourceManagersCollection BuildResourceManagers(ActionSchedulerQueueConfig config)
	{
		// Kept in a field as well, because EvaluateContainer needs the type-specific pricing
		// method.
		dbQueueResourceManager = new DbQueueResourceManager(ToolsLocator.ResourceMonitor);
		return new QueueResourceManagersCollection(dbQueueResourceManager);
	}

	protected override void EvaluateContainer(ActionQueueContainer container)
	{
		// Sets the container's requirement to the full price for its type, as the manager charges
		// on dequeue.
		container.ResourcesProcessingRequirement = dbQueueResourceManager.GetPriceByRequestType(container.ActionRequest.RequestTypeId);
	}

	protected override async Task ProcessContainerAsValidAsync(ActionQueueContainer container)
	{
		await ProcessContainerInternalAsync(container);
	}

	/// <summary>
	/// A container marked as failed still has its handler run.
	/// </summary>
	protected override async Task ProcessContainerAsFailedAsync(ActionQueueContainer container)
	{
		await ProcessContainerInternalAsync(container);
	}
	#endregion

	#region Private methods

	private async Task ProcessContainerInternalAsync(ActionQueueContainer container)
	{
		// The cast throws InvalidCastException if a request of another class arrives with one of
		// these type ids.
		var dbOperationActionRequest = (DbOperationActionRequest)container.ActionRequest;
		try
		{
			await dbOperationActionRequest.ProcessAsync();
		}
		catch (Exception e)
		{
			// Swallowing the exception keeps the queue running; a caller awaiting through
			// DbOperationsScheduleHelper has already received it.
			ToolsLocator?.TeleHub.CountFailures();
			Log.Error(e, $"Failed to process db action request");
		}
	}
	#endregion
}
