using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.WebEntities.RuleEntities
{
    /// <summary>
    /// Wraps the rule together with its activation flag. IsActive is nullable, so an omitted
    /// "isActive" stays null and can be told apart from an explicit false.
    /// </summary>
    public class InputAutomationRuleCreationView
    {
        /// <summary>
        /// The automation rule view Input Object: M/D/F/I
        /// </summary>
        [JsonProperty("ruleView")]
        [JsonPropertyName("ruleView")]
        public InputAutomationRuleView RuleView { get; set; }

        /// <summary>
        /// Whether the rule is active or not Input Object: S/D/F/I
        /// </summary>
        [JsonProperty("isActive")]
        [JsonPropertyName("isActive")]
        public bool? IsActive { get; set; }
    }
}
