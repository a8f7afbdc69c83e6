using Newtonsoft.Json;
using System;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Common.Definitions.FileStoreModels
{
    /// <summary>
    /// Updates removal date and description of the file with the given token.
    /// </summary>
    public class FileMetadataUpdateRequest
    {
        [JsonProperty("token")]
        [JsonPropertyName("token")]
        public string Token { get; set; }

        /// <summary>
        /// Optional unix timestamp in milliseconds. When request contains RemovalDate = null, it means that the file will never be removed.
        /// </summary>
        [JsonProperty("removalDate")]
        [JsonPropertyName("removalDate")]
        public DateTimeOffset? RemovalDate { get; set; }

        [JsonProperty("description")]
        [JsonPropertyName("description")]
        public string Description { get; set; } = null!;
    }
}
