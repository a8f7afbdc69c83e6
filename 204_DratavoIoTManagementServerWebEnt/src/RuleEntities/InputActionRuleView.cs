using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.IoT.ManagementServer.DataStructures.RuleEntities;

namespace Dratavo.IoT.ManagementServer.WebEntities.RuleEntities
{
    /// <summary>
    /// Scheduled action rule form.
    /// </summary>
    public class InputActionRuleView
    {
        [JsonProperty("name")] // For Newtonsoft.Json
        [JsonPropertyName("name")] // For System.Text.Json
        public string Name { get; set; }

        [JsonProperty("description")] // For Newtonsoft.Json
        [JsonPropertyName("description")] // For System.Text.Json
        public string Description { get; set; }

        [JsonProperty("overallDeviceIDs")] // For Newtonsoft.Json
        [JsonPropertyName("overallDeviceIDs")] // For System.Text.Json
        public List<int> OverallDeviceIds { get; set; }

        [JsonProperty("overallDeviceTypeIDs")] // For Newtonsoft.Json
        [JsonPropertyName("overallDeviceTypeIDs")] // For System.Text.Json
        public List<int> OverallDeviceTypeIds { get; set; }

        [JsonProperty("overallDeviceGroupIds")] // For Newtonsoft.Json
        [JsonPropertyName("overallDeviceGroupIds")] // For System.Text.Json
        public List<int> OverallDeviceGroupIds { get; set; }

        [JsonProperty("actions")] // For Newtonsoft.Json
        [JsonPropertyName("actions")] // For System.Text.Json
        public List<ConditionActionView> Actions { get; set; }

        /// <summary>
        /// The unit is not stated here. An absent key deserializes as 0.
        /// </summary>
        [JsonProperty("frequency")] // For Newtonsoft.Json
        [JsonPropertyName("frequency")] // For System.Text.Json
        public int Frequency { get; set; }

        /// <summary>
        /// Null when no start is given.
        /// </summary>
        [JsonProperty("startDateTime")] // For Newtonsoft.Json
        [JsonPropertyName("startDateTime")] // For System.Text.Json
        public DateTimeOffset? StartDateTime { get; set; }

        [JsonProperty("isDataCollectionRule")] // For Newtonsoft.Json
        [JsonPropertyName("isDataCollectionRule")] // For System.Text.Json
        public bool IsDataCollectionRule { get; set; }

        /// <summary>
        /// Property names to collect. These are only meaningful, going by the name, when
        /// IsDataCollectionRule is true, and nothing here enforces that.
        /// </summary>
        [JsonProperty("collectedDeviceProperties")] // For Newtonsoft.Json
        [JsonPropertyName("collectedDeviceProperties")] // For System.Text.Json
        public List<string> CollectedDeviceProperties { get; set; }
    }
}
