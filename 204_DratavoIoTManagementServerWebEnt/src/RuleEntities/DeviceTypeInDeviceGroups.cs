/*
 * Picks one device type within a set of device groups. Both condition and action views use it for
 * targeting.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.WebEntities.RuleEntities
{
    public class DeviceTypeInDeviceGroups
    {
        [JsonProperty("deviceGroupIds")] // For Newtonsoft.Json
        [JsonPropertyName("deviceGroupIds")] // For System.Text.Json
        public List<int> DeviceGroupIds { get; set; }

        /// <summary>
        /// DeviceTypeId is a plain int, so if it is omitted it becomes 0.
        /// </summary>
        [JsonProperty("deviceTypeId")] // For Newtonsoft.Json
        [JsonPropertyName("deviceTypeId")] // For System.Text.Json
        public int DeviceTypeId { get; set; }
    }
}
