/*
 * Collects the property filters for trackable-item listings and hands the deserialized array to
 * the PageFiltersCollection base through GetPropertyFiltersModels.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Dratavo.IoT.ManagementServer.WebEntities.Pagination;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;

namespace Dratavo.IoT.ManagementServer.WebEntities.ActivityTracking
{
    public class TrackableItemsFilters : PageFiltersCollection<TrackableItemsView>
    {
        /// <summary>
        /// Both serializers bind this property to the propertyFilters JSON key.
        /// </summary>
        [JsonProperty("propertyFilters")]
        [JsonPropertyName("propertyFilters")]
        public PagePropertyFilterModel[] PropertyFilers { get; set; }

        /// <summary>
        /// Returns the array itself through the interface type, so the result is null when no
        /// filters were supplied.
        /// </summary>
        protected override IEnumerable<IPagePropertyFilterModel> GetPropertyFiltersModels() => this.PropertyFilers;
    }
}
