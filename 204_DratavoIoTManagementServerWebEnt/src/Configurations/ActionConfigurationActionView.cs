/*
 * One action entry of an action configuration: which action, its named inputs and its flow, all
 * optional. ActionConfigurationView fills lists of these by deserializing stored JSON, so the
 * camelCase names here must match that stored text.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

using Dratavo.IoT.ManagementServer.WebEntities.RuleEntities;

namespace Dratavo.IoT.ManagementServer.WebEntities.Configurations;

public class ActionConfigurationActionView
{
    [JsonProperty("actionConfigurationId"), JsonPropertyName("actionConfigurationId")]
    public Guid? ActionConfigurationId { get; set; }

    [JsonProperty("actionId"), JsonPropertyName("actionId")]
    public string? ActionId { get; set; }

    [JsonProperty("inputs"), JsonPropertyName("inputs")]
    public IDictionary<string, InputView>? Inputs { get; set; }

    [JsonProperty("flow"), JsonPropertyName("flow")]
    public ActionFlowView? Flow { get; set; }
}
