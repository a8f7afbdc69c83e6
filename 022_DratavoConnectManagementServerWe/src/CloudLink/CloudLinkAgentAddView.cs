/*
 * Carries the display name for a new agent as a single "name" JSON field.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities.CloudLink;

using Newtonsoft.Json;
using System.Text.Json.Serialization;

public class CloudLinkAgentAddView
{
  [JsonProperty("name")]
  [JsonPropertyName("name")]
  public string Name { get; set; }
}
