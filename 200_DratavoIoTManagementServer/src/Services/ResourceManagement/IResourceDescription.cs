/*
 * Describes a resource type by its threshold, soft maintenance penalty and condition border bits.
 */
using Dratavo.IoT.Common.ResourceManagement;

namespace Dratavo.IoT.ManagementServer.Services.ResourceManagement;

public interface IResourceDescription
{
    ResourceTypeIds TypeId { get; }

    int ConditionsBorderBits { get; }

    long Threshold { get; }

    long SoftMaintenancePenalty { get; }
}
