/*
 * Request body naming a source group id and the ids of the devices to take out of it, under the
 * same JSON names for both serializers.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.WebEntities;

public class DragDevicesFromGroupView
{
    [JsonProperty("fromGroupId")]
    [JsonPropertyName("fromGroupId")]
    public int FromGroupId { get; set; }

    [JsonProperty("deviceIds")]
    [JsonPropertyName("deviceIds")]
    public List<int> DeviceIds { get; set; }
}
