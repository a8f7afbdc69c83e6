using System.Collections.Generic;
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.WebEntities.RuleEntities
{
    /// <summary>
    /// Each property carries both a Newtonsoft.Json and a System.Text.Json attribute so either
    /// serializer reads and writes the same camel-case names. The wire names are not uniform:
    /// "overallDeviceIDs" and "overallDeviceTypeIDs" end in upper-case "IDs" while
    /// "overallDeviceGroupIds" ends in "Ids", so a client must match each spelling exactly.
    /// Renaming a property is harmless, but changing an attribute string changes the JSON contract.
    /// Collections and the time condition are reference types and stay null when absent from the
    /// payload. The enum and bool members fall back to their zero value when omitted, which for the
    /// execution mode means NonSequential.
    /// </summary>
    public class InputAutomationRuleView
    {
        /// <summary>
        /// The name of the rule Input Object: S/D/F/I
        /// </summary>
        [JsonProperty("name")]
        [JsonPropertyName("name")]
        public string Name { get; set; }

        /// <summary>
        /// The description of the rule Input Object: M/D/F/I
        /// </summary>
        [JsonProperty("description")]
        [JsonPropertyName("description")]
        public string Description { get; set; }

        /// <summary>
        /// Whether the rule is a transition rule Input Object: S/D/F/I
        /// </summary>
        [JsonProperty("isTransitionRule")]
        [JsonPropertyName("isTransitionRule")]
        public bool IsTransitionRule { get; set; }

        /// <summary>
        /// The list of device ids for which the rule will be applied Input Object: S/D/F/I
        /// </summary>
        [JsonProperty("overallDeviceIDs")]
        [JsonPropertyName("overallDeviceIDs")]
        public List<int> OverallDeviceIds { get; set; }

        /// <summary>
        /// The list of device type ids for which the rule will be applied Input Object: M/D/F/I
        /// </summary>
        [JsonProperty("overallDeviceTypeIDs")]
        [JsonPropertyName("overallDeviceTypeIDs")]
        public List<int> OverallDeviceTypeIds { get; set; }

        /// <summary>
        /// The list of group ids for which the rule will be applied Input Object: M/D/N/I
        /// </summary>
        [JsonProperty("overallDeviceGroupIds")]
        [JsonPropertyName("overallDeviceGroupIds")]
        public List<int> OverallDeviceGroupIds { get; set; }

        /// <summary>
        /// The condition relation of the rule Input Object: M/D/F/I
        /// </summary>
        [JsonProperty("conditionRelation")]
        [JsonPropertyName("conditionRelation")]
        public ConditionRelation ConditionRelation { get; set; }

        /// <summary>
        /// The list of condition views for the rule Input Object: S/D/F/I
        /// </summary>
        [JsonProperty("conditions")]
        [JsonPropertyName("conditions")]
        public List<ConditionView> Conditions { get; set; }

        /// <summary>
        /// The list of actions for the rule Input Object: S/D/F/I
        /// </summary>
        [JsonProperty("actions")]
        [JsonPropertyName("actions")]
        public List<ConditionActionView> Actions { get; set; }

        /// <summary>
        /// Whether the actions shall be executed sequentially or not Input Object: M/D/F/I
        /// </summary>
        [JsonProperty("actionExecutionMode")]
        [JsonPropertyName("actionExecutionMode")]
        public RuleActionExecutionMode ActionExecutionMode { get; set; }

        /// <summary>
        /// The time condition for the rule Input Object: M/D/N/I
        /// </summary>
        [JsonProperty("timeCondition")]
        [JsonPropertyName("timeCondition")]
        public TimeConditionView TimeCondition { get; set; }
    }
}
