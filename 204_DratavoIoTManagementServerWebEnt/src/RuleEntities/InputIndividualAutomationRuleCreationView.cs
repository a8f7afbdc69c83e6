/*
 * Wraps an input individual automation rule with an optional flag for whether to create it active.
 * A null flag means the request did not say.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.IoT.ManagementServer.DataStructures;

namespace Dratavo.IoT.ManagementServer.WebEntities.RuleEntities
{
    public class InputIndividualAutomationRuleCreationView
    {
        [JsonProperty("ruleView")] // For Newtonsoft.Json
        [JsonPropertyName("ruleView")] // For System.Text.Json
        public InputIndividualAutomationRuleView RuleView { get; set; }

        [JsonProperty("isActive")] // For Newtonsoft.Json
        [JsonPropertyName("isActive")] // For System.Text.Json
        public bool? IsActive { get; set; }
    }
}
