/*
 * Holds one filter condition of a search query: the field to read, the comparison, and the
 * comparand kept as a string. Its value type decides how SearchQueryEnumerableBuilder interprets
 * the comparand.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.Services.SearchQuery;

public class SearchQueryExpression
{
    [JsonPropertyName("fieldName")]
    public string FieldName { get; set; }

    [JsonPropertyName("operation")]
    public SearchQueryFilterOperation Operation { get; set; }

    [JsonPropertyName("value")]
    public string Value { get; set; }

    [JsonPropertyName("type")]
    public SearchQueryFieldValueType Type { get; set; }

    public SearchQueryExpression()
    {
    }

    public SearchQueryExpression(string fieldName, SearchQueryFilterOperation operation, string value, SearchQueryFieldValueType type)
    {
        FieldName = fieldName;
        Operation = operation;
        Value = value;
        Type = type;
    }
}
