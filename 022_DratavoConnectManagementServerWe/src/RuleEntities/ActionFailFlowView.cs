/*
 * Describes how to react when a rule action fails: a required reaction plus optional retry
 * settings and a target index. Each nullable field stays null when its key is missing from the
 * JSON.
 */
using Newtonsoft.Json;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace Dratavo.Connect.ManagementServer.WebEntities.RuleEntities;

public class ActionFailFlowView
{
    [JsonProperty("reaction")]
    [JsonPropertyName("reaction")]
    public ActionFailReaction Reaction { get; set; }

    [JsonProperty("retryFailReaction")]
    [JsonPropertyName("retryFailReaction")]
    public ActionRetryFailReaction? RetryFailReaction { get; set; }

    [JsonProperty("retryAttemptLimit")]
    [JsonPropertyName("retryAttemptLimit")]
    public int? RetryAttemptLimit { get; set; }

    [JsonProperty("goToIndex")]
    [JsonPropertyName("goToIndex")]
    public int? GoToIndex { get; set; }
}
