/*
 * Carries a batch removal update: several file tokens, one shared file purpose and an optional
 * removal date, each serialized under identical camelCase names by both Newtonsoft.Json and
 * System.Text.Json.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.IoT.Common.Definitions.FileStoreModels;

public class FileListRemovalUpdateRequest
{
    [JsonProperty("fileTokens")]
    [JsonPropertyName("fileTokens")]
    public string[] FileTokens { get; set; }

    [JsonProperty("filePurpose")]
    [JsonPropertyName("filePurpose")]
    public FileStoreFilePurpose FilePurpose { get; set; }

    [JsonProperty("removalDate")]
    [JsonPropertyName("removalDate")]
    public DateTimeOffset? RemovalDate { get; set; }
}
