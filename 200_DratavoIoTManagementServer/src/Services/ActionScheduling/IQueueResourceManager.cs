/*
 * Resource accounting inside an IContainersQueue. It works out what a container requires and what
 * it costs, decides whether a container or the available resources allow detaching part of it, and
 * bounds how many units can be processed. It also has hooks for the enqueue, dequeue,
 * worker-finish and processing-done stages.
 */
using Dratavo.IoT.ManagementServer.Services.ResourceManagement;

namespace Dratavo.IoT.ManagementServer.Services.ActionScheduling
{
    /// <summary>
    /// Interface for resource management inside <see cref="IContainersQueue"/>.
    /// </summary>
    public interface IQueueResourceManager
    {
        /// <summary>
        /// Calculate container processing requirement.
        /// </summary>
        IResourcesRecord CalculateProcessingRequirement(ActionQueueContainer container);

        /// <summary>
        /// Calculate container processing price.
        /// </summary>
        IResourcesRecord CalculateProcessingPrice(ActionQueueContainer container);

        /// <summary>
        /// Calculate container processing price per id.
        /// </summary>
        IResourcesRecord CalculateProcessingPricePerIdForCallback(ActionQueueContainer container);

        /// <summary>
        /// Checks the container side of a detachment; the next method checks whether the available
        /// resources can cover the minimum detachment.
        /// </summary>
        bool CheckContainerBigEnoughForDetaching(ActionQueueContainer container);

        bool CheckAvailableResourcesEnoughForMinDetaching(IResourcesRecord availableResourcesState);

        /// <summary>
        /// Gives a unit count bounded by the available resources passed in.
        /// </summary>
        int CalculateMaxPossibleUnitsToProcess(IResourcesRecord availableResourcesState);

        IResourcesRecord GetMinSplitRequirementsToWaitFor(ActionQueueContainer container);

        IResourcesRecord GetMaxResourcesWeCanSpend(IResourcesState resourcesState);

        /// <summary>
        /// One hook for each stage of a container's life in the queue; the last one takes a record
        /// of resources to release instead of a container.
        /// </summary>
        void ManageResourcesOnEnqueue(ActionQueueContainer container);
        void ManageResourcesOnDequeue(ActionQueueContainer container);
        void ManageResourcesOnWorkerFinish(ActionQueueContainer container);
        void ManageResourcesOnProcessingDone(IResourcesRecord resourcesToRelease);

        void Validate();
    }
}
