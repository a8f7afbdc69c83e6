/*
 * Describes a management service instance to add to the cluster: its component id, host, port and
 * version string.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities.Cluster;

using Newtonsoft.Json;
using System.Text.Json.Serialization;

public class AddManagementServiceInstanceView
{
  [JsonProperty("componentId")]
  [JsonPropertyName("componentId")]
  public string ComponentId { get; set; }

  [JsonProperty("host")]
  [JsonPropertyName("host")]
  public string Host { get; set; }

  /// <summary>
  /// Port is a plain int with no range check here, and it is 0 when omitted.
  /// </summary>
  [JsonProperty("port")]
  [JsonPropertyName("port")]
  public int Port { get; set; }

  [JsonProperty("version")]
  [JsonPropertyName("version")]
  public string Version { get; set; }
}
