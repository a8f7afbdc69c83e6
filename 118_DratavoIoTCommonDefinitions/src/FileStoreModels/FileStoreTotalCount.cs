/*
 * Reports file counts per file purpose next to an overall total, with the same camelCase JSON
 * names under both serializers.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.IoT.Common.Definitions.FileStoreModels;

public class FileStoreTotalCount
{
    [JsonProperty("countByFilePurpose")]
    [JsonPropertyName("countByFilePurpose")]
    public Dictionary<FileStoreFilePurpose, int> CountByFilePurpose { get; set; }

    [JsonProperty("totalCount")]
    [JsonPropertyName("totalCount")]
    public int TotalCount { get; set; }
}
