/*
 * Request body for chart data. It carries a list of chart inputs together with optional device,
 * device type and group id arrays and an optional filter query.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.Connect.ManagementServer.WebEntities.ChartEntities
{
    public class ChartsQuery
    {
        /// <summary>
        /// These JSON keys are PascalCase, unlike the camelCase keys used by ChartInputView.
        /// </summary>
        [JsonProperty("ChartInputViews")]
        [JsonPropertyName("ChartInputViews")]
        public List<ChartInputView> ChartInputViews { get; set; }

        [JsonProperty("DeviceIds")]
        [JsonPropertyName("DeviceIds")]
        public int[]? DeviceIds { get; set; }
    
        [JsonProperty("DeviceTypeIds")]
        [JsonPropertyName("DeviceTypeIds")]
        public int[]? DeviceTypeIds { get; set; }
    
        [JsonProperty("GroupIds")]
        [JsonPropertyName("GroupIds")]
        public int[]? GroupIds { get; set; }
    
        /// <summary>
        /// This is a plain bool, so it reads false when the request leaves it out.
        /// </summary>
        [JsonProperty("IncludeSubGroups")]
        [JsonPropertyName("IncludeSubGroups")]
        public bool IncludeSubGroups { get; set; }
    
        [JsonProperty("Query")]
        [JsonPropertyName("Query")]
        public FilterExBoolBase? Query { get; set; }
    }
}
