/*
 * Exposes a tracked resource's type id, consumed amount and a description carrying its threshold.
 */
using Dratavo.IoT.Common.ResourceManagement;

namespace Dratavo.IoT.ManagementServer.Services.ResourceManagement;

public interface IResource
{
    ResourceTypeIds TypeId { get; }

    long Consumed { get; }

    IResourceDescription Description { get; }
}
