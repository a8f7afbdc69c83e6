using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.Canvas.ExportImport
{
    /// <summary>
    /// Canvas package metadata
    /// </summary>
    public class CanvasPackageMetadata
    {
        /// <summary>
        /// Canvas Id
        /// </summary>
        [JsonPropertyName("canvasId")]
        [JsonProperty("canvasId")]
        public int CanvasId { get; set; }

        /// <summary>
        /// Canvas version
        /// </summary>
        [JsonPropertyName("version")]
        [JsonProperty("version")]
        public string? Version { get; set; }

        /// <summary>
        /// Canvas content items
        /// </summary>
        [JsonPropertyName("contentItems")]
        [JsonProperty("contentItems")]
        public List<CanvasPackageContentItem>? ContentItems { get; set; }
    }
}
