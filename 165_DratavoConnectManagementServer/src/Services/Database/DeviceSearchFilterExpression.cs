/*
 * Describes one device search condition in two shapes: a JSON request form naming a single field
 * with a switch to expand it with synonyms, and a server-side form that holds a list of field name
 * synonyms instead of one name.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using FieldValueType = Dratavo.Connect.ManagementServer.Services.Database.DeviceFieldValueType;

namespace Dratavo.Connect.ManagementServer.Services.Database
{
    public class DeviceSearchQueryExpression
    {
        public FieldValueType ValueType;

        public string Value;

        public DeviceFilterOperation Operation;

        /// <summary>
        /// Stands in the place of the DTO's single FieldName and its ExpandWithSynonyms switch.
        /// </summary>
        public List<string> FieldNameSynonyms;
    }

    public class DeviceSearchQueryExpressionDto
    {
        [JsonPropertyName("fieldName")]
        public string FieldName { get; set; }

        [JsonPropertyName("operation")]
        public DeviceFilterOperation Operation { get; set; }

        [JsonPropertyName("value")]
        public string Value { get; set; }

        [JsonPropertyName("type")]
        public FieldValueType Type { get; set; }

        [JsonPropertyName("expandWithSynonyms")]
        public bool ExpandWithSynonyms { get; set; }
    }
}
