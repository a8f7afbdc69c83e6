using System.Collections.Generic;
using System.Linq;
using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling
{
    /// <summary>
    /// Tracks, per callback, the associated ids still waiting for a final result and the resources
    /// locked for them. Callers must hold SyncObj around LinkContainer and
    /// ForgetAssociatedIdGetResourcesToUnlock.
    /// </summary>
    public class ContainerCallbackInfo
    {
        /// <summary>
        /// The instance is its own lock object; ContainersQueueBase locks on it around every call
        /// that changes state.
        /// </summary>
        public object SyncObj => this;
        public IContainersQueue ParentQueue { get; }
        public int TrackingId { get; }

        public ContainerCallbackInfo(int trackingId, IContainersQueue parentQueue, IResourcesRecord resourcesPricePerAssociatedId)
        {
            TrackingId = trackingId;
            ParentQueue = parentQueue;
            this.resourcesPricePerAssociatedId = resourcesPricePerAssociatedId;

            lockedResources = new ResourcesCollection();
            associatedIds = new HashSet<int>();
            thereIsNoAssociatedIds = true;     // limiters are absence of specific ids
        }

        /// <summary>
        /// Several containers can share one callback, so ids and prices from each linked container
        /// add up. A null container is ignored.
        /// </summary>
        public void LinkContainer(ActionQueueContainer container)
        {
            if (container == null)
            { return; }

            // If one of the containers passes through a queue with no related ids
            // there is nothing to do because action instructions may contain instructions for any ids.
            // The only way to get back is to be processed.

            associatedIds.UnionWith(container.ActionRequest.AssociatedUnitsIdsNormalized);
            // The flag turns false as soon as any id is tracked. A container with no ids leaves it
            // unchanged.
            thereIsNoAssociatedIds = !associatedIds.Any();
            // A container without a processing price still adds its ids but locks nothing.
            if (container.ResourcesProcessingPrice == null)
            { return; }

            if (lockedResources == null)
            { lockedResources = new ResourcesCollection(); }
            lockedResources.Add(container.ResourcesProcessingPrice);
        }

        /// <summary>
        /// If no id was ever linked, this returns fullyProcessed true with nothing to unlock.
        /// </summary>
        public void ForgetAssociatedIdGetResourcesToUnlock(int id, out IResourcesRecord resourcesToUnlock, out IResourcesRecord resourcesStillLocked, out bool fullyProcessed, out bool knownId)
        {
            // This method will be called once per action instruction as the "Id" identifies specific action instruction

            knownId = false;
            if (associatedIds != null)
            { knownId = associatedIds.Remove(id); }

            resourcesStillLocked = null;
            resourcesToUnlock = null;

            if (associatedIds == null || associatedIds.Count == 0)
            {
                // The flag flips back only once, so the whole remaining lock is handed out a
                // single time. Later calls on the empty set return nothing to unlock.
                if (thereIsNoAssociatedIds == false)
                {
                    // Processing is finished.
                    // Release the resources that are still locked for the batch.

                    thereIsNoAssociatedIds = true;      // means that batch is processed and no more ids expected
                    // Only a known id releases the lock, so a repeated final result for the same
                    // id unlocks nothing.
                    if (knownId)
                    { resourcesToUnlock = lockedResources; }

                    // nothing is left locked for the callback
                    resourcesStillLocked = ResourcesCollection.EmptyResourcesCollection;
                }
            }
            else if (lockedResources != null && resourcesPricePerAssociatedId != null)
            {
                // There are more ids to process
                // Resources locks are reduced by number of currently processed units
                if (knownId)
                {
                    // Example: 6 locked for 3 ids at 2 each. The first two results unlock 2 each
                    // and leave 2. The last result hands over the remaining 2 through the
                    // empty-set branch.
                    lockedResources.Reduce(resourcesPricePerAssociatedId);
                    resourcesToUnlock = resourcesPricePerAssociatedId;
                }
                resourcesStillLocked = lockedResources;     // So we report what is still locked for the given id
            }

            fullyProcessed = thereIsNoAssociatedIds;

            // see ContainersQueueBase.EnqueueAsync
        }

        private bool thereIsNoAssociatedIds;
        private ResourcesCollection lockedResources;
        private IResourcesRecord resourcesPricePerAssociatedId;
        private HashSet<int> associatedIds;
    }
}
