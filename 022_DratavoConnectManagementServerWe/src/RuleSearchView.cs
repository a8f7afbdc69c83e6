/*
 * Paged, sorted rule search request holding rule types, a sort property name and direction, a skip
 * and take window, and a FilterExBoolBase query.
 */
using Newtonsoft.Json;
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;
using JsonIgnoreAttribute = System.Text.Json.Serialization.JsonIgnoreAttribute;
using JsonIncludeAttribute = System.Text.Json.Serialization.JsonIncludeAttribute;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class RuleSearchView
    {
        [JsonProperty("ruleTypes")]
        [JsonPropertyName("ruleTypes")]
        public RuleType[] RuleTypes { get; set; }

        [JsonProperty("sortProperty")]
        [JsonPropertyName("sortProperty")]
        public string SortProperty { get; set; }

        /// <summary>
        /// These initializers apply when the JSON omits the fields, because both deserializers keep
        /// initializer values for missing properties; for example, {"skip":200} gives Skip 200,
        /// Take 100 and SortAsc true.
        /// </summary>
        [JsonProperty("sortAsc")]
        [JsonPropertyName("sortAsc")]
        public bool SortAsc { get; set; } = true;

        [JsonProperty("skip")]
        [JsonPropertyName("skip")]
        public int Skip { get; set; }

        [JsonProperty("take")]
        [JsonPropertyName("take")]
        public int Take { get; set; } = 100;

        [JsonProperty("query")]
        [JsonPropertyName("query")]
        public FilterExBoolBase Query { get; set; }
    }
}
