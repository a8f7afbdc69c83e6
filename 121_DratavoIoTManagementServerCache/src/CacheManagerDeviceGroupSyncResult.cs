/*
 * Holds the device IDs and group IDs that a device-group sync changed.
 */
namespace Dratavo.IoT.ManagementServer.Cache
{
    public record struct CacheManagerDeviceGroupSyncResult(HashSet<int> DeviceModifieds, IList<int> GroupModifieds);
}
