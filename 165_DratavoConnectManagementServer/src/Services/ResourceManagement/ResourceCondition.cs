/*
 * Holds one condition: the origin that owns it, the resource types whose changes should trigger a
 * re-check, a predicate over a resources state, and the callback to run once the predicate holds.
 */
using System;
using System.Collections.Generic;
using Dratavo.Connect.Common.ResourceManagement;

namespace Dratavo.Connect.ManagementServer.Services.ResourceManagement
{
    public class ResourceCondition : IResourceCondition
    {
        public ResourceConditionOrigins Origin { get; private set; }

        public IEnumerable<ResourceTypeIds> RelatedResources { get; private set; }

        public Func<IResourcesState, bool> CheckConditionHandler { get; private set; }

        public Action Callback { get; private set; }

        public ResourceCondition(
            ResourceConditionOrigins origin,
            Action callback,
            Func<IResourcesState, bool> checkConditionHandler,
            IEnumerable<ResourceTypeIds> relatedResources
        )
        {
            Origin = origin;
            // A null list is accepted here; ResourceConditionsSet.SetCondition rejects it when the
            // condition is registered.
            RelatedResources = relatedResources;
            CheckConditionHandler = checkConditionHandler;
            Callback = callback;
        }
    }
}
