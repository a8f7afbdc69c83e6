using Newtonsoft.Json;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace Dratavo.Connect.ManagementServer.WebEntities.RuleEntities;

/// <summary>
/// Both lists are nullable; together they pick device types that are members of the listed groups.
/// </summary>
public class DeviceTypeInDeviceGroups
{
    [JsonProperty("deviceGroupIds")]
    [JsonPropertyName("deviceGroupIds")]
    public List<int>? DeviceGroupIds { get; set; }

    [JsonProperty("deviceTypeIds")]
    [JsonPropertyName("deviceTypeIds")]
    public List<int>? DeviceTypeIds { get; set; }
}
