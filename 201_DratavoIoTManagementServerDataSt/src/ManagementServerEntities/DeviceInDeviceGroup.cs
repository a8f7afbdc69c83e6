/*
 * Links one device to one device group by id, one row per pair; both navigations are skipped by
 * System.Text.Json, so a serialized row holds only its three ids.
 */
using System.Text.Json.Serialization;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities
{
    public class DeviceInDeviceGroup : IDatabaseEntity
    {
        public int                Id                 { get; set; }
        public int                DeviceId           { get; set; }
        public int                DeviceGroupId      { get; set; }

        [JsonIgnore]
        public virtual Device       Device             { get; set; }
        [JsonIgnore]
        public virtual DeviceGroup  DeviceGroup        { get; set; }
    }
}
