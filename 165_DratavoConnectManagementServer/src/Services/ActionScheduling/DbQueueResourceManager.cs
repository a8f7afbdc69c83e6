/*
 * Does resource accounting for the DB operations queue. Each request is priced by type in a single
 * DbRelatedOperations resource, plus one ActionSchedulerQueueLength unit while it waits. Prices
 * are fixed in the constructor from the threshold in the resource monitor's snapshot. Enqueue
 * consumes the queue-length unit, dequeue consumes the processing price and returns the
 * queue-length unit, and worker finish returns the processing price, so these calls must pair up
 * to keep the monitor balanced. Members about splitting or a separate processing step either throw
 * NotSupportedException or return empty prices.
 */
using Dratavo.Connect.Common.ResourceManagement;
using Dratavo.Connect.ManagementServer.Services.ResourceManagement;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling;

internal class DbQueueResourceManager : IQueueResourceManager
{
	#region Private fields

	private IResourcesRecord commonProcessingPrice;

	private IResourcesRecord hardMaintenanceProcessingPrice;

	private IResourcesRecord softMaintenanceProcessingPrice;

	private IResourcesRecord enqueuePrice;

	private IResourceMonitor resourceMonitor;
	#endregion


	#region Constructor

	public DbQueueResourceManager(IResourceMonitor resourceMonitor)
	{
		this.resourceMonitor = resourceMonitor;
		// The snapshot is read once, so a later change to the threshold does not change the
		// prices.
		var freeResources = this.resourceMonitor.GetSnapshot();
		var dbUsagePercentageDescription = freeResources[ResourceTypeIds.DbRelatedOperations].Description;
		// For example, a threshold of 10 gives prices of 1 for common, 9 for soft maintenance and
		// 10 for hard maintenance. A hard maintenance job therefore claims the whole threshold,
		// and a soft one claims all but a single unit.
		var totalResourcesNeeded = dbUsagePercentageDescription.Threshold;

		this.commonProcessingPrice = new ResourcesCollection(
			new ResourcesIdValuePair(ResourceTypeIds.DbRelatedOperations, 1)
		);

		this.softMaintenanceProcessingPrice = new ResourcesCollection(
			new ResourcesIdValuePair(ResourceTypeIds.DbRelatedOperations, totalResourcesNeeded - 1)
		);

		this.hardMaintenanceProcessingPrice = new ResourcesCollection(
			new ResourcesIdValuePair(ResourceTypeIds.DbRelatedOperations, totalResourcesNeeded)
		);

		this.enqueuePrice = new ResourcesCollection(
			new ResourcesIdValuePair(ResourceTypeIds.ActionSchedulerQueueLength, 1)
		);
	}
	#endregion

	#region IQueueResourceManager implementation
	/// <summary>
	/// The requirement is the same record that ManageResourcesOnDequeue consumes, so what is
	/// checked is exactly what is charged.
	/// </summary>
	public IResourcesRecord CalculateProcessingRequirement(ActionQueueContainer container)
	{
		return GetPriceByRequestType(container.ActionRequest.RequestTypeId);
	}

	/// <summary>
	/// Empty because the DB cost is charged on dequeue and returned on worker finish, not in a
	/// separate processing step.
	/// </summary>
	public IResourcesRecord CalculateProcessingPrice(ActionQueueContainer container)
	{
		return ResourcesCollection.EmptyResourcesCollection;
	}

	public IResourcesRecord CalculateProcessingPricePerIdForCallback(ActionQueueContainer container)
	{
		return ResourcesCollection.EmptyResourcesCollection;
	}

	/// <summary>
	/// Always false, so containers in this queue are never split.
	/// </summary>
	public bool CheckContainerBigEnoughForDetaching(ActionQueueContainer container)
	{
		return false;
	}

	public bool CheckAvailableResourcesEnoughForMinDetaching(IResourcesRecord availableResourcesState)
	{
		throw new NotSupportedException("Detaching is not supported by DB related queue");
	}

	public int CalculateMaxPossibleUnitsToProcess(IResourcesRecord availableResourcesState)
	{
		throw new NotSupportedException("Detaching is not supported by DB related queue");
	}

	public IResourcesRecord GetMinSplitRequirementsToWaitFor(ActionQueueContainer container)
	{
		throw new NotSupportedException("Detaching is not supported by DB related queue");
	}

	public IResourcesRecord GetMaxResourcesWeCanSpend(IResourcesState resourcesState)
	{
		// Every available value in the state may be spent.
		return ResourcesCollection.AvailableValuesFrom(resourcesState);
	}

	public void ManageResourcesOnEnqueue(ActionQueueContainer container)
	{
		ResourcesManagementHelper.ConsumeResources(resourceMonitor, enqueuePrice);
	}

	public void ManageResourcesOnDequeue(ActionQueueContainer container)
	{
		var processingPrice = GetPriceByRequestType(container.ActionRequest.RequestTypeId);
		// Consumed before the queue-length unit is released, so for a moment both are held.
		ResourcesManagementHelper.ConsumeResources(resourceMonitor, processingPrice);
		ResourcesManagementHelper.ReleaseResources(resourceMonitor, enqueuePrice);
	}

	public void ManageResourcesOnWorkerFinish(ActionQueueContainer container)
	{
		var processingPrice = GetPriceByRequestType(container.ActionRequest.RequestTypeId);
		ResourcesManagementHelper.ReleaseResources(resourceMonitor, processingPrice);
	}

	public void ManageResourcesOnProcessingDone(IResourcesRecord resourcesToRelease)
	{
		throw new NotSupportedException("Processing step is not supported by DB related queue");
	}

	/// <summary>
	/// Nothing to validate, because the prices are built internally.
	/// </summary>
	public void Validate()
	{ }

	public IResourcesRecord GetPriceByRequestType(RequestTypeIds requestTypeId)
	{
		switch (requestTypeId)
		{
			case RequestTypeIds.DbOperation:
				return commonProcessingPrice;
			case RequestTypeIds.DbSoftMaintenance:
				return softMaintenanceProcessingPrice;
			case RequestTypeIds.DbHardMaintenance:
				return hardMaintenanceProcessingPrice;
			default:
				// Any request type other than the three DB types gets an ArgumentException.
				throw new ArgumentException($"unknown requestTypeId: {requestTypeId}");
		}
	}
	#endregion
}
