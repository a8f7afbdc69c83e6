using System;
using Newtonsoft.Json;

namespace Dratavo.IoT.RuleEngine.Rule
{
    /// <summary>
    /// Class contains all the neccessary objects for the TimeInterval.
    /// Always both DayOfWeek values or none of them.
    /// </summary>
    public class MultipleDayTimeInterval
    {
        /// <summary>
        /// The JSON names are camelCase. With default Newtonsoft settings, the DayOfWeek fields
        /// travel as numbers, Sunday being 0.
        /// </summary>
        [JsonProperty("startTime")]
        public DateTimeOffset StartTime;
        [JsonProperty("startDay")]
        public DayOfWeek StartDay;
        [JsonProperty("endTime")]
        public DateTimeOffset EndTime;
        [JsonProperty("endDay")]
        public DayOfWeek EndDay;
    }
}
