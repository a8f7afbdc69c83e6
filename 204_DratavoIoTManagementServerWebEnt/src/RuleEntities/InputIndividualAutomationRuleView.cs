using System.Collections.Generic;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.ManagementServer.DataStructures;

namespace Dratavo.IoT.ManagementServer.WebEntities.RuleEntities
{
    /// <summary>
    /// Automation rule form. Unlike the compliance form, it targets device type lists and group
    /// lists and carries a TimeCondition.
    /// </summary>
    public class InputIndividualAutomationRuleView
    {
        [JsonProperty("name")] // For Newtonsoft.Json
        [JsonPropertyName("name")] // For System.Text.Json
        public string Name { get; set; }

        [JsonProperty("description")] // For Newtonsoft.Json
        [JsonPropertyName("description")] // For System.Text.Json
        public string Description { get; set; }

        [JsonProperty("isTransitionRule")] // For Newtonsoft.Json
        [JsonPropertyName("isTransitionRule")] // For System.Text.Json
        public bool IsTransitionRule { get; set; }

        /// <summary>
        /// The JSON keys spell "IDs" in capitals, but the group key uses "Ids". The key strings
        /// must match exactly.
        /// </summary>
        [JsonProperty("overallDeviceIDs")] // For Newtonsoft.Json
        [JsonPropertyName("overallDeviceIDs")] // For System.Text.Json
        public List<int> OverallDeviceIds { get; set; }

        [JsonProperty("overallDeviceTypeIDs")] // For Newtonsoft.Json
        [JsonPropertyName("overallDeviceTypeIDs")] // For System.Text.Json
        public List<int> OverallDeviceTypeIds { get; set; }

        [JsonProperty("overallDeviceGroupIds")] // For Newtonsoft.Json
        [JsonPropertyName("overallDeviceGroupIds")] // For System.Text.Json
        public List<int> OverallDeviceGroupIds { get; set; }

        /// <summary>
        /// Decides how the Conditions entries combine.
        /// </summary>
        [JsonProperty("conditionRelation")] // For Newtonsoft.Json
        [JsonPropertyName("conditionRelation")] // For System.Text.Json
        public ConditionRelation ConditionRelation { get; set; }

        [JsonProperty("conditions")] // For Newtonsoft.Json
        [JsonPropertyName("conditions")] // For System.Text.Json
        public List<ConditionView> Conditions { get; set; }

        [JsonProperty("actions")] // For Newtonsoft.Json
        [JsonPropertyName("actions")] // For System.Text.Json
        public List<ConditionActionView> Actions { get; set; }

        /// <summary>
        /// Null means no time condition was sent.
        /// </summary>
        [JsonProperty("timeCondition")] // For Newtonsoft.Json
        [JsonPropertyName("timeCondition")] // For System.Text.Json
        public TimeConditionView TimeCondition { get; set; }
    }
}
