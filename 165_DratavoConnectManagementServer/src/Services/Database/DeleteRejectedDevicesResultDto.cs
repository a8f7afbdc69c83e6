/*
 * Result of deleting rejected devices: a success flag, the devices deleted and the ids not found,
 * with both collections starting empty rather than null.
 */
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Services.Database;

public class DeleteRejectedDevicesResultDto
{
    public bool Success { get; set; }

    public IReadOnlyCollection<IDevice> DeletedDevices { get; set; } = Array.Empty<IDevice>();

    public IReadOnlyCollection<int> NotFoundDeviceIds { get; set; } = Array.Empty<int>();
}
