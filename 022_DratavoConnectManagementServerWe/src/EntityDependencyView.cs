/*
 * Gathers, for one entity, the other entities that refer to it, as id-to-name maps per kind:
 * rules, action configs, devices, reports, saved searches, group mappings, certificate templates
 * and stored properties. It also holds flags for historical data and chart use, and a total count.
 * Each map starts as an empty dictionary rather than null, so a producer can call Add at once and
 * a view with no referrers serializes empty objects instead of nulls.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class EntityDependencyView
    {
        /// <summary>
        /// Keys are ids and values are names; both serializers write int dictionary keys as JSON
        /// property names in string form, e.g. 7 becomes "7".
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
        
        [JsonProperty("storedPropertiesDictionary")]
        [JsonPropertyName("storedPropertiesDictionary")]
        public Dictionary<int, string> StoredPropertiesDictionary { get; set; } = new Dictionary<int, string>();

        /// <summary>
        /// This flag and IsUsedInCharts are set on their own and are not derived from the maps in
        /// this class.
        /// </summary>
        [JsonProperty("anyHistoricalData")]
        [JsonPropertyName("anyHistoricalData")]
        public bool AnyHistoricalData { get; set; }

        [JsonProperty("isUsedInCharts")]
        [JsonPropertyName("isUsedInCharts")]
        public bool IsUsedInCharts { get; set; }

        /// <summary>
        /// Nothing here computes TotalEntities from the map sizes, so it holds whatever value the
        /// producer assigns.
        /// </summary>
        [JsonProperty("totalEntities")]
        [JsonPropertyName("totalEntities")]
        public int TotalEntities { get; set; }
    }
}
