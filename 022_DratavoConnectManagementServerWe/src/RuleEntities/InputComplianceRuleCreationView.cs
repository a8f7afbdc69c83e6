using Newtonsoft.Json;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace Dratavo.Connect.ManagementServer.WebEntities.RuleEntities;

/// <summary>
/// Represents a request to add or update a new compliance rule.
/// </summary>
public class InputComplianceRuleCreationView
{
    /// <summary>
    /// Wraps the compliance rule with an activation flag kept outside the rule.
    /// </summary>
    [JsonProperty("ruleView")]
    [JsonPropertyName("ruleView")]
    public InputComplianceRuleView RuleView { get; set; } = default!;

    /// <summary>
    /// Nullable, so a request may leave the activation state unset.
    /// </summary>
    [JsonProperty("isActive")]
    [JsonPropertyName("isActive")]
    public bool? IsActive { get; set; }
}
