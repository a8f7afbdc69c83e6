/*
 * Filter set for TrackableItemsView pages that passes the propertyFilters JSON array to the base
 * collection as its property filter models.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.Connect.ManagementServer.WebEntities.Pagination;

namespace Dratavo.Connect.ManagementServer.WebEntities.ActivityTracking
{
    public class TrackableItemsFilters : PageFiltersCollection<TrackableItemsView>
    {
        [JsonProperty("propertyFilters")]
        [JsonPropertyName("propertyFilters")]
        public PagePropertyFilterModel[] PropertyFilers { get; set; }

        protected override IEnumerable<IPagePropertyFilterModel> GetPropertyFiltersModels()
        {
            // Returns the array as deserialized, with no copy, so it is null when the JSON had no
            // propertyFilters key.
            return PropertyFilers;
        }
    }
}
