/*
 * Read-only record of resource amounts indexed by resource type. It can check whether it is
 * covered by a resources state or by another record, and whether it equals another record.
 */
using System;
using System.Collections.Generic;
using Dratavo.IoT.Common.ResourceManagement;
using Dratavo.IoT.ManagementServer.Services.ResourceManagement;

namespace Dratavo.IoT.ManagementServer.Services.ActionScheduling
{
    public interface IResourcesRecord
    {
        long this[ResourceTypeIds index] { get; }
        IEnumerable<ResourceTypeIds> UsedResourceIds { get; }
        bool CanBeCoveredBy(IResourcesState resourcesToCheck);
        bool CanBeCoveredBy(IResourcesRecord resourcesToCheck);
        /// <summary>
        /// The list of types to compare is optional and defaults to null.
        /// </summary>
        bool EqualTo(IResourcesRecord resourcesToCheck, IEnumerable<ResourceTypeIds>? resourceTypeIdsToCheck = null);
        /// <summary>
        /// Visits each consumed resource as a pair of type and amount.
        /// </summary>
        void ForEachConsumedResource(Action<ResourceTypeIds, long> handler);
        string ToString();
    }
}
