using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.Canvas.ExportImport
{
    /// <summary>
    /// Canvas package content item
    /// </summary>
    public class CanvasPackageContentItem
    {
        /// <summary>
        /// Content Id
        /// </summary>
        [JsonProperty("contentId")]
        [JsonPropertyName("contentId")]
        public string? ContentId { get; set; }

        /// <summary>
        /// Content name
        /// </summary>
        [JsonProperty("name")]
        [JsonPropertyName("name")]
        public string? Name { get; set; }

        /// <summary>
        /// Content type e.g "StringMessage"
        /// </summary>
        [JsonProperty("contentType")]
        [JsonPropertyName("contentType")]
        public string? ContentType { get; set; }

        /// <summary>
        /// Supported device type
        /// </summary>
        [JsonProperty("deviceTypeId")]
        [JsonPropertyName("deviceTypeId")]
        public int? DeviceTypeId { get; set; }
    }
}
