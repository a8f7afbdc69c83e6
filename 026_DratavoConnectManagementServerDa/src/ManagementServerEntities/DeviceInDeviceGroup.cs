/*
 * Links one device to one device group by their IDs. The Device and DeviceGroup objects are left
 * out of JSON, and Device may be null while DeviceGroup is declared non-null.
 */
using System.Text.Json.Serialization;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities
{
    public class DeviceInDeviceGroup : IDatabaseEntity
    {
        public int Id { get; set; }
        
        public int DeviceId { get; set; }

        public int DeviceGroupId { get; set; }

        [JsonIgnore]
        public virtual Device? Device { get; set; }

        [JsonIgnore]
        public virtual DeviceGroup DeviceGroup { get; set; } = null!;
    }
}
