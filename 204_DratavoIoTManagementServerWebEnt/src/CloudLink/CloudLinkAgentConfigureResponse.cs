/*
 * Carries a configured cloud link agent's id, name and identifier, with its broker and metadata
 * endpoints as plain strings.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.WebEntities.CloudLink;

public class CloudLinkAgentConfigureResponse
{
    /// <summary>
    /// Id is a non-nullable int, so it deserializes to 0 when the key is missing.
    /// </summary>
    [JsonProperty("id")] [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonProperty("name")] [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonProperty("claIdentifier")]
    [JsonPropertyName("claIdentifier")]
    public string? ClaIdentifier { get; set; }

    [JsonProperty("brokerEndpoint")]
    [JsonPropertyName("brokerEndpoint")]
    public string? BrokerEndpoint { get; set; }

    [JsonProperty("metadataEndpoint")]
    [JsonPropertyName("metadataEndpoint")]
    public string? MetadataEndpoint { get; set; }
}
