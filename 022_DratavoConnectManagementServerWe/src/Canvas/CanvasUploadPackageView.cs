using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.Canvas
{
    /// <summary>
    /// Canvas upload package parameters
    /// </summary>
    public class CanvasUploadPackageView
    {
        /// <summary>
        /// Canvas Name
        /// </summary>
        [JsonProperty("Name")]
        [JsonPropertyName("Name")]
        public string? Name { get; set; }

        /// <summary>
        /// Canvas Device Type Id
        /// </summary>
        [JsonProperty("DeviceTypeId")]
        [JsonPropertyName("DeviceTypeId")]
        public int DeviceTypeId { get; set; }

        /// <summary>
        /// Canvas package
        /// </summary>
        [JsonProperty("File")]
        [JsonPropertyName("File")]
        public IFormFile? File { get; set; }
    }
}
