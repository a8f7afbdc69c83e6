/*
 * Wraps a connect instance id for JSON. The primary constructor sets it, and it stays settable
 * afterward.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.WebEntities;

public class TenantView(string connectInstanceId)
{
    [JsonProperty("connectInstanceId")]
    [JsonPropertyName("connectInstanceId")]
    public string ConnectInstanceId { get; set; } = connectInstanceId;
}
