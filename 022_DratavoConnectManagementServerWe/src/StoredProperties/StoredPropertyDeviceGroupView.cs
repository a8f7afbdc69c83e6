/*
 * Links a stored property, given by string id, to a device group, given by integer id, without any
 * value.
 */
using Newtonsoft.Json;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace Dratavo.Connect.ManagementServer.WebEntities.StoredProperties;

public class StoredPropertyDeviceGroupView
{
    [JsonProperty("propertyId")]
    [JsonPropertyName("propertyId")]
    public string PropertyId { get; set; }

    [JsonProperty("deviceGroupId")]
    [JsonPropertyName("deviceGroupId")]
    public int DeviceGroupId { get; set; }
}
