/*
 * Describes a configured agent: its numeric id, name and identifier, plus the broker and metadata
 * endpoint strings returned with it. Each property maps to a camelCase key under both serializers.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities.CloudLink;

using Newtonsoft.Json;
using System.Text.Json.Serialization;

public class CloudLinkAgentConfigureResponse
{
  [JsonProperty("id")]
  [JsonPropertyName("id")]
  public int Id { get; set; }

  [JsonProperty("name")]
  [JsonPropertyName("name")]
  public string Name { get; set; }

  [JsonProperty("claIdentifier")]
  [JsonPropertyName("claIdentifier")]
  public string ClaIdentifier { get; set; }

  [JsonProperty("brokerEndpoint")]
  [JsonPropertyName("brokerEndpoint")]
  public string BrokerEndpoint { get; set; }

  [JsonProperty("metadataEndpoint")]
  [JsonPropertyName("metadataEndpoint")]
  public string MetadataEndpoint { get; set; }
}
