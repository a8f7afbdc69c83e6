/*
 * Join row between a security role and a device group; unlike the other join rows here it has no
 * Id and does not implement IDatabaseEntity.
 */
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.IoT.ManagementServer.DataStructures.Permissions
{
    public class SecurityRoleDeviceGroup
    {
        public virtual SecurityRole                     SecurityRole      { get; set; }
        public virtual DeviceGroup                      DeviceGroup       { get; set; }

        public int                                      SecurityRoleId    { get; set; }

        public int                                      DeviceGroupId     { get; set; }
    }
}
