/*
 * JSON shapes for a search query: a list of expressions, each giving a field name, an operation,
 * the compared value as text and a value type that picks how that text is read. The lowercase JSON
 * names are fixed by attributes, and the parameterless constructor lets the deserializer build
 * instances.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.Services.SearchQuery
{
    public class SearchQueryExpression
    {
        public SearchQueryExpression() { }
        public SearchQueryExpression(string fieldName, SearchQueryFilterOperation operation, string  value, SearchQueryFieldValueType type) {
            FieldName = fieldName;
            Operation = operation;
            Value = value;
            Type = type;
        }
       [JsonPropertyName("fieldName")]
       public string FieldName { get; set; }

       [JsonPropertyName("operation")]
       public SearchQueryFilterOperation Operation { get; set; }

       /// <summary>
       /// Kept as text and parsed per value type only when filtering.
       /// </summary>
       [JsonPropertyName("value")]
       public string Value { get; set; }

       [JsonPropertyName("type")]
       public SearchQueryFieldValueType Type { get; set; }
    }

    public class SearchQueryList
    {
        [JsonPropertyName("expressions")]
        public List<SearchQueryExpression> Expressions { get; set; }
    }
}
