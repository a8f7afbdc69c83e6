using System;
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.Connect.ManagementServer.WebEntities.RuleEntities
{
    /// <summary>
    /// A window that may cross midnight or several days. Nothing here orders start against end.
    /// </summary>
    public class MultipleDayTimeIntervalView
    {
        [JsonProperty("startTime")] // For Newtonsoft.Json
        [JsonPropertyName("startTime")] // For System.Text.Json
        public DateTimeOffset StartTime { get; set; }

        /// <summary>
        /// Serialized as a number by default, with Sunday as 0.
        /// </summary>
        [JsonProperty("startDay")] // For Newtonsoft.Json
        [JsonPropertyName("startDay")] // For System.Text.Json
        public DayOfWeek StartDay { get; set; }

        [JsonProperty("endTime")] // For Newtonsoft.Json
        [JsonPropertyName("endTime")] // For System.Text.Json
        public DateTimeOffset EndTime { get; set; }

        [JsonProperty("endDay")] // For Newtonsoft.Json
        [JsonPropertyName("endDay")] // For System.Text.Json
        public DayOfWeek EndDay { get; set; }
    }
}
