/*
 * Holds a single optional broker address string for JSON exchange.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.WebEntities.CloudLink;

public class CloudLinkBrokerView
{
    [JsonProperty("address")]
    [JsonPropertyName("address")]
    public string? Address { get; set; }
}
