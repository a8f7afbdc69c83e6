using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.WebEntities.StoredProperties
{
    /// <summary>
    /// Represents the model of a device group to store the property id in relationship with device group details.
    /// </summary>
    public class StoredPropertyDeviceGroupView
    {
        /// <summary>
        /// The id of the stored property.
        /// </summary>
        [JsonProperty("propertyId")]
        [System.Text.Json.Serialization.JsonPropertyName("propertyId")]
        public string PropertyId { get; set; }

        /// <summary>
        /// The id of the device group to which id property is associated.
        /// </summary>
        [JsonProperty("deviceGroupId")]
        [System.Text.Json.Serialization.JsonPropertyName("deviceGroupId")]
        public int DeviceGroupId { get; set; }
    }
}
