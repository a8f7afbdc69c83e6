/*
 * Links a security role to a device type by ID, carrying the role object but not a device type
 * object.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.Permissions
{
    public class SecurityRoleDeviceType: IDatabaseEntity
    {
        public int Id { get; set; }
        public int SecurityRoleId { get; set; }
        public int DeviceTypeId { get; set; }

        public virtual SecurityRole SecurityRole { get; set; } = null!;
    }
}
