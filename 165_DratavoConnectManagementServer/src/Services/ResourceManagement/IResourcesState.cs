/*
 * Read-only view of resources, indexed by resource type id.
 */
using Dratavo.Connect.Common.ResourceManagement;

namespace Dratavo.Connect.ManagementServer.Services.ResourceManagement;

public interface IResourcesState
{
	IResource this[ResourceTypeIds index] { get; }
	string ToString();
}
