using Newtonsoft.Json;
using Dratavo.Connect.Common;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.Canvas.ExportImport
{
    /// <summary>
    /// Canvas package
    /// </summary>
    public class CanvasPackageDto
    {
        /// <summary>
        /// Canvas JSON definition
        /// </summary>
        [JsonProperty("CanvasJson")]
        [JsonPropertyName("CanvasJson")]
        public string? CanvasJson { get; set; }

        /// <summary>
        /// Canvas package metadata
        /// </summary>
        [JsonProperty("PackageMetadata")]
        [JsonPropertyName("PackageMetadata")]
        public CanvasPackageMetadata? PackageMetadata { get; set; }

        /// <summary>
        /// Canvas images
        /// </summary>
        [JsonProperty("Images")]
        [JsonPropertyName("Images")]
        public IStreamedFilesContainer<string>? Images { get; set; }
    }
}
