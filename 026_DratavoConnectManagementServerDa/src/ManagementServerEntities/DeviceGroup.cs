/*
 * Describes a device group that can nest under another group through ParentId and can be owned by
 * a user. The JsonIgnore attributes keep the Parent and User objects out of JSON, so only their
 * IDs are written.
 */
using System;
using System.Text.Json.Serialization;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;

namespace Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities
{
    public class DeviceGroup : IDatabaseEntity, IDeviceGroup
    {
        public int Id { get; set; }

        public string GroupName { get; set; } = null!;

        public string? Description { get; set; }

        public int? ParentId { get; set; }

        public DateTimeOffset CreationDate { get; set; }

        public int? UserId { get; set; }

        public string? Tag { get; set; }
        
        [JsonIgnore]
        public virtual DeviceGroup? Parent { get; set; }

        [JsonIgnore]
        public virtual SecurityUser? User { get; set; }
    }
}
