/*
 * A short id-and-name projection of a ProtocolDefinition for the web API.
 */
using Newtonsoft.Json;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.WebEntities
{
    public class ProtocolView
    {
        /// <summary>
        /// Lets the JSON deserializers build an instance.
        /// </summary>
        public ProtocolView()
        {
        }

        /// <summary>
        /// protocol must not be null; only Id and Name are copied.
        /// </summary>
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
