/*
 * Pairs a group id with a list of device ids, read from the JSON keys fromGroupId and deviceIds by
 * either Newtonsoft or System.Text.Json.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class DragDevicesFromGroupView
    {
        [JsonProperty("fromGroupId")]
        [JsonPropertyName("fromGroupId")]
        public int FromGroupId { get; set; }

        [JsonProperty("deviceIds")]
        [JsonPropertyName("deviceIds")]
        public List<int> DeviceIds { get; set; }
    }
}
