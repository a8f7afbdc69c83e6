/*
 * Describes an incoming enrollment rule. It has a name and description, the device types it
 * applies to, a trigger type and actions. It also has search settings: a start time, a frequency,
 * a disabled flag and named search parameters.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.IoT.ManagementServer.DataStructures;
using Dratavo.IoT.ManagementServer.DataStructures.RuleEntities;

namespace Dratavo.IoT.ManagementServer.WebEntities.RuleEntities
{
    public class InputEnrollmentRuleView
    {
        [JsonProperty("name")] // For Newtonsoft.Json
        [JsonPropertyName("name")] // For System.Text.Json
        public string Name { get; set; }

        [JsonProperty("description")] // For Newtonsoft.Json
        [JsonPropertyName("description")] // For System.Text.Json
        public string Description { get; set; }

        [JsonProperty("overallDeviceTypeIDs")] // For Newtonsoft.Json
        [JsonPropertyName("overallDeviceTypeIDs")] // For System.Text.Json
        public List<int> OverallDeviceTypeIds { get; set; }

        /// <summary>
        /// TriggerType is a non-nullable enum, so if it is omitted it takes its zero value.
        /// </summary>
        [JsonProperty("triggerType")] // For Newtonsoft.Json
        [JsonPropertyName("triggerType")] // For System.Text.Json
        public EnrollmentRuleTriggerType TriggerType { get; set; }

        [JsonProperty("actions")] // For Newtonsoft.Json
        [JsonPropertyName("actions")] // For System.Text.Json
        public List<ConditionActionView> Actions { get; set; }

        /// <summary>
        /// A null start time means the JSON gave no search start.
        /// </summary>
        [JsonProperty("searchStartDateTime")] // For Newtonsoft.Json
        [JsonPropertyName("searchStartDateTime")] // For System.Text.Json
        public DateTimeOffset? SearchStartDateTime { get; set; }

        /// <summary>
        /// SearchFrequency is a plain int, so if it is omitted it becomes 0. SearchIsDisabled
        /// likewise defaults to false.
        /// </summary>
        [JsonProperty("searchFrequency")] // For Newtonsoft.Json
        [JsonPropertyName("searchFrequency")] // For System.Text.Json
        public int SearchFrequency { get; set; }

        [JsonProperty("searchIsDisabled")] // For Newtonsoft.Json
        [JsonPropertyName("searchIsDisabled")] // For System.Text.Json
        public bool SearchIsDisabled { get; set; }

        /// <summary>
        /// This is a concrete Dictionary, while ConditionActionView.Inputs uses IDictionary. Both
        /// key InputView values by string.
        /// </summary>
        [JsonProperty("searchParameters")] // For Newtonsoft.Json
        [JsonPropertyName("searchParameters")] // For System.Text.Json
        public Dictionary<string, InputView> SearchParameters { get; set; }
    }
}
