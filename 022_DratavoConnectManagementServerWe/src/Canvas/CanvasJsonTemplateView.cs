using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.Canvas
{
    /// <summary>
    /// Canvas json template view
    /// </summary>
    public class CanvasJsonTemplateView
    {
        /// <summary>
        /// Canvas image display data
        /// </summary>
        [JsonProperty("imageDisplayData")]
        [JsonPropertyName("imageDisplayData")]
        public CanvasItemListView<CanvasImageWidgetTemplateView>? ImageDisplayData { get; set; }

        /// <summary>
        /// Canvas properties data
        /// </summary>
        [JsonProperty("propertiesDisplayData")]
        [JsonPropertyName("propertiesDisplayData")]
        public CanvasItemListView<CanvasItemTemplateView>? PropertiesDisplayData { get; set; }

        /// <summary>
        /// Canvas actions data
        /// </summary>
        [JsonProperty("actionsDisplayData")]
        [JsonPropertyName("actionsDisplayData")]
        public CanvasItemListView<CanvasItemTemplateView>? ActionsDisplayData { get; set; }

        /// <summary>
        /// Canvas alert data
        /// </summary>
        [JsonProperty("alertDisplayData")]
        [JsonPropertyName("alertDisplayData")]
        public CanvasItemListView<CanvasAlertWidgetTemplateView>? AlertDisplayData { get; set; }

        /// <summary>
        /// Canvas historical values data
        /// </summary>
        [JsonProperty("historicalValuesDisplayData")]
        [JsonPropertyName("historicalValuesDisplayData")]
        public CanvasItemListView<CanvasGraphWidgetTemplateView>? HistoricalValuesDisplayData { get; set; }

        /// <summary>
        /// Canvas gauge values data
        /// </summary>
        [JsonProperty("gaugesDisplayData")]
        [JsonPropertyName("gaugesDisplayData")]
        public CanvasItemListView<CanvasGaugeWidgetTemplateView>? GaugeValuesDisplayData { get; set; }
    }
}
