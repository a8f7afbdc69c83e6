/*
 * Pairs one protocol definition's id and name with a caller-supplied list of adapter lookup views
 * and a protocol instance count, ready for JSON output through either serializer.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities.ProtocolEntities
{
    using DataStructures.SystemComponentEntities;
    using Newtonsoft.Json;
    using System.Text.Json.Serialization;
    using System.Collections.Generic;

    public class ProtocolAndAdapterInfoView
    {
        /// <summary>
        /// Empty constructor for deserializers; ProtocolAdapterInfo stays null until it is set.
        /// </summary>
        public ProtocolAndAdapterInfoView()
        {
        }

        public ProtocolAndAdapterInfoView(ProtocolDefinition protocol, List<ProtocolAdapterLookupView> protocolAdapters, int piCount)
        {
            Id = protocol.Id;
            Name = protocol.Name;
            // Copies the caller's list into a new one, so later changes to that list do not show
            // here; a null list throws ArgumentNullException.
            ProtocolAdapterInfo = new List<ProtocolAdapterLookupView>(protocolAdapters);
            ProtocolInstanceCount = piCount;
        }

        [JsonProperty("id")]
        [System.Text.Json.Serialization.JsonPropertyName("id")]
        public  int Id { get; set; }

        [JsonProperty("name")]
        [System.Text.Json.Serialization.JsonPropertyName("name")]
        public  string Name { get; set; }

        [JsonProperty("protocolInstanceCount")]
        [System.Text.Json.Serialization.JsonPropertyName("protocolInstanceCount")]
        public int ProtocolInstanceCount { get; set; }

        [JsonProperty("protocolAdapterInfo")]
        [System.Text.Json.Serialization.JsonPropertyName("protocolAdapterInfo")]
        public List<ProtocolAdapterLookupView> ProtocolAdapterInfo { get; set; }
    }
}
