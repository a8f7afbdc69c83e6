/*
 * Represents a device group that can sit under another group through ParentId and may belong to a
 * user. Parent and User carry JsonIgnore, so System.Text.Json output of a group holds only the
 * ids.
 */
using System;
using System.Text.Json.Serialization;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;

namespace Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities
{
    public class DeviceGroup : IDatabaseEntity, IDeviceGroup
    {
        public int            Id                          { get; set; }

        public string         GroupName                   { get; set; }
        public string         Description                 { get; set; }
        /// <summary>
        /// Null marks a group with no parent.
        /// </summary>
        public int?           ParentId                    { get; set; }
        public DateTimeOffset CreationDate                { get; set; }
        public int?           UserId                      { get; set; }

        public string         Tag                         { get; set; }

        /// <summary>
        /// Excluding Parent also keeps serialization from walking up the parent chain.
        /// </summary>
        [JsonIgnore]
        public virtual DeviceGroup              Parent    { get; set; }
        [JsonIgnore]
        public virtual SecurityUser             User      { get; set; }        
    }
}
