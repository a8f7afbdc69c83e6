using Dratavo.Connect.ManagementServer.DataStructures.Common;
using Dratavo.Connect.ManagementServer.WebEntities.Pagination;
using Newtonsoft.Json;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    /// <summary>
    /// Binding model used when retrieving paged data and applying filter
    /// </summary>
    /// <typeparam name="T">Type of the query data</typeparam>
    public class PageAndFilterOptions<T> : PageFiltersCollection<T>
    {
        /// <summary>
        /// Either key may be missing from the request, leaving its property null.
        /// </summary>
        [JsonProperty("pageOptions")]
        [JsonPropertyName("pageOptions")]
        public PageOptions PageOptions { get; set; }

        [JsonProperty("pageFilters")]
        [JsonPropertyName("pageFilters")]
        public PageFilters PageFilters { get; set; }

        /// <summary>
        /// Returns null, not an empty sequence, when no pageFilters were sent, so callers must
        /// handle null.
        /// </summary>
        protected override IEnumerable<IPagePropertyFilterModel> GetPropertyFiltersModels()
        {
            return PageFilters?.PropertyFilers;
        }
    }
}
