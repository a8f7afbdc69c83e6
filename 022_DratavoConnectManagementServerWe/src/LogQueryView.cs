namespace Dratavo.Connect.ManagementServer.WebEntities
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Text.Json.Serialization;

    /// <summary>
    /// LogQueryView contains the view for device logs query
    /// </summary>
    public class LogQueryView
    {
        /// <summary>
        /// List of log levels to filter by.
        /// Valid values: Debug, Info, Warn, Error, Fatal (case-insensitive).
        /// </summary>
        [JsonProperty("levels")]
        [JsonPropertyName("levels")]
        public string[] Levels { get; set; }
        /// <summary>
        /// LogQuery's componentId to query results.
        /// </summary>
        [JsonProperty("componentId")]
        [JsonPropertyName("componentId")]
        public string ComponentId { get; set; }
        /// <summary>
        /// LogQuery's deviceIds to query results.
        /// </summary>
        [JsonProperty("deviceIds")]
        [JsonPropertyName("deviceIds")]
        public List<int> DeviceIds { get; set; }
        /// <summary>
        /// LogQuery's searchText to query results.
        /// </summary>
        [JsonProperty("searchText")]
        [JsonPropertyName("searchText")]
        public string SearchText { get; set; }
        /// <summary>
        /// LogQuery's startTime to query results.
        /// </summary>
        [JsonProperty("startTime")]
        [JsonPropertyName("startTime")]
        public DateTimeOffset? StartTime { get; set; }
        /// <summary>
        /// LogQuery's endTime to query results.
        /// </summary>
        [JsonProperty("endTime")]
        [JsonPropertyName("endTime")]
        public DateTimeOffset? EndTime { get; set; }
    }
}
