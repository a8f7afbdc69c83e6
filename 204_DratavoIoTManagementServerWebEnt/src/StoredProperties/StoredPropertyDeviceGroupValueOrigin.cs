/*
 * Where a device group's stored property value comes from: the group itself, a parent group, or
 * the default.
 */
namespace Dratavo.IoT.ManagementServer.WebEntities.StoredProperties
{
    public enum StoredPropertyDeviceGroupValueOrigin
    {
        ThisGroup,

        ParentGroup,

        Default,
    }
}
