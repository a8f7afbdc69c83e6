/*
 * Carries a historical data query read from JSON: the device, group and device type ids to read,
 * sort and filter options, property id lists to include or exclude, and an optional UTC offset and
 * report id; one helper inspects the filter's time window.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.Connect.ManagementServer.WebEntities {
    public class HistoricalDataQueryView {
        
        [JsonProperty("deviceIds")]
        [JsonPropertyName("deviceIds")]
        public List<int> DeviceIds { get; set; }
        
        [JsonProperty("groupIds")]
        [JsonPropertyName("groupIds")]
        public List<int> GroupIds { get; set; }
        
        [JsonProperty("deviceTypeIds")]
        [JsonPropertyName("deviceTypeIds")]
        public List<int> DeviceTypeIds { get; set; }

        [JsonProperty("sortByField")]
        [JsonPropertyName("sortByField")]
        public List<OptionalSortQueryView> SortByField { get; set; }

        [JsonProperty("optionalFilterQuery")]
        [JsonPropertyName("optionalFilterQuery")]
        public OptionalFilterQueryView OptionalFilterQuery { get; set; }

        [JsonProperty("excludedNoIndexPropertyIds")]
        [JsonPropertyName("excludedNoIndexPropertyIds")]
        public List<string> ExcludedNoIndexPropertyIds { get; set; }

        [JsonProperty("includedNoIndexPropertyIds")]
        [JsonPropertyName("includedNoIndexPropertyIds")]
        public List<string> IncludedNoIndexPropertyIds { get; set; }

        [JsonProperty("utcOffset")]
        [JsonPropertyName("utcOffset")]
        public int? UtcOffset { get; set; }

        [JsonProperty("reportId")]
        [JsonPropertyName("reportId")]
        public int? ReportId { get; set; }

        /// <summary>
        /// True only when a filter exists and has a start time equal to its end time; a null filter
        /// leaves both values null and gives false. A start of 10:00 with an end of 10:00 gives
        /// true, while an end of null gives false.
        /// </summary>
        public bool IsItForCurrentStateReport() {
            var startTime = OptionalFilterQuery?.StartTime;
            var endTime = OptionalFilterQuery?.EndTime;
            return startTime.HasValue && (startTime == endTime);
        }
    }
}
