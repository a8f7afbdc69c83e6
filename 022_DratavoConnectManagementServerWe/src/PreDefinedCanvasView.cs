/*
 * Serializable description of a predefined canvas. It holds a name, a description, a unique id,
 * the device type it targets and the model names it applies to, along with the canvas template
 * itself.
 */
using Dratavo.Connect.ManagementServer.WebEntities.Canvas;
using Newtonsoft.Json;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class PreDefinedCanvasView
    {
        public PreDefinedCanvasView() { }

        [JsonProperty("name")]
        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        [JsonPropertyName("description")]
        public string Description { get; set; }

        [JsonProperty("uniqueId")]
        [JsonPropertyName("uniqueId")]
        public string UniqueId { get; set; }

        /// <summary>
        /// DeviceTypeInternalId is a string that is kept alongside the integer DeviceTypeId below;
        /// both are serialized independently.
        /// </summary>
        [JsonProperty("deviceTypeInternalId")]
        [JsonPropertyName("deviceTypeInternalId")]
        public string DeviceTypeInternalId { get; set; }

        [JsonProperty("deviceTypeId")]
        [JsonPropertyName("deviceTypeId")]
        public int DeviceTypeId { get; set; }

        [JsonProperty("modelNames")]
        [JsonPropertyName("modelNames")]
        public List<string> ModelNames { get; set; }

        /// <summary>
        /// Despite the "jsonBlob" name, this maps to a structured CanvasJsonTemplateView object, so
        /// the JSON value must be an object and not a string.
        /// </summary>
        [JsonProperty("jsonBlob")]
        [JsonPropertyName("jsonBlob")]
        public CanvasJsonTemplateView JsonBlob { get; set; }
    }
}
