using System.Collections.Generic;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.IoT.ManagementServer.WebEntities.Canvas;

namespace Dratavo.IoT.ManagementServer.WebEntities
{
    /// <summary>
    /// View for Admin device canvas
    /// </summary>
    public class PreDefinedCanvasView
    {
        /// <summary>
        /// Parameterless constructor for deserialization; every property starts null or zero.
        /// </summary>
        public PreDefinedCanvasView() { }

        /// <summary>
        /// Name of the Canvas
        /// </summary>
        [JsonProperty("name")]
        [JsonPropertyName("name")]
        public string Name { get; set; }

        /// <summary>
        /// Description for the Canvas
        /// </summary>
        [JsonProperty("description")]
        [JsonPropertyName("description")]
        public string Description { get; set; }

        /// <summary>
        /// Unique Canvas id
        /// The identifier used to track the instance of a canvas
        /// </summary>
        [JsonProperty("uniqueId")]
        [JsonPropertyName("uniqueId")]
        public string UniqueId { get; set; }

        /// <summary>
        /// Device type internal id for enrolled or discovered devices
        /// </summary>
        [JsonProperty("deviceTypeInternalId")]
        [JsonPropertyName("deviceTypeInternalId")]
        public string DeviceTypeInternalId { get; set; }

        /// <summary>
        /// Device type Id for selecting a default canvas based on device type
        /// Universal canvas will have a SpecialIdentifier
        /// </summary>
        [JsonProperty("deviceTypeId")]
        [JsonPropertyName("deviceTypeId")]
        public int DeviceTypeId { get; set; }

        /// <summary>
        /// Associated device model names for this canvas
        /// </summary>
        [JsonProperty("modelNames")]
        [JsonPropertyName("modelNames")]
        public List<string> ModelNames { get; set; }

        /// <summary>
        /// JSON from the VueCan widget
        /// </summary>
        [JsonProperty("jsonBlob")]
        [JsonPropertyName("jsonBlob")]
        public CanvasJsonTemplateView JsonBlob { get; set; }
    }
}
