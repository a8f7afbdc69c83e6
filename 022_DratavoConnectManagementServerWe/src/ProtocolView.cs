/*
 * Exposes only the id and the name of a ProtocolDefinition to web clients. The empty constructor
 * serves deserialization, and the other copies these two values and throws if the definition is
 * null.
 */
using Newtonsoft.Json;
using JsonIncludeAttribute = System.Text.Json.Serialization.JsonIncludeAttribute;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class ProtocolView
    {
        public ProtocolView()
        {
        }

        public ProtocolView(ProtocolDefinition protocol)
        {
            Id = protocol.Id;
            Name = protocol.Name;
        }

        [JsonProperty("id")]
        [JsonPropertyName("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        [JsonPropertyName("name")]
        public string Name { get; set; }
    }
}
