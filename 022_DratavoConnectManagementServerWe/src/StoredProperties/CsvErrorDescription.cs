using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.StoredProperties
{
    /// <summary>
    /// CSV error description.
    /// </summary>
    public class CsvErrorDescription
    {
        /// <summary>
        /// CSV error code.
        /// </summary>
        [JsonPropertyName("csvErrorCode")]
        [JsonProperty("csvErrorCode")]
        public CsvErrorCode CsvErrorCode { get; set; }

        /// <summary>
        /// Maximum file size.
        /// </summary>
        [JsonPropertyName("maxFileSize")]
        [JsonProperty("maxFileSize")]
        public int MaxFileSize { get; set; }

        /// <summary>
        /// Maximum row count.
        /// </summary>
        [JsonPropertyName("maxRows")]
        [JsonProperty("maxRows")]
        public int MaxRows { get; set; }
    }
}
