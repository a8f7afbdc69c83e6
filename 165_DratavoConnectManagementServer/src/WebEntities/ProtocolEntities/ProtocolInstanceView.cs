namespace Dratavo.Connect.ManagementServer.WebEntities.ProtocolEntities
{
    using DataStructures.SystemComponentEntities;
    using Newtonsoft.Json;
    using System.Text.Json.Serialization;

    /// <summary>
    /// A protocol instance (connection) as the protocol endpoints list it.
    /// </summary>
    public class ProtocolInstanceView
    {
        /// <summary>
        /// Parameterless constructor for deserializers.
        /// </summary>
        public ProtocolInstanceView()
        {
        }

        /// <summary>
        /// IsConnected is a snapshot taken at construction and does not follow later connection
        /// changes.
        /// </summary>
        public ProtocolInstanceView(ProtocolInstance protocolInstance)
        {
            Id = protocolInstance.Id;
            Name = protocolInstance.Name;
            Address = protocolInstance.Address;
            IsConnected = protocolInstance.IsConnected;
        }

        /// <summary>
        /// Each property carries names for both JSON serializers, so the output is the same either
        /// way.
        /// </summary>
        [JsonProperty("id")]
        [System.Text.Json.Serialization.JsonPropertyName("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        [System.Text.Json.Serialization.JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonProperty("address")]
        [System.Text.Json.Serialization.JsonPropertyName("address")]
        public string Address { get; set; }

        [JsonProperty("isConnected")]
        [System.Text.Json.Serialization.JsonPropertyName("isConnected")]
        public bool IsConnected { get; set; }
    }
}
