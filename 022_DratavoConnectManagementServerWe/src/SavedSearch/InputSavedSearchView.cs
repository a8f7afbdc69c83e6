/*
 * Request body for a saved search: a name, a search type and a filter query tree. Both JSON
 * libraries map these properties to the same camelCase keys.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities.SavedSearch;

using Dratavo.Connect.ManagementServer.DataStructures.SavedSearches;
using Newtonsoft.Json;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

public class InputSavedSearchView
{
    [JsonProperty("name")]
    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonProperty("searchType")]
    [JsonPropertyName("searchType")]
    public SavedSearchType SearchType { get; set; }

    [JsonProperty("query")]
    [JsonPropertyName("query")]
    public FilterExBoolBase Query { get; set; }
}
