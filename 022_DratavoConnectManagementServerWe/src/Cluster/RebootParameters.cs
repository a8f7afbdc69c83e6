/*
 * Holds reboot options under PascalCase keys. DelaySec is nullable, so an omitted delay stays
 * distinct from zero.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities.Cluster
{
  using System.Text.Json.Serialization;

  using Newtonsoft.Json;

  public class RebootParameters
  {
    [JsonProperty("DelaySec")]
    [JsonPropertyName("DelaySec")]
    public int? DelaySec { get; set; }

    [JsonProperty("LogoffUsers")]
    [JsonPropertyName("LogoffUsers")]
    public bool LogoffUsers { get; set; }
  }
}
