/*
 * Gives a start and end time for an interval inside a single day, serialized as "startTime" and
 * "endTime".
 */
using System;
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.Connect.ManagementServer.WebEntities.RuleEntities
{
    public class OneDayTimeIntervalView
    {
        /// <summary>
        /// Both bounds are full DateTimeOffset values with an offset. Nothing here checks that
        /// start comes before end.
        /// </summary>
        [JsonProperty("startTime")] // For Newtonsoft.Json
        [JsonPropertyName("startTime")] // For System.Text.Json
        public DateTimeOffset StartTime { get; set; }

        [JsonProperty("endTime")] // For Newtonsoft.Json
        [JsonPropertyName("endTime")] // For System.Text.Json
        public DateTimeOffset EndTime { get; set; }

    }
}
