/*
 * Operations on a device's group membership: add, remove, or remove from all groups.
 */
namespace Dratavo.IoT.ManagementServer.Cache
{
    internal enum DeviceInGroupOperationType
    {
        AddToGroup,
        RemoveFromGroup,
        RemoveFromEveryGroup
    }
}
