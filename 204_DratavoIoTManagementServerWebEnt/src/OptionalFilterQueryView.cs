using Newtonsoft.Json;
using System;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.WebEntities
{
    /// <summary>
    /// All filters default to null, which means that criterion is not applied.
    /// </summary>
    public class OptionalFilterQueryView
    {

        /// <summary>
        /// Filter using a specific Rule Id
        /// </summary>
        [JsonProperty("ruleId")]
        [JsonPropertyName("ruleId")]
        public int? RuleId { get; set; } = null;

        /// <summary>
        /// Filter using where a date in Activity History is <u>Greater Than or Equal</u> to this value</br>
        /// Can use <c>default(DateTime)</c> to avoid filtering using start time
        /// </summary>
        [JsonProperty("startTime")]
        [JsonPropertyName("startTime")]
        public DateTimeOffset? StartTime { get; set; } = null;

        /// <summary>
        /// Filter using where a date in Activity History is <u>Less Than or Equal</u> to this value</br>
        /// Can use <c>DateTime.MaxValue</c> to avoid filtering using end time
        /// </summary>
        [JsonProperty("endTime")]
        [JsonPropertyName("endTime")]
        public DateTimeOffset? EndTime { get; set; } = null;

        /// <summary>
        /// Filter using the value of one or more Rule Properties
        /// </summary>
        [JsonProperty("properties")]
        [JsonPropertyName("properties")]
        public PropertyQueryView[] Properties { get; set; } = null;

    }
}
