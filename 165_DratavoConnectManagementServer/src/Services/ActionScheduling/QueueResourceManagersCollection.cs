/*
 * Maps request types to the resource managers that price and schedule their containers, falling
 * back to one required default manager for any container whose request type has no specific entry.
 */
using System;
using System.Collections.Generic;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling
{
    public class QueueResourceManagersCollection
    {
        private IQueueResourceManager defaultResourceManager;
        private Dictionary<RequestTypeIds, IQueueResourceManager> requestSpecificManagers = new Dictionary<RequestTypeIds, IQueueResourceManager>();

        public QueueResourceManagersCollection(IQueueResourceManager defaultResourceManager)
        {
            // A default manager is mandatory, because GetFor returns it whenever no specific match
            // exists.
            if (defaultResourceManager == null)
            {
                throw new Exception("QueueResourceManager is not specified (it is null)");
            }

            this.defaultResourceManager = defaultResourceManager;
        }

        public void AddRequestSpecificManager(RequestTypeIds requestTypeId, IQueueResourceManager resourceManager)
        {
            if (resourceManager == null)
            {
                throw new Exception($"QueueResourceManager is not specified (it is null) for {requestTypeId}");
            }

            // Adding the same request type again replaces the earlier manager.
            this.requestSpecificManagers[requestTypeId] = resourceManager;
        }

        public void Validate()
        {
            this.defaultResourceManager.Validate();

            foreach (var specificManager in this.requestSpecificManagers.Values)
            {
                specificManager.Validate();
            }
        }

        public IQueueResourceManager GetFor(ActionQueueContainer container)
        {
            // A null container, a null request or a null request type all lead to the default
            // manager.
            RequestTypeIds? requestTypeId = container?.ActionRequest?.RequestTypeId;

            if (requestTypeId != null && requestSpecificManagers.TryGetValue((RequestTypeIds)requestTypeId, out var specificManager))
            {
                return specificManager;
            }

            return this.defaultResourceManager;
        }

        /// <summary>
        /// Released resources go only to the default manager, whichever manager handled the
        /// container.
        /// </summary>
        public void ManageResourcesOnProcessingDone(IResourcesRecord resourcesToRelease)
        {
            this.defaultResourceManager.ManageResourcesOnProcessingDone(resourcesToRelease);
        }
    }
}
