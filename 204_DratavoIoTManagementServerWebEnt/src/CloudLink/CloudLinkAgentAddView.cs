/*
 * Holds only the name of a cloud link agent being added.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.WebEntities.CloudLink;

public class CloudLinkAgentAddView
{
    [JsonProperty("name")] [JsonPropertyName("name")]
    public string? Name { get; set; }
}
