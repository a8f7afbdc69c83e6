using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities
{
    /// <summary>
    /// Class for holding a stored property value.
    /// </summary>
    public class GroupMappingProperty
    {
        /// <summary>
        /// Create a stored property value.
        /// </summary>
        public GroupMappingProperty()
        {

        }

        /// <summary>
        /// Create a stored property value.
        /// </summary>
        public GroupMappingProperty(int storedPropertyDbId, string storedPropertyId, string name, string value)
        {
            // Both the numeric database id and the string id are kept, so lookups may use either.
            StoredPropertyDbId = storedPropertyDbId;
            StoredPropertyName = name;
            Value = value;
            StoredPropertyIdString = storedPropertyId;
        }


        /// <summary>
        /// The ID of the stored property
        /// </summary>
        [JsonPropertyName("storedPropertyDbId")]
        [JsonProperty("storedPropertyDbId")]
        public int StoredPropertyDbId { get; set; }

        /// <summary>
        /// The id of the stored property
        /// </summary>
        [JsonPropertyName("storedPropertyIdString")]
        [JsonProperty("storedPropertyIdString")]
        public string StoredPropertyIdString { get; set; }

        /// <summary>
        /// For range value
        /// </summary>
        [JsonPropertyName("value")]
        [JsonProperty("value")]
        public string Value { get; set; }

        /// <summary>
        /// The name of the stored property
        /// </summary>
        [JsonPropertyName("storedPropertyName")]
        [JsonProperty("storedPropertyName")]
        public string StoredPropertyName { get; set; }
    }
}
