using Newtonsoft.Json;
using System;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Common.Definitions.FileStoreModels
{
    /// <summary>
    /// Selects files whose removal date is to be changed, by tokens and purpose.
    /// </summary>
    public class FileListRemovalUpdateRequest
    {
        /// <summary>
        /// Optional array of file tokens. Used to differentiate multiple requests with the same RemovalDate or filePurpose.
        /// </summary>
        [JsonProperty("fileTokens")]
        [JsonPropertyName("fileTokens")]
        public string[]? FileTokens { get; set; }

        /// <summary>
        /// FileStoreFilePurpose enum. Used to differentiate multiple requests with the same fileTokens or  RemovalDate.
        /// </summary>
        [JsonProperty("filePurpose")]
        [JsonPropertyName("filePurpose")]
        public FileStoreFilePurpose FilePurpose { get; set; }

        /// <summary>
        /// Optional unix timestamp in milliseconds. When request contains RemovalDate = null, it means that the file will never be removed.
        /// </summary>
        [JsonProperty("removalDate")]
        [JsonPropertyName("removalDate")]
        public DateTimeOffset? RemovalDate { get; set; }
    }
}
