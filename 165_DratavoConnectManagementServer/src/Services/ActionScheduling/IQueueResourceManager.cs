/*
 * Resource bookkeeping for a queue's containers. It computes each container's processing
 * requirement, its price and its price per id for a callback. It checks whether a container, or
 * the available resources, allow detaching, and caps the units processable from those resources.
 * It also gives the minimum split requirement to wait for and the most a resources state lets it
 * spend. Accounting is adjusted at enqueue, dequeue and worker finish, and on processing done with
 * a record of resources to release.
 */
using Dratavo.Connect.ManagementServer.Services.ResourceManagement;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling;

public interface IQueueResourceManager
{
    IResourcesRecord CalculateProcessingRequirement(ActionQueueContainer container);
    IResourcesRecord CalculateProcessingPrice(ActionQueueContainer container);
    IResourcesRecord CalculateProcessingPricePerIdForCallback(ActionQueueContainer container);

    bool CheckContainerBigEnoughForDetaching(ActionQueueContainer container);
    bool CheckAvailableResourcesEnoughForMinDetaching(IResourcesRecord availableResourcesState);
    int CalculateMaxPossibleUnitsToProcess(IResourcesRecord availableResourcesState);

    IResourcesRecord GetMinSplitRequirementsToWaitFor(ActionQueueContainer container);
    IResourcesRecord GetMaxResourcesWeCanSpend(IResourcesState resourcesState);

    void ManageResourcesOnEnqueue(ActionQueueContainer container);
    void ManageResourcesOnDequeue(ActionQueueContainer container);
    void ManageResourcesOnWorkerFinish(ActionQueueContainer container);
    void ManageResourcesOnProcessingDone(IResourcesRecord resourcesToRelease);

    void Validate();
}
