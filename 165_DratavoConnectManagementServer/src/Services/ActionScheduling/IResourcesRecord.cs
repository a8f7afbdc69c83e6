/*
 * Read-only amounts per resource type, read as long values by resource type id, with the ids in
 * use, coverage checks against a record or a resources state, and equality.
 */
using Dratavo.Connect.Common.ResourceManagement;
using Dratavo.Connect.ManagementServer.Services.ResourceManagement;
using System.Collections.Generic;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling
{
    public interface IResourcesRecord
    {
        long this[ResourceTypeIds index] { get; }
        IEnumerable<ResourceTypeIds> UsedResourceIds { get; }

        bool CanBeCoveredBy(IResourcesState resourcesToCheck);
        bool CanBeCoveredBy(IResourcesRecord resourcesToCheck);
        bool EqualTo(IResourcesRecord resourcesToCheck, IEnumerable<ResourceTypeIds> resourceTypeIdsToCheck = null);
        /// <summary>
        /// The explicit public modifier on an interface member is allowed and changes nothing.
        /// </summary>
        public void ForEachConsumedResource(System.Action<ResourceTypeIds, long> handler);
        string ToString();
    }
}
