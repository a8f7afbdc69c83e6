/*
 * Wraps an input action rule with an optional flag for whether to create it active.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.WebEntities.RuleEntities
{
    public class InputActionRuleCreationView
    {
        [JsonProperty("ruleView")] // For Newtonsoft.Json
        [JsonPropertyName("ruleView")] // For System.Text.Json
        public InputActionRuleView RuleView { get; set; }

        /// <summary>
        /// Null means the request did not say, which is separate from an explicit false.
        /// </summary>
        [JsonProperty("isActive")] // For Newtonsoft.Json
        [JsonPropertyName("isActive")] // For System.Text.Json
        public bool? IsActive { get; set; }
    }
}
