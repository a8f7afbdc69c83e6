/*
 * Response shape for a stored saved search, which adds the integer id to the name, type and query
 * accepted on input.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities.SavedSearch;

using Dratavo.Connect.ManagementServer.DataStructures.SavedSearches;
using Newtonsoft.Json;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

public class SavedSearchView
{
    [JsonProperty("id")]
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonProperty("name")]
    [JsonPropertyName("name")]
    public string Name { get; set; }

    /// <summary>
    /// Named SavedSearchType in C#, but serialized as searchType to match the input view's key.
    /// </summary>
    [JsonProperty("searchType")]
    [JsonPropertyName("searchType")]
    public SavedSearchType SavedSearchType { get; set; }

    [JsonProperty("query")]
    [JsonPropertyName("query")]
    public FilterExBoolBase Query { get; set; }
}
