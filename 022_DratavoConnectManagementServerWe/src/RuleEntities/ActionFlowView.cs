/*
 * Wraps an action's optional failure handling. OnFail stays null when the JSON has no onFail key.
 */
using Newtonsoft.Json;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace Dratavo.Connect.ManagementServer.WebEntities.RuleEntities;

public class ActionFlowView
{
    [JsonProperty("onFail")]
    [JsonPropertyName("onFail")]
    public ActionFailFlowView? OnFail { get; set; }
}
