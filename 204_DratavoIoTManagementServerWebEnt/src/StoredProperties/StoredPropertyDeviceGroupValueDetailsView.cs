using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.WebEntities.StoredProperties
{
    /// <summary>
    /// Represents value and details about a stored property and a device group.
    /// </summary>
    public class StoredPropertyDeviceGroupValueDetailsView : StoredPropertyDeviceGroupValueView
    {
        /// <summary>
        /// Tells the caller where the value came from, extending the base value view.
        /// </summary>
        [JsonProperty("origin")]
        [System.Text.Json.Serialization.JsonPropertyName("origin")]
        public StoredPropertyDeviceGroupValueOrigin Origin { get; set; }

        /// <summary>
        /// Carries both the Newtonsoft and System.Text.Json names, so this property is written as
        /// "originDeviceGroup".
        /// </summary>
        [JsonProperty("originDeviceGroup")]
        [JsonPropertyName("originDeviceGroup")]
        public StoredPropertyDeviceGroupValueOriginGroupView OriginDeviceGroup { get; set; }
    }
}
