using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.Canvas
{
    /// <summary>
    /// Canvas alert widget template view
    /// </summary>
    public class CanvasAlertWidgetTemplateView : CanvasItemTemplateView
    {
        /// <inheritdoc />
        [JsonProperty("imageRef")]
        [JsonPropertyName("imageRef")]
        public string? ImageRef { get; set; }
    }
}
