/*
 * Snapshot shape returned by IResourceMonitor.GetSnapshot, indexing each resource by its type id.
 */
using Dratavo.IoT.Common.ResourceManagement;

namespace Dratavo.IoT.ManagementServer.Services.ResourceManagement;

public interface IResourcesState 
{
    IResource this[ResourceTypeIds index] { get; }

    new string ToString();
}
