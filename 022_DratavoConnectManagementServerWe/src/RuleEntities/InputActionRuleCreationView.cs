using Newtonsoft.Json;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace Dratavo.Connect.ManagementServer.WebEntities.RuleEntities;

/// <summary>
/// Represents a request to add or update a new action rule.
/// </summary>
public class InputActionRuleCreationView
{
    /// <summary>
    /// Wraps the rule with an activation flag that is kept outside the rule itself.
    /// </summary>
    [JsonProperty("ruleView")]
    [JsonPropertyName("ruleView")]
    public InputActionRuleView RuleView { get; set; } = default!;

    /// <summary>
    /// Nullable, so a request may leave the activation state unset.
    /// </summary>
    [JsonProperty("isActive")]
    [JsonPropertyName("isActive")]
    public bool? IsActive { get; set; }
}
