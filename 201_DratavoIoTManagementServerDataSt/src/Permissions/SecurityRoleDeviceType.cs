namespace Dratavo.IoT.ManagementServer.DataStructures.Permissions
{
    /// <summary>
    /// Links a role to a device type id; only the role navigation exists here.
    /// </summary>
    public class SecurityRoleDeviceType : IDatabaseEntity
    {
        public int          Id                  { get; set; }  // Role Device Type database Id

        public int          SecurityRoleId      { get; set; }

        public int          DeviceTypeId        { get; set; }

        /// <summary>
        /// Navigation property to associated security role
        /// </summary>
        public virtual SecurityRole  SecurityRole    { get; set; }
    }
}
