using Newtonsoft.Json;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    /// <summary>
    /// Used for deserialising JSON string into query filter properties when exporting database as a file
    /// </summary>
    public class PropertyQueryView
    {
        [JsonProperty("propertyName")]
        [JsonPropertyName("propertyName")]
        public string PropertyName { get; set; }

        /// <summary>
        /// Max and Min stay strings here, and a missing bound stays null.
        /// </summary>
        [JsonProperty("max")]
        [JsonPropertyName("max")]
        public string Max { get; set; }

        [JsonProperty("min")]
        [JsonPropertyName("min")]
        public string Min { get; set; }
    }
}
