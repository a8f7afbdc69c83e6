/*
 * Defines a security role and the device types and device groups it is linked to;
 * SecurityRoleDeviceGroup is the link row for groups.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.DataStructures.Permissions
{
    public class SecurityRole : IDatabaseEntity
    {
        public int Id { get; set; }
        public string Name { get; set; } = null!;
        public string ExternalId { get; set; } = null!;
        public DateTimeOffset Created { get; set; }
        public DateTimeOffset LastModified { get; set; }
        public bool FixedPermissions { get; set; }

        /// <summary>
        /// Both link collections start as empty lists and are left out of JSON.
        /// </summary>
        [JsonIgnore] 
        public virtual ICollection<SecurityRoleDeviceType> DeviceTypes { get; set; } = new List<SecurityRoleDeviceType>();
        [JsonIgnore]
        public virtual ICollection<SecurityRoleDeviceGroup>? DeviceGroups { get; set; } = new List<SecurityRoleDeviceGroup>();
    }

    /// <summary>
    /// Has no Id of its own and does not implement IDatabaseEntity, unlike SecurityRoleDeviceType;
    /// it pairs a role and a group only by their IDs.
    /// </summary>
    public class SecurityRoleDeviceGroup
    {
        public int SecurityRoleId { get; set; }
        public int DeviceGroupId { get; set; }

        public virtual SecurityRole SecurityRole { get; set; } = null!;
        public virtual ManagementServerEntities.DeviceGroup DeviceGroup { get; set; } = null!;
    }
}
