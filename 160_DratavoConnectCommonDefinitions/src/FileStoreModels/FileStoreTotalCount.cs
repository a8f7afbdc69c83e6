/*
 * Serializable counts keyed by FileStoreFilePurpose, next to an overall total, under the same
 * camelCase names for both Newtonsoft.Json and System.Text.Json. Nothing here ties the total to
 * the sum of the per-purpose counts.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Common.Definitions.FileStoreModels
{
    public class FileStoreTotalCount
    {
        [JsonProperty("countByFilePurpose")]
        [JsonPropertyName("countByFilePurpose")]
        public Dictionary<FileStoreFilePurpose, int> CountByFilePurpose { get; set; } = null!;

        [JsonProperty("totalCount")]
        [JsonPropertyName("totalCount")]
        public int TotalCount { get; set; }
    }
}
