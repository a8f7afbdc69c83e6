using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.WebEntities.StoredProperties
{
    /// <summary>
    /// Represents a value of a stored property as value of a device group.
    /// </summary>
    public class StoredPropertyDeviceGroupValueView
    {
        /// <summary>
        /// The id of the stored property.
        /// </summary>
        [JsonProperty("propertyId")]
        [System.Text.Json.Serialization.JsonPropertyName("propertyId")]
        public string PropertyId { get; set; }

        /// <summary>
        /// The identifier of the device group having the stored property with value assigned.
        /// </summary>
        [JsonProperty("deviceGroupId")]
        [System.Text.Json.Serialization.JsonPropertyName("deviceGroupId")]
        public int DeviceGroupId { get; set; }

        /// <summary>
        /// The value of the stored property.
        /// </summary>
        [JsonProperty("value")]
        [System.Text.Json.Serialization.JsonPropertyName("value")]
        public string Value { get; set; }
    }
}
