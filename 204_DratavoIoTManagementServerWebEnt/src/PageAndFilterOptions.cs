/*
 * Combines paging options and page filters into one request body, and hands the base
 * PageFiltersCollection<T> its property filters through the GetPropertyFiltersModels override.
 */
using Newtonsoft.Json;
using Dratavo.IoT.ManagementServer.DataStructures.Common;
using Dratavo.IoT.ManagementServer.WebEntities.Pagination;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.WebEntities
{
    public class PageAndFilterOptions<T> : PageFiltersCollection<T>
    {

        /// <summary>
        /// Page Options
        /// </summary>
        [JsonProperty("pageOptions")]
        [JsonPropertyName("pageOptions")]
        public PageOptions PageOptions { get; set; }

        /// <summary>
        /// Page Filters
        /// </summary>
        [JsonProperty("pageFilters")]
        [JsonPropertyName("pageFilters")]
        public PageFilters PageFilters { get; set; }

        protected override IEnumerable<IPagePropertyFilterModel> GetPropertyFiltersModels()
        {
            // When PageFilters is absent, the base class receives null rather than an empty
            // sequence.
            return PageFilters?.PropertyFilers;
        }
    }
}
