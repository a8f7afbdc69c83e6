using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.Canvas
{
    /// <summary>
    /// Canvas item template view
    /// </summary>
    public class CanvasItemTemplateView
    {
        /// <summary>
        /// Canvas item id
        /// </summary>
        [JsonProperty("id")]
        [JsonPropertyName("id")]
        public string? Id { get; set; }

        /// <summary>
        /// Canvas item coordinate on Y-Axis
        /// </summary>
        [JsonProperty("top")]
        [JsonPropertyName("top")]
        public int? Top { get; set; }

        /// <summary>
        /// Canvas item coordinate on X-Axis
        /// </summary>
        [JsonProperty("left")]
        [JsonPropertyName("left")]
        public int? Left { get; set; }

        /// <summary>
        /// Canvas item is transparent
        /// </summary>
        [JsonProperty("transparent")]
        [JsonPropertyName("transparent")]
        public bool? Transparent { get; set; }

        /// <summary>
        /// Canvas item width
        /// </summary>
        [JsonProperty("width")]
        [JsonPropertyName("width")]
        public int? Width { get; set; }

        /// <summary>
        /// Canvas item height
        /// </summary>
        [JsonProperty("height")]
        [JsonPropertyName("height")]
        public int? Height { get; set; }

        /// <summary>
        /// Canvas item text color
        /// </summary>
        [JsonProperty("textColor")]
        [JsonPropertyName("textColor")]
        public string? TextColor { get; set; }
    }
}
