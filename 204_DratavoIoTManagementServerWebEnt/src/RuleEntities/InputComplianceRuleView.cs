/*
 * Describes an incoming compliance rule. It has a name and description, a transition flag, and
 * targeting by device ids or by a single optional group id. It also has a relation that joins its
 * list of conditions and a list of actions. The nested ConditionView and ConditionActionView
 * entries do their own per-item targeting.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.ManagementServer.DataStructures;

namespace Dratavo.IoT.ManagementServer.WebEntities.RuleEntities
{
    public class InputComplianceRuleView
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

        [JsonProperty("overallDeviceIDs")] // For Newtonsoft.Json
        [JsonPropertyName("overallDeviceIDs")] // For System.Text.Json
        public List<int> OverallDeviceIds { get; set; }

        /// <summary>
        /// Unlike the other rule views, compliance rules take at most one device group, as a
        /// nullable int, and not a list.
        /// </summary>
        [JsonProperty("overallDeviceGroupId")] // For Newtonsoft.Json
        [JsonPropertyName("overallDeviceGroupId")] // For System.Text.Json
        public int? OverallDeviceGroupId { get; set; }

        /// <summary>
        /// The JSON key "deviceTypeInDeviceGroups" is a nullable int here, while ConditionView and
        /// ConditionActionView use the same key for an object. Clients must send a different shape
        /// depending on the view.
        /// </summary>
        [JsonProperty("deviceTypeInDeviceGroups")] // For Newtonsoft.Json
        [JsonPropertyName("deviceTypeInDeviceGroups")] // For System.Text.Json
        public int? DeviceTypeInDeviceGroups { get; set; }

        /// <summary>
        /// ConditionRelation is a non-nullable enum, so if it is omitted it takes its zero value.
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

    }

}
