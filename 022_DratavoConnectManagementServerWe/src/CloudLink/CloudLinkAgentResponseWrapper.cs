/*
 * Wraps any payload under a "Result" key whose runtime type decides its shape.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities.CloudLink;

using Newtonsoft.Json;
using System.Text.Json.Serialization;

public class CloudLinkAgentResponseWrapper
{
  [JsonProperty("Result")]
  [JsonPropertyName("Result")]
  public object Result { get; set; }
}
