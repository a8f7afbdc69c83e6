/*
 * Describes one column of a saved report query: which property it shows, where it sits, and how
 * wide it is, under the same JSON names for both serializers.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.Connect.ManagementServer.WebEntities.ReportEntities
{
    public class SavedReportQueryColumnView
    {

        [JsonProperty("propertyId")] // For Newtonsoft.Json
        [JsonPropertyName("propertyId")] // For System.Text.Json
        public string PropertyId { get; set; }

        /// <summary>
        /// These are plain ints, so a column missing from the JSON gets order 0 and width 0.
        /// </summary>
        [JsonProperty("columnOrder")] // For Newtonsoft.Json
        [JsonPropertyName("columnOrder")] // For System.Text.Json
        public int ColumnOrder { get; set; }

        [JsonProperty("columnWidth")] // For Newtonsoft.Json
        [JsonPropertyName("columnWidth")] // For System.Text.Json
        public int ColumnWidth { get; set; }

    }
}
