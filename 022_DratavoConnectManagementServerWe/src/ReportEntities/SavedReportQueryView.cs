namespace Dratavo.Connect.ManagementServer.WebEntities.ReportEntities
{
    using System;
    using System.Collections.Generic;
    using DataStructures.Reports;
    using Newtonsoft.Json;
    using System.Text.Json.Serialization;

    /// <summary>
    /// View of a saved report query sent to and received from the web client; each property carries
    /// both Newtonsoft and System.Text.Json names so either serializer yields the same JSON keys.
    /// </summary>
    public class SavedReportQueryView
    {
        /// <summary>
        /// Parameterless constructor lets the serializers create an instance when reading a request
        /// body.
        /// </summary>
        public SavedReportQueryView()
        {
        }

        /// <summary>
        /// The id lists and display columns come from the caller, not from the saved query, and are
        /// stored as the given references.
        /// </summary>
        public SavedReportQueryView(SavedReportQuery reportInfo, List<int> deviceIds, List<int> groupIds, List<int> deviceTypeIds, List<SavedReportQueryColumnView> displayColumns)
        {
            ReportId = reportInfo.Id;
            DeviceIds = deviceIds;
            GroupIds = groupIds;
            DeviceTypeIds = deviceTypeIds;
            Name = reportInfo.Name;
            RelativeTimePeriod =reportInfo.RelativeTimePeriod;
            StartTimePeriod = reportInfo.StartTimePeriod;
            EndTimePeriod = reportInfo.EndTimePeriod;
            SortDirection = reportInfo.SortDirection;
            SortProperty = reportInfo.SortProperty;
            // The no-index property id lists are shared with the saved query rather than copied.
            ExcludedNoIndexPropertyIds = reportInfo.ExcludedNoIndexPropertyIds;
            IncludedNoIndexPropertyIds = reportInfo.IncludedNoIndexPropertyIds;
            DisplayedColumnInfos = displayColumns;
        }

        [JsonProperty("reportId")]
        [System.Text.Json.Serialization.JsonPropertyName("reportId")]
        public int ReportId { get; set; }

        [JsonProperty("deviceIds")]
        [System.Text.Json.Serialization.JsonPropertyName("deviceIds")]
        public List<int> DeviceIds { get; set; }

        [JsonProperty("groupIds")]
        [System.Text.Json.Serialization.JsonPropertyName("groupIds")]
        public List<int> GroupIds { get; set; }

        [JsonProperty("deviceTypeIds")]
        [System.Text.Json.Serialization.JsonPropertyName("deviceTypeIds")]
        public List<int> DeviceTypeIds { get; set; }

        [JsonProperty("name")]
        [System.Text.Json.Serialization.JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonProperty("sortProperty")]
        [System.Text.Json.Serialization.JsonPropertyName("sortProperty")]
        public string SortProperty { get; set; }

        [JsonProperty("sortDirection")]
        [System.Text.Json.Serialization.JsonPropertyName("sortDirection")]
        public string SortDirection { get; set; }

        [JsonProperty("relativeTimePeriod")]
        [System.Text.Json.Serialization.JsonPropertyName("relativeTimePeriod")]
        public ReportRelativeTimePeriod RelativeTimePeriod { get; set; }

        [JsonProperty("startTimePeriod")]
        [System.Text.Json.Serialization.JsonPropertyName("startTimePeriod")]
        public DateTimeOffset StartTimePeriod { get; set; }

        [JsonProperty("endTimePeriod")]
        [System.Text.Json.Serialization.JsonPropertyName("endTimePeriod")]
        public DateTimeOffset EndTimePeriod { get; set; }

        [JsonProperty("displayedColumnInfos")]
        [System.Text.Json.Serialization.JsonPropertyName("displayedColumnInfos")]
        public List<SavedReportQueryColumnView> DisplayedColumnInfos { get; set; }
        [JsonProperty("excludedNoIndexPropertyIds")]
        [System.Text.Json.Serialization.JsonPropertyName("excludedNoIndexPropertyIds")]
        public List<string> ExcludedNoIndexPropertyIds { get; set; }

        [JsonProperty("includedNoIndexPropertyIds")]
        [System.Text.Json.Serialization.JsonPropertyName("includedNoIndexPropertyIds")]
        public List<string> IncludedNoIndexPropertyIds { get; set; }

        /// <summary>
        /// ReadOnly is not set by the mapping constructor, so it stays false unless set afterwards.
        /// </summary>
        [JsonProperty("readOnly")]
        [System.Text.Json.Serialization.JsonPropertyName("readOnly")]
        public bool ReadOnly { get; set; }

        /// <summary>
        /// True only when SortDirection is "asc" in any letter case; any other text counts as
        /// descending. A null SortDirection throws.
        /// </summary>
        public bool IsSortAscending()
        {
            if (SortDirection.ToLowerInvariant().Equals("asc"))
            {
                return true;
            }
            return false;

        }
    }
}
