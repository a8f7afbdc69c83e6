/*
 * A paged, sorted rule search request with a set of rule types, a sort property, a filter
 * expression and skip/take paging.
 */
using Newtonsoft.Json;
using Dratavo.IoT.ManagementServer.DataStructures.RuleEntities;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.WebEntities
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
        /// Skip defaults to 0.
        /// </summary>
        [JsonProperty("skip")]
        [JsonPropertyName("skip")]
        public int Skip { get; set; }

        /// <summary>
        /// The initializers run before deserialization, so a request that omits take gets 100 and
        /// one that omits sortAsc gets ascending order.
        /// </summary>
        [JsonProperty("take")]
        [JsonPropertyName("take")]
        public int Take { get; set; } = 100;

        [JsonProperty("sortAsc")]
        [JsonPropertyName("sortAsc")]
        public bool SortAsc { get; set; } = true;

        /// <summary>
        /// Stays null when the request sends no filter.
        /// </summary>
        [JsonProperty("query")]
        [JsonPropertyName("query")]
        public FilterExBoolBase Query { get; set; }
    }
}
