/*
 * JSON root of a search query. An item must match every expression, and a missing list means no
 * filtering.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.Services.SearchQuery;

public class SearchQueryList
{
    [JsonPropertyName("expressions")]
    public List<SearchQueryExpression> Expressions { get; set; }
}
