/*
 * Models a stored property's value for a device group. The details subclass adds where the value
 * comes from and, optionally, the id and name of the group it originates in.
 */
using Newtonsoft.Json;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace Dratavo.Connect.ManagementServer.WebEntities.StoredProperties;

public class StoredPropertyDeviceGroupValueDetailsView : StoredPropertyDeviceGroupValueView
{
    [JsonProperty("origin")]
    [JsonPropertyName("origin")]
    public StoredPropertyDeviceGroupValueOrigin Origin { get; set; }

    /// <summary>
    /// Nullable, so a missing or null originDeviceGroup leaves it null.
    /// </summary>
    [JsonProperty("originDeviceGroup")]
    [JsonPropertyName("originDeviceGroup")]
    public StoredPropertyDeviceGroupValueOriginGroupView? OriginDeviceGroup { get; set; }
}

public class StoredPropertyDeviceGroupValueOriginGroupView
{

    [JsonProperty("id")]
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonProperty("name")]
    [JsonPropertyName("name")]
    public string Name { get; set; }
}

public class StoredPropertyDeviceGroupValueView
{
    [JsonProperty("propertyId")]
    [JsonPropertyName("propertyId")]
    public string PropertyId { get; set; }

    [JsonProperty("deviceGroupId")]
    [JsonPropertyName("deviceGroupId")]
    public int DeviceGroupId { get; set; }

    /// <summary>
    /// Nullable, so a property-group pair can be sent without a value.
    /// </summary>
    [JsonProperty("value")]
    [JsonPropertyName("value")]
    public string? Value { get; set; }
}
