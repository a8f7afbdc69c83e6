/*
 * Point-in-time copy of a ResourcesSet behind the same state interface, so readers see values that
 * no longer change.
 */
using System.Linq;
using Dratavo.Connect.Common.ResourceManagement;

namespace Dratavo.Connect.ManagementServer.Services.ResourceManagement
{
    public class ResourcesSnapshot : IResourcesState
    {
        private Resource[] resources = new Resource[ResourcesSet.ResourcesCount];

        public ResourcesSnapshot(ResourcesSet resourcesSet)
        {
            foreach (var resource in resourcesSet.Resources)
            {
                // Each copy is placed by its TypeId, not by its position in the source array.
                resources[(int)resource.TypeId] = new Resource(resource);
            }
        }

        public IResource this[ResourceTypeIds index] => resources[(int)index];

        public override string ToString()
        {
            return string.Join(";", resources.Select(x => x.Consumed));
        }
    }
}
