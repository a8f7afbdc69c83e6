/*
 * Holds a note attached to a device: subject, description, icon, the editing user's ID and the
 * edit time. The Device and User objects are left out of JSON, so serialized notes carry only
 * DeviceId and UserId.
 */
using System;
using System.Text.Json.Serialization;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;

namespace Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities
{
    public class DeviceNote : IDatabaseEntity
    {
        public int Id { get; set; }

        public string? Description { get; set; }

        public int DeviceId { get; set; }

        public DateTimeOffset EditDate { get; set; }

        public string? Icon { get; set; }

        public string? Subject { get; set; }

        public int UserId { get; set; }

        [JsonIgnore]
        public virtual SystemComponentEntities.Device? Device { get; set; }

        [JsonIgnore]
        public virtual SecurityUser? User { get; set; }
    }
}
