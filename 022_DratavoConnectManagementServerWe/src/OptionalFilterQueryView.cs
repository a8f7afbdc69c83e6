using Newtonsoft.Json;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    /// <summary>
    /// Used for deserialising JSON string into query filter properties when exporting database as a file
    /// </summary>
    public class OptionalFilterQueryView
    {        
        /// <summary>
        /// Every member is optional: keys missing from the JSON leave the value null, and
        /// Properties stays null rather than empty.
        /// </summary>
        [JsonProperty("ruleId")]
        [JsonPropertyName("ruleId")]
        public int? RuleId { get; set; }

        [JsonProperty("startTime")]
        [JsonPropertyName("startTime")]
        public DateTimeOffset? StartTime { get; set; }

        [JsonProperty("endTime")]
        [JsonPropertyName("endTime")]
        public DateTimeOffset? EndTime { get; set; }
        
        [JsonProperty("properties")]
        [JsonPropertyName("properties")]
        public PropertyQueryView[] Properties { get; set; }

    }
}
