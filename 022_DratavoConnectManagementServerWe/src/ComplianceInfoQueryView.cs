/*
 * Holds the inputs for a compliance query: group ids to filter on, skip and take counts for
 * paging, and a sort property name with its direction.
 */
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class ComplianceInfoQueryView
    {
        public ComplianceInfoQueryView()
        {
        }

        [JsonProperty("groupIds")]
        [JsonPropertyName("groupIds")]
        public int[] GroupIds { get; set; }

        /// <summary>
        /// No range checks happen here, so zero or negative values pass through as sent.
        /// </summary>
        [JsonProperty("skip")]
        [JsonPropertyName("skip")]
        public int Skip { get; set; }

        [JsonProperty("take")]
        [JsonPropertyName("take")]
        public int Take { get; set; }

        [JsonProperty("sortProperty")]
        [JsonPropertyName("sortProperty")]
        public string SortProperty { get; set; }

        [JsonProperty("sortAsc")]
        [JsonPropertyName("sortAsc")]
        public bool SortAsc { get; set; }
    }
}
