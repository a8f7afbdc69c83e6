/*
 * Describes one action inside an action configuration: its id, the action id, named inputs and a
 * flow view.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities.Configurations;

using Dratavo.Connect.ManagementServer.WebEntities.RuleEntities;

using Newtonsoft.Json;
using System.Text.Json.Serialization;

public class ActionConfigurationActionView
{
  /// <summary>
  /// Nullable, so an action can be sent before it has a configuration id.
  /// </summary>
  [JsonProperty("actionConfigurationId")]
  [JsonPropertyName("actionConfigurationId")]
  public Guid? ActionConfigurationId { get; set; }

  [JsonProperty("actionId")]
  [JsonPropertyName("actionId")]
  public string ActionId { get; set; }

  /// <summary>
  /// Inputs are keyed by string, each holding an InputView.
  /// </summary>
  [JsonProperty("inputs")]
  [JsonPropertyName("inputs")]
  public IDictionary<string, InputView> Inputs { get; set; }

  [JsonProperty("flow")]
  [JsonPropertyName("flow")]
  public ActionFlowView Flow { get; set; }
}
