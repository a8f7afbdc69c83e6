using Newtonsoft.Json;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace Dratavo.Connect.ManagementServer.WebEntities.RuleEntities;

/// <summary>
/// One device type, limited to the listed groups when the nullable group list is given.
/// </summary>
public class DeviceTypeInDeviceGroups
{
    [JsonProperty("deviceGroupIds")]
    [JsonPropertyName("deviceGroupIds")]
    public List<int>? DeviceGroupIds { get; set; }

    [JsonProperty("deviceTypeId")]
    [JsonPropertyName("deviceTypeId")]
    public int DeviceTypeId { get; set; }
}
