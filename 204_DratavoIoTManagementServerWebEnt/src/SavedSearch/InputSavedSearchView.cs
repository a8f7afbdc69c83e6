using Newtonsoft.Json;
using Dratavo.IoT.ManagementServer.DataStructures.SavedSearches;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.WebEntities.SavedSearch
{
    /// <summary>
    /// Input web input model for saved search.
    /// </summary>
    public class InputSavedSearchView
    {
        /// <summary>
        /// Name of the saved search.
        /// </summary>
        [JsonProperty("name")]
        [System.Text.Json.Serialization.JsonPropertyName("name")]
        public string Name { get; set; }
        /// <summary>
        /// The type of the search (devices, metrics, etc.).
        /// </summary>
        [JsonProperty("searchType")]
        [System.Text.Json.Serialization.JsonPropertyName("searchType")]
        public SavedSearchType SearchType { get; set; }
        /// <summary>
        /// Object containing filters required to generate filter expressions which
        /// will be passed to the search result generation method to generate results
        /// for the matching searches.
        /// </summary>
        [JsonProperty("query")]
        [System.Text.Json.Serialization.JsonPropertyName("query")]
        public FilterExBoolBase Query { get; set; }
    }
}
