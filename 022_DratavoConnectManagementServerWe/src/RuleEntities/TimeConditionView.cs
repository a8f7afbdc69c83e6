/*
 * Describes a time condition in a named time zone. It can hold intervals that span several days
 * and weekday groups of single-day intervals. Each list is nullable and stays null when omitted.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.Connect.ManagementServer.WebEntities.RuleEntities
{
    public class TimeConditionView
    {
        /// <summary>
        /// TimeZoneId is a plain string. This class does not check it against any time-zone
        /// database.
        /// </summary>
        [JsonProperty("timeZoneId")] // For Newtonsoft.Json
        [JsonPropertyName("timeZoneId")] // For System.Text.Json
        public string TimeZoneId { get; set; }

        [JsonProperty("multipleDayTimeIntervals")] // For Newtonsoft.Json
        [JsonPropertyName("multipleDayTimeIntervals")] // For System.Text.Json
        public List<MultipleDayTimeIntervalView> MultipleDayTimeIntervals { get; set; }

        [JsonProperty("oneDayTimeIntervals")] // For Newtonsoft.Json
        [JsonPropertyName("oneDayTimeIntervals")] // For System.Text.Json
        public List<OneDayTimeIntervalsView> OneDayTimeIntervals { get; set; }
    }
}
