using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.Canvas
{
    /// <summary>
    /// Canvas graph widget template view
    /// </summary>
    public class CanvasGraphWidgetTemplateView : CanvasItemTemplateView
    {
        /// <inheritdoc />
        [JsonProperty("numberOfValues")]
        [JsonPropertyName("numberOfValues")]
        public int NumberOfValues { get; set; }

        /// <inheritdoc />
        [JsonProperty("valueSpacing")]
        [JsonPropertyName("valueSpacing")]
        public string? ValueSpacing { get; set; }

        /// <inheritdoc />
        [JsonProperty("chartType")]
        [JsonPropertyName("chartType")]
        public string? ChartType { get; set; }

        /// <inheritdoc />
        [JsonProperty("valueType")]
        [JsonPropertyName("valueType")]
        public string? ValueType { get; set; }

        /// <inheritdoc />
        [JsonProperty("numberOfSegments")]
        [JsonPropertyName("numberOfSegments")]
        public int? NumberOfSegments { get; set; }
    }
}
