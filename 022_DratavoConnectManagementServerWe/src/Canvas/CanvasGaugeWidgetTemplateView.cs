using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.Canvas
{
    /// <summary>
    /// Canvas gauge widget template view
    /// </summary>
    public class CanvasGaugeWidgetTemplateView : CanvasItemTemplateView
    {
        /// <inheritdoc />
        [JsonProperty("maxValue")]
        [JsonPropertyName("maxValue")]
        public float MaxValue { get; set; }

        /// <inheritdoc />
        [JsonProperty("minValue")]
        [JsonPropertyName("minValue")]
        public float MinValue { get; set; }

        /// <inheritdoc />
        [JsonProperty("gaugeType")]
        [JsonPropertyName("gaugeType")]
        public string? GaugeType { get; set; }

        /// <inheritdoc />
        [JsonProperty("skin")]
        [JsonPropertyName("skin")]
        public string? Skin { get; set; }
    }
}
