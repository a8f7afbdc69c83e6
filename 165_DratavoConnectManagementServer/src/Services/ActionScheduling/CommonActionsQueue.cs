/*
 * Priority queue shared by test, action-firing, global and communication-service requests. It
 * builds two resource managers: a general one passed to the collection's constructor, and one
 * registered for communication-service actions. Both charge one queue-length unit per queued id
 * and take one general-workload worker per batch. Only the communication-service manager also
 * requires, and charges as its processing price, one general-workload unit per id. Those requests
 * are therefore bounded by the general-workload resource as well as by the workers. The minimum
 * split and the maximum requirement for both managers come from the same queue config.
 */
using Dratavo.Connect.Common.ProcessingPriorities;
using Dratavo.Connect.Common.ResourceManagement;
using Dratavo.Connect.ManagementServer.Services.ResourceManagement;
using System;
using System.Collections.Generic;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling
{
    internal class CommonActionsQueue : PriorityQueueActionsQueueBase
    {
        private static readonly HashSet<RequestTypeIds> relatedRequestTypeIds = new HashSet<RequestTypeIds>
        {
            RequestTypeIds.TestAction,
            RequestTypeIds.ActionFiringRequest,
            RequestTypeIds.GlobalAction,
            RequestTypeIds.CommunicationServiceAction
        };

        public override HashSet<RequestTypeIds> RelatedRequestTypeIds => relatedRequestTypeIds;

        public override string QueueId => "CommonActionsQueue";
        public override ResourceConditionOrigins ResourceConditionOrigin => ResourceConditionOrigins.CommonActionsQueue;


        public CommonActionsQueue(IQueuesToolsLocator toolsLocator) : base(toolsLocator)
        {

        }
        protected override QueueResourceManagersCollection BuildResourceManagers(ActionSchedulerQueueConfig config)
        {
            // This is checked before either manager is built, because both derive their minimum
            // split from this value.
            if (config?.DetachMinUnitsAmount == null)
            {
                throw new ArgumentException("DetachMinUnitsAmount is not configured for " + QueueId);
            }

            CommonQueueResourceManager generalResourceManager = new CommonQueueResourceManager(QueueId, ToolsLocator.ResourceMonitor);
            // Each queued id holds one unit of the scheduler queue-length resource from enqueue
            // until dequeue.
            generalResourceManager.QueueingPricePerId = new ResourcesCollection(
                new ResourcesIdValuePair[] { new ResourcesIdValuePair(ResourceTypeIds.ActionSchedulerQueueLength, 1)});
            // The per-id requirement for general actions is empty, so their processing
            // requirement, minimum split and upper bound rest on the single base worker.
            generalResourceManager.ProcessingRequirementsPerId = new ResourcesCollection();
            generalResourceManager.ProcessingRequirementsBase = new ResourcesCollection(new ResourcesIdValuePair(ResourceTypeIds.GeneralWorkloadWorkers, 1));
            generalResourceManager.ProcessingPricePerId = new ResourcesCollection();

            generalResourceManager.WorkerPricePerId = new ResourcesCollection();
            generalResourceManager.WorkerPriceBase = new ResourcesCollection(new ResourcesIdValuePair(ResourceTypeIds.GeneralWorkloadWorkers, 1));

            generalResourceManager.MinSplitRequirements = new ResourcesCollection(
                config.DetachMinUnitsAmount.Value,
                generalResourceManager.ProcessingRequirementsPerId,
                generalResourceManager.ProcessingRequirementsBase);
            generalResourceManager.MaxPossibleRequirements = config.GetMaximalPossibleRequirement(
                ToolsLocator.ResourceMonitor,
                generalResourceManager.ProcessingRequirementsPerId,
                generalResourceManager.ProcessingRequirementsBase);


            // The general manager goes into the collection's constructor, and the
            // communication-service manager is added below by request type.
            QueueResourceManagersCollection resourceManagersCollection = new QueueResourceManagersCollection(generalResourceManager);

            CommonQueueResourceManager commSvcResourceManager = new CommonQueueResourceManager(QueueId, ToolsLocator.ResourceMonitor);
            commSvcResourceManager.QueueingPricePerId = new ResourcesCollection(
                new ResourcesIdValuePair[] { new ResourcesIdValuePair(ResourceTypeIds.ActionSchedulerQueueLength, 1) });
            // Communication-service requests also need one general-workload unit per id. The same
            // amount is their processing price, which is consumed on dequeue unless the request is
            // fire-and-forget.
            commSvcResourceManager.ProcessingRequirementsPerId = new ResourcesCollection(
                new ResourcesIdValuePair[] { new ResourcesIdValuePair(ResourceTypeIds.GeneralWorkload, 1) });
            commSvcResourceManager.ProcessingRequirementsBase = new ResourcesCollection(new ResourcesIdValuePair(ResourceTypeIds.GeneralWorkloadWorkers, 1));
            commSvcResourceManager.ProcessingPricePerId = new ResourcesCollection( new ResourcesIdValuePair[] { new ResourcesIdValuePair(ResourceTypeIds.GeneralWorkload, 1) });

            commSvcResourceManager.WorkerPricePerId = new ResourcesCollection();
            commSvcResourceManager.WorkerPriceBase = new ResourcesCollection(new ResourcesIdValuePair(ResourceTypeIds.GeneralWorkloadWorkers, 1));

            // Built the same way as the general manager's minimum split, but here it includes the
            // per-id general-workload requirement.
            commSvcResourceManager.MinSplitRequirements = new ResourcesCollection(
                                        config.DetachMinUnitsAmount.Value,
                                        commSvcResourceManager.ProcessingRequirementsPerId,
                                        commSvcResourceManager.ProcessingRequirementsBase);
            commSvcResourceManager.MaxPossibleRequirements = config.GetMaximalPossibleRequirement(
                ToolsLocator.ResourceMonitor,
                commSvcResourceManager.ProcessingRequirementsPerId,
                                        commSvcResourceManager.ProcessingRequirementsBase);

            // This manager is registered for CommunicationServiceAction requests only.
            resourceManagersCollection.AddRequestSpecificManager(RequestTypeIds.CommunicationServiceAction, commSvcResourceManager);
            return resourceManagersCollection;
        }
    }
}
