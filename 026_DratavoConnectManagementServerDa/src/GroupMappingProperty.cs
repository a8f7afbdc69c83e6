/*
 * Serializable value of one stored property inside a group mapping; each property carries the same
 * camelCase name for both System.Text.Json and Newtonsoft.Json, so either serializer reads and
 * writes the same JSON.
 */
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.DataStructures
{
    public class GroupMappingProperty
    {
        public GroupMappingProperty()
        {
            // Deserializing constructor
        }

        /// <summary>
        /// The parameter order differs from the assignment order: storedPropertyId fills
        /// StoredPropertyIdString and name fills StoredPropertyName, so positional callers must
        /// follow the parameter list.
        /// </summary>
        public GroupMappingProperty(int storedPropertyDbId, string storedPropertyId, string name, string value)
        {
            StoredPropertyDbId = storedPropertyDbId;
            StoredPropertyName = name;
            Value = value;
            StoredPropertyIdString = storedPropertyId;
        }

        [JsonPropertyName("storedPropertyDbId")]
        [global::Newtonsoft.Json.JsonProperty("storedPropertyDbId")]
        public int StoredPropertyDbId { get; set; }

        [JsonPropertyName("storedPropertyIdString")]
        [global::Newtonsoft.Json.JsonProperty("storedPropertyIdString")]
        public string StoredPropertyIdString { get; set; }

        [JsonPropertyName("value")]
        [global::Newtonsoft.Json.JsonProperty("value")]
        public string Value { get; set; }

        [JsonPropertyName("storedPropertyName")]
        [global::Newtonsoft.Json.JsonProperty("storedPropertyName")]
        public string StoredPropertyName { get; set; }
    }
}
