/*
 * Wraps an input compliance rule with an optional flag for whether to create it active.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.IoT.ManagementServer.DataStructures;

namespace Dratavo.IoT.ManagementServer.WebEntities.RuleEntities
{
    public class InputComplianceRuleCreationView
    {
        [JsonProperty("ruleView")] // For Newtonsoft.Json
        [JsonPropertyName("ruleView")] // For System.Text.Json
        public InputComplianceRuleView RuleView { get; set; }

        [JsonProperty("isActive")] // For Newtonsoft.Json
        [JsonPropertyName("isActive")] // For System.Text.Json
        public bool? IsActive { get; set; }
    }
}
