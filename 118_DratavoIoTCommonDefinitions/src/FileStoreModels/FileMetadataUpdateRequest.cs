/*
 * Carries a metadata update for a single file identified by its token, with an optional removal
 * date and a description, using the same camelCase JSON names under both serializers.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.IoT.Common.Definitions.FileStoreModels;

public class FileMetadataUpdateRequest
{
    [JsonProperty("token")]
    [JsonPropertyName("token")]
    public string Token { get; set; }

    [JsonProperty("removalDate")]
    [JsonPropertyName("removalDate")]
    public DateTimeOffset? RemovalDate { get; set; }

    [JsonProperty("description")]
    [JsonPropertyName("description")]
    public string Description { get; set; }
}
