/*
 * Returns, for one entity, id-to-name maps of the rules, action configurations, devices, reports,
 * saved searches, group mappings and certificate templates listed with it, plus two usage flags
 * and a total count. Every map starts empty, so a caller can add entries without a null check. A
 * freshly built instance serializes an unfilled map as an empty JSON object rather than null. Both
 * serializers write the int keys as JSON property-name strings, for example key 7 becomes "7".
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.WebEntities
{
    public class EntityDependencyView
    {
        /// <summary>
        /// Nothing here fills the maps; whoever builds the view adds each id and name pair.
        /// </summary>
        [JsonProperty("ruleIdNameDictionary")]
        [JsonPropertyName("ruleIdNameDictionary")]
        public Dictionary<int, string> RuleIdNameDictionary { get; set; } = new Dictionary<int, string>();

        [JsonProperty("actionConfigIdNameDictionary")]
        [JsonPropertyName("actionConfigIdNameDictionary")]
        public Dictionary<int, string> ActionConfigIdNameDictionary { get; set; } = new Dictionary<int, string>();

        [JsonProperty("deviceIdNameDictionary")]
        [JsonPropertyName("deviceIdNameDictionary")]
        public Dictionary<int, string> DeviceIdNameDictionary { get; set; } = new Dictionary<int, string>();

        [JsonProperty("reportIdNameDictionary")]
        [JsonPropertyName("reportIdNameDictionary")]
        public Dictionary<int, string> ReportIdNameDictionary { get; set; } = new Dictionary<int, string>();

        [JsonProperty("savedSearchIdNameDictionary")]
        [JsonPropertyName("savedSearchNameDictionary")]
        public Dictionary<int, string> SavedSearchIdNameDictionary { get; set; } = new Dictionary<int, string>();

        [JsonProperty("groupMappingIdNameDictionary")]
        [JsonPropertyName("groupMappingNameDictionary")]
        public Dictionary<int, string> GroupMappingIdNameDictionary { get; set; } = new Dictionary<int, string>();

        [JsonProperty("certificateTemplateIdNameDictionary")]
        [JsonPropertyName("certificateTemplateIdNameDictionary")]
        public Dictionary<int, string> CertificateTemplateIdNameDictionary { get; set; } = new Dictionary<int, string>();

        /// <summary>
        /// Both flags default to false and are set only by the code that builds the view.
        /// </summary>
        [JsonProperty("anyHistoricalData")]
        [JsonPropertyName("anyHistoricalData")]
        public bool AnyHistoricalData { get; set; }

        [JsonProperty("isUsedInCharts")]
        [JsonPropertyName("isUsedInCharts")]
        public bool IsUsedInCharts { get; set; }

        /// <summary>
        /// An independent value set by the caller; nothing in this class derives it from the sizes
        /// of the maps above.
        /// </summary>
        [JsonProperty("totalEntities")]
        [JsonPropertyName("totalEntities")]
        public int TotalEntities { get; set; }
    }
}
