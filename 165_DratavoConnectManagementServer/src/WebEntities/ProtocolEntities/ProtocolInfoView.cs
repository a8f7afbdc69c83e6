namespace Dratavo.Connect.ManagementServer.WebEntities.ProtocolEntities
{
    using DataStructures.SystemComponentEntities;
    using Newtonsoft.Json;
    using System.Text.Json.Serialization;
    using System.Collections.Generic;

    /// <summary>
    /// A protocol with every adapter that serves it and, per adapter, its instances.
    /// </summary>
    public class ProtocolInfoView
    {
        public ProtocolInfoView()
        {
        }

        /// <summary>
        /// Keeps the given list reference, so later changes to that list show in the view.
        /// </summary>
        public ProtocolInfoView(ProtocolDefinition protocol, List<ProtocolAdapterInfoView> protocolAdapters)
        {
            Id = protocol.Id;
            Name = protocol.Name;
            ProtocolAdapterInfo = protocolAdapters;
        }

        /// <summary>
        /// Both Newtonsoft and System.Text.Json attributes give the same camelCase names whichever
        /// serializer runs.
        /// </summary>
        [JsonProperty("id")]
        [System.Text.Json.Serialization.JsonPropertyName("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        [System.Text.Json.Serialization.JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonProperty("protocolAdapterInfo")]
        [System.Text.Json.Serialization.JsonPropertyName("protocolAdapterInfo")]
        public List<ProtocolAdapterInfoView> ProtocolAdapterInfo { get; set; }
    }
}
