/*
 * Resource manager for one queue, configured through price and requirement records and driven by
 * the queue as each container moves through its life. Enqueueing consumes the queueing price.
 * Dequeueing consumes the processing price (skipped for fire-and-forget requests) and the worker
 * price, and releases the queueing price. A worker finishing releases the worker price, and
 * finished processing releases whatever record the caller passes. The sizing methods compare these
 * records with a container's requirement or with the available resources. They decide whether a
 * container is big enough to detach and how many units fit. Validate checks that the records are
 * set and that the minimum split fits within the maximum.
 */
using Serilog;
using Dratavo.Connect.Common.ResourceManagement;
using Dratavo.Connect.ManagementServer.Services.ResourceManagement;
using System;
using System.Linq;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling
{
    internal class CommonQueueResourceManager : IQueueResourceManager
    {
        protected string queueId;
        protected IResourceMonitor resourceMonitor;


        /// <summary>
        /// The per-id cost held while an id waits in the queue.
        /// </summary>
        public IResourcesRecord QueueingPricePerId { get; set; }

        public IResourcesRecord ProcessingRequirementsPerId { get; set; }

        public IResourcesRecord ProcessingRequirementsBase { get; set; }

        public IResourcesRecord MinSplitRequirements { get; set; }

        public IResourcesRecord WorkerPricePerId { get; set; }
        public IResourcesRecord WorkerPriceBase { get; set; }

        public IResourcesRecord ProcessingPricePerId { get; set; }
        public IResourcesRecord MaxPossibleRequirements { get; set; }

        public CommonQueueResourceManager(string queueId, IResourceMonitor resourceMonitor)
        {
            this.queueId = queueId;
            this.resourceMonitor = resourceMonitor;
        }

        public virtual IResourcesRecord CalculateProcessingRequirement(ActionQueueContainer container)
        {
            // The unit count is the number of normalised ids, combined with the per-id and base
            // requirement records.
            return new ResourcesCollection(container.ActionRequest.AssociatedUnitsIdsNormalized.Count(), ProcessingRequirementsPerId, ProcessingRequirementsBase);
        }

        public virtual IResourcesRecord CalculateProcessingPrice(ActionQueueContainer container)
        {
            // The processing price has no base part, so only the unit count and the per-id price
            // feed into it.
            var processingPrice = new ResourcesCollection(container.ActionRequest.AssociatedUnitsIdsNormalized.Count(), ProcessingPricePerId, null);
            return processingPrice;
        }

        public virtual IResourcesRecord CalculateProcessingPricePerIdForCallback(ActionQueueContainer container)
        {
            //return resources collection without units amount to enable worker's callback adequately consume/release resources
            return ProcessingPricePerId;
        }

        public virtual bool CheckContainerBigEnoughForDetaching(ActionQueueContainer container)
        {
            // A container can be detached when its own processing requirement covers the minimum
            // split.
            return (MinSplitRequirements.CanBeCoveredBy(container.ResourcesProcessingRequirement));
        }

        /// <summary>
        /// The same minimum is checked against the free resources, so detaching waits until at
        /// least one minimum split is available.
        /// </summary>
        public virtual bool CheckAvailableResourcesEnoughForMinDetaching(IResourcesRecord availableResourcesState)
        {
            return (MinSplitRequirements.CanBeCoveredBy(availableResourcesState));
        }

        public virtual int CalculateMaxPossibleUnitsToProcess(IResourcesRecord availableResourcesState)
        {
            return ContainersHelper.CalculateMaxPossibleUnitsToProcessCommon(availableResourcesState, ProcessingRequirementsBase, ProcessingRequirementsPerId);
        }

        public virtual IResourcesRecord GetMinSplitRequirementsToWaitFor(ActionQueueContainer container)
        {
            return MinSplitRequirements;
        }

        /// <summary>
        /// Spends at most MaxPossibleRequirements, or, per resource kind, what is currently
        /// available when less than that is free.
        /// </summary>
        public IResourcesRecord GetMaxResourcesWeCanSpend(IResourcesState resourcesState)
        {
            // When every kind is covered, the configured record itself is returned. Otherwise the
            // fresh availability collection is trimmed in place by LimitBy and returned.
            ResourcesCollection availableResources = ResourcesCollection.AvailableValuesFrom(resourcesState);
            if (MaxPossibleRequirements.CanBeCoveredBy(availableResources))
            {
                return MaxPossibleRequirements;
            }
            availableResources.LimitBy(MaxPossibleRequirements);
            return availableResources;
        }

        public virtual void ManageResourcesOnEnqueue(ActionQueueContainer container)
        {
            // The queueing price is charged once per normalised id and is released on dequeue
            // using the same count.
            int unitsCount = container.ActionRequest.AssociatedUnitsIdsNormalized.Count();
            ResourcesManagementHelper.ConsumeResources(resourceMonitor, unitsCount, QueueingPricePerId);
        }

        public virtual void ManageResourcesOnDequeue(ActionQueueContainer container)
        {
            int unitsCount = container.ActionRequest.AssociatedUnitsIdsNormalized.Count();
            // Fire-and-forget requests are never charged the processing price here.
            if (!container.ActionRequest.FireAndForget)
            {
                ResourcesManagementHelper.ConsumeResources(resourceMonitor, unitsCount, ProcessingPricePerId);
            }
            // The worker price is charged per id plus base, and ManageResourcesOnWorkerFinish
            // releases it with the same unit count.
            ResourcesManagementHelper.ConsumeResources(resourceMonitor, unitsCount, WorkerPricePerId, WorkerPriceBase);
            // The release uses the count taken now, so the normalised ids must not change between
            // enqueue and dequeue or the monitor's totals drift.
            ResourcesManagementHelper.ReleaseResources(resourceMonitor, unitsCount, QueueingPricePerId);
        }

        public virtual void ManageResourcesOnWorkerFinish(ActionQueueContainer container)
        {
            int unitsCount = container.ActionRequest.AssociatedUnitsIdsNormalized.Count();
            ResourcesManagementHelper.ReleaseResources(resourceMonitor, unitsCount, WorkerPricePerId, WorkerPriceBase);
        }

        public virtual void ManageResourcesOnProcessingDone(IResourcesRecord resourcesToRelease)
        {
            // The given record is released as it is; working out what to release is up to the
            // caller.
            ResourcesManagementHelper.ReleaseResources(resourceMonitor, resourcesToRelease);
        }

        /// <summary>
        /// For the worker price and the processing requirements only one record of each per-id and
        /// base pair is needed. Every other record must be set.
        /// </summary>
        public virtual void Validate()
        {
            if (ProcessingPricePerId == null)
            {
                throw new Exception("ProcessingPrice is not configured for " + queueId);
            }

            if (QueueingPricePerId == null)
            {
                throw new Exception("QueueingPrice is not configured for " + queueId);
            }

            if (WorkerPricePerId == null && WorkerPriceBase == null)
            {
                throw new Exception("WorkerPrice is not configured for " + queueId);
            }

            if (ProcessingRequirementsPerId == null && ProcessingRequirementsBase == null)
            {
                throw new Exception("ProcessingRequirements is not configured for " + queueId);
            }

            if(MaxPossibleRequirements == null)
            {
                throw new Exception("MaxPossibleRequirements is not configured for " + queueId);
            }

            if (MinSplitRequirements == null)
            {
                throw new Exception("MinSplitProcessingRequirements is not configured for " + queueId);
            }

            // The minimum split must fit within the most a batch may claim.
            if(!MinSplitRequirements.CanBeCoveredBy(MaxPossibleRequirements))
            {
                throw new Exception($"MinSplitProcessingRequirements ({MinSplitRequirements.ToString()}) is bigger than MaxPossibleRequirements ({MaxPossibleRequirements.ToString()})");
            }
        }
    }
}
