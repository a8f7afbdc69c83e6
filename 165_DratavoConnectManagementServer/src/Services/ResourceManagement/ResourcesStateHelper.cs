/*
 * Computes a resource's headroom as threshold minus consumed. With a threshold of 180 and 200
 * consumed it returns -20, so results can be negative.
 */
using Dratavo.Connect.Common.ResourceManagement;

namespace Dratavo.Connect.ManagementServer.Services.ResourceManagement
{
    public static class ResourcesStateHelper
    {
        public static long CalculateAvailableResource(this IResourcesState resourcesToCheck, ResourceTypeIds resourceTypeId)
        {
            var iResource = resourcesToCheck[resourceTypeId];
            return iResource.Description.Threshold - iResource.Consumed;
        }
    }
}
