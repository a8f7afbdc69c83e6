/*
 * One resource's reading: its type id, amount consumed, and description.
 */
using Dratavo.Connect.Common.ResourceManagement;

namespace Dratavo.Connect.ManagementServer.Services.ResourceManagement;

public interface IResource
{
	ResourceTypeIds TypeId { get; }
	long Consumed { get; }
	IResourceDescription Description { get; }
}
