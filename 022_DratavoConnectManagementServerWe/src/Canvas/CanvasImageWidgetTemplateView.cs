using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.Canvas
{
    /// <summary>
    /// Canvas image widget template view
    /// </summary>
    public class CanvasImageWidgetTemplateView : CanvasItemTemplateView
    {
        /// <summary>
        /// Canvas slides
        /// </summary>
        [JsonProperty("slides")]
        [JsonPropertyName("slides")]
        public List<string>? Slides { get; set; }
    }
}
