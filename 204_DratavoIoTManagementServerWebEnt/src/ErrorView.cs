/*
 * Error payload pairing an ErrorCode with a single free-form string parameter, serialized under
 * the same names by both JSON libraries.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.IoT.ManagementServer.WebEntities;
public class ErrorView
{
    public ErrorView()
    {
    }

    [JsonProperty("errorCode")]
    [JsonPropertyName("errorCode")]
    public ErrorCode ErrorCode { get; set; }

    [JsonProperty("parameter")]
    [JsonPropertyName("parameter")]
    public string Parameter { get; set; }
}
