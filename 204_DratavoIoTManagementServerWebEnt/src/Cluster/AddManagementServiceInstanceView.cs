/*
 * Request body describing one management service instance to add: component id, host, port and
 * version, with the same names under both JSON serializers.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.WebEntities.Cluster;

public class AddManagementServiceInstanceView
{
    [JsonProperty("componentId"), JsonPropertyName("componentId")]
    public string ComponentId { get; set; }

    [JsonProperty("host"), JsonPropertyName("host")]
    public string Host { get; set; }

    [JsonProperty("port"), JsonPropertyName("port")]
    public int Port { get; set; }

    [JsonProperty("version"), JsonPropertyName("version")]
    public string Version { get; set; }
}
