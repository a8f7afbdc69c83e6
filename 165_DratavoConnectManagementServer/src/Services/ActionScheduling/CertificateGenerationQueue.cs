/*
 * Priority queue that takes only certificate generation requests. Its single resource manager
 * charges one certificate-generation unit per id and one certificate-generation worker per batch.
 * The same amounts serve as its processing requirement and as its worker price. Queueing and
 * processing carry no per-id price. The smallest batch worth detaching and the most a batch may
 * claim are derived from the queue config and the resource monitor.
 */
using Serilog;
using Dratavo.Connect.Common.ProcessingPriorities;
using Dratavo.Connect.Common.ResourceManagement;
using Dratavo.Connect.ManagementServer.Services.ResourceManagement;
using System;
using System.Collections.Generic;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling
{
    internal class CertificateGenerationQueue : PriorityQueueActionsQueueBase
    {
        private static readonly HashSet<RequestTypeIds> relatedRequestTypeIds = new HashSet<RequestTypeIds>
        {
            RequestTypeIds.CertificateGeneration,
        };

        public override HashSet<RequestTypeIds> RelatedRequestTypeIds => relatedRequestTypeIds;

        public override string QueueId => "CertificateGenerationQueue";
        public override ResourceConditionOrigins ResourceConditionOrigin => ResourceConditionOrigins.CertificateGenerationQueue;

        public CertificateGenerationQueue(IQueuesToolsLocator toolsLocator) : base(toolsLocator)
        {
        }

        protected override QueueResourceManagersCollection BuildResourceManagers(ActionSchedulerQueueConfig config)
        {
            CommonQueueResourceManager generalResourceManager = new CommonQueueResourceManager(QueueId, ToolsLocator.ResourceMonitor);
            generalResourceManager.ProcessingRequirementsPerId = new ResourcesCollection(
                new ResourcesIdValuePair(ResourceTypeIds.CertificateGenerations, 1));
            generalResourceManager.ProcessingRequirementsBase = new ResourcesCollection(
                new ResourcesIdValuePair(ResourceTypeIds.CertificateGenerationWorkers, 1));

            generalResourceManager.WorkerPricePerId = new ResourcesCollection(
                new ResourcesIdValuePair(ResourceTypeIds.CertificateGenerations, 1));
            generalResourceManager.WorkerPriceBase = new ResourcesCollection(new ResourcesIdValuePair(ResourceTypeIds.CertificateGenerationWorkers, 1));

            // These are empty collections rather than null, so Validate accepts them while nothing
            // is charged per id for queueing or processing.
            generalResourceManager.ProcessingPricePerId = new ResourcesCollection();
            generalResourceManager.QueueingPricePerId = new ResourcesCollection();

            // DetachMinUnitsAmount is required, and a missing queue config or a missing value
            // stops the build with an exception.
            if (config?.DetachMinUnitsAmount == null)
            {
                throw new ArgumentException("DetachMinUnitsAmount is not configured for " + QueueId);
            }

            // The minimum split is the requirement for DetachMinUnitsAmount ids, built from the
            // same per-id and base records as the processing requirement.
            generalResourceManager.MinSplitRequirements = new ResourcesCollection(
                config.DetachMinUnitsAmount.Value,
                generalResourceManager.ProcessingRequirementsPerId,
                generalResourceManager.ProcessingRequirementsBase);
            // The upper bound is the requirement for MaxUnitsAmountToProcess ids when that is set
            // and fits the monitor thresholds; otherwise it is the thresholds themselves.
            generalResourceManager.MaxPossibleRequirements = config.GetMaximalPossibleRequirement(
                ToolsLocator.ResourceMonitor,
                generalResourceManager.ProcessingRequirementsPerId,
                generalResourceManager.ProcessingRequirementsBase);

            return new QueueResourceManagersCollection(generalResourceManager);
        }
     }
}
