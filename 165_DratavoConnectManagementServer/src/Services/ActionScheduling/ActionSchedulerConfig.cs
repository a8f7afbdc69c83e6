/*
 * Holds the scheduler settings: worker-count options for the scheduler as a whole, plus a list of
 * per-queue settings. WorkersCountCalculated derives the number of workers either from fixed
 * numbers or from the resource monitor's thresholds, and rejects a zero result. Each queue config
 * can work out the largest resource requirement that one of its processing batches may claim,
 * capped by the monitor's thresholds.
 */
using Dratavo.Connect.Common.ResourceManagement;
using Dratavo.Connect.ManagementServer.Services.ResourceManagement;
using System;
using System.Collections.Generic;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling
{
    public class ActionSchedulerConfig
    {
        public const string SectionName = "actionScheduler";

        public int? WorkersCountMultiplierPerCore { get; set; }

        public int? QueueTimeoutMin { get; set; }

        public List<ActionSchedulerQueueConfig> Queues { get; set; }

        public int? WorkersCount { get; set; }
        public bool IgnoreResourcesBasedWorkersNumber { get; set; }

        public int WorkersCountCalculated(
            IEnumerable<ResourceTypeIds> workerRelatedResourceTypeIds,
            IResourceMonitor resourceMonitor)
        {
            long totalWorkers = 0;
            // In fixed mode the count is WorkersCount, or the processor count when it is unset,
            // times the optional per-core multiplier. For example, 8 cores with no WorkersCount
            // and a multiplier of 2 give 16.
            if (IgnoreResourcesBasedWorkersNumber)
            {
                totalWorkers = WorkersCount ?? Environment.ProcessorCount;
                if (WorkersCountMultiplierPerCore.HasValue)
                {
                    totalWorkers *= WorkersCountMultiplierPerCore.Value;
                }
            }
            else
            {
                // Otherwise the count is the sum of the snapshot thresholds of each worker-related
                // resource type. Any type whose threshold is zero throws at once rather than being
                // skipped.
                var snap = resourceMonitor.GetSnapshot();
                foreach (var resourceTypeId in workerRelatedResourceTypeIds)
                {
                    long amount = snap[resourceTypeId].Description.Threshold;
                    if (amount == 0)
                    {
                        throw new Exception($"Number of workers is not specified for {resourceTypeId}");
                    }

                    totalWorkers += amount;
                }
            }

            // Zero can still come from fixed mode (a WorkersCount or multiplier of 0) or from an
            // empty list of resource types, and both are rejected here.
            if (totalWorkers == 0)
            {
                throw new Exception("Total number of workers is not specified");
            }

            return (int)totalWorkers;
        }
    }
    /// <summary>
    /// Per-queue settings; each numeric limit is nullable and stays null when not configured.
    /// </summary>
    public class ActionSchedulerQueueConfig
    {
        public string QueueId { get; set; }

        public int? DetachMinUnitsAmount { get; set; }

        public int? MaxUnitsAmountToProcess { get; set; }

        public int? MaxQueueLength { get; set; }

        public int? AggregationDelayMs { get; set; }
        public int? AggregationBucketLimit { get; set; }
        public IResourcesRecord GetMaximalPossibleRequirement(
            IResourceMonitor resourceMonitor,
            IResourcesRecord processingRequirementsPerId,
            IResourcesRecord processingRequirementsBase)
        {
            ResourcesCollection maximalPossibleRequirements = new ResourcesCollection();

            // The starting point is each resource type's threshold from one monitor snapshot,
            // which is the most the monitor allows of that type.
            var resourcesSnapshot = resourceMonitor.GetSnapshot();
            foreach (var resourceTypeId in ResourcesSet.Types)
            {
                long resourceAmount = resourcesSnapshot[resourceTypeId].Description.Threshold;
                maximalPossibleRequirements[resourceTypeId] = resourceAmount;
            }

            // When a unit cap and a per-id requirement are both given, the requirement for
            // MaxUnitsAmountToProcess ids is built from the per-id and base records. It is used
            // only if the thresholds can cover it; otherwise the thresholds are returned.
            if (MaxUnitsAmountToProcess.HasValue && processingRequirementsPerId != null)
            {
                ResourcesCollection maximalExpectedResources = new ResourcesCollection(MaxUnitsAmountToProcess.Value, processingRequirementsPerId, processingRequirementsBase);
                if (maximalExpectedResources.CanBeCoveredBy(maximalPossibleRequirements))
                {
                    return maximalExpectedResources;
                }
            }
            return maximalPossibleRequirements;
        }
    }
}
