/*
 * Limits for one resource type: threshold, soft maintenance penalty and condition border bits.
 */
using Dratavo.Connect.Common.ResourceManagement;

namespace Dratavo.Connect.ManagementServer.Services.ResourceManagement;

public interface IResourceDescription
{
	ResourceTypeIds TypeId { get; }
	int ConditionsBorderBits { get; }

	long Threshold { get; }
	long SoftMaintenancePenalty { get; }
}
