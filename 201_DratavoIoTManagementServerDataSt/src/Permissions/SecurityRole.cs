/*
 * Describes a security role and the device types and device groups it is linked to through join
 * rows.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.DataStructures.Permissions
{
    public class SecurityRole : IDatabaseEntity
    {
        public int                                Id                  { get; set; } //The Id in Role table
        public string                             Name                { get; set; }
        public string                             ExternalId          { get; set; }
        public DateTimeOffset                     Created             { get; set; }
        public DateTimeOffset                     LastModified        { get; set; }
        public bool                               FixedPermissions    { get; set; }

        /// <summary>
        /// Both collections start as empty lists, so items can be added to a new role without a
        /// null check; JsonIgnore keeps them out of System.Text.Json output.
        /// </summary>
        [JsonIgnore]
        public virtual ICollection<SecurityRoleDeviceType> DeviceTypes
        {
            get;
            set;
        } = new List<SecurityRoleDeviceType>();

        [JsonIgnore]
        public virtual ICollection<SecurityRoleDeviceGroup> DeviceGroups
        {
            get;
            set;
        } = new List<SecurityRoleDeviceGroup>();
    }
}
