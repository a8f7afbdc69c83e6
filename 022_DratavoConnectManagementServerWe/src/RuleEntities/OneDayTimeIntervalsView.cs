/*
 * Pairs a set of weekdays with a list of single-day time intervals, so the same intervals are
 * listed once for every day in WeekDays.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.Connect.ManagementServer.WebEntities.RuleEntities
{
    public class OneDayTimeIntervalsView
    {
        /// <summary>
        /// DayOfWeek values serialize as numbers unless an enum string converter is configured
        /// elsewhere.
        /// </summary>
        [JsonProperty("weekDays")] // For Newtonsoft.Json
        [JsonPropertyName("weekDays")] // For System.Text.Json
        public List<DayOfWeek> WeekDays { get; set; }

        [JsonProperty("intervals")] // For Newtonsoft.Json
        [JsonPropertyName("intervals")] // For System.Text.Json
        public List<OneDayTimeIntervalView> Intervals { get; set; }

    }
}
