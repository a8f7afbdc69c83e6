/*
 * Flat view of a protocol adapter and its cluster details, built from a ProtocolAdapter plus a
 * separately supplied status. Newtonsoft.Json and System.Text.Json both serialize it under the
 * same camelCase names.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities.ProtocolEntities
{
    using Common;
    using Common.Clusterization;
    using DataStructures.SystemComponentEntities;
    using Newtonsoft.Json;
    using System.Text.Json.Serialization;

    public class ProtocolAdapterLookupView
    {
        /// <summary>
        /// The parameterless constructor leaves every property at its default, so deserializers can
        /// create the object and fill it through the setters.
        /// </summary>
        public ProtocolAdapterLookupView()
        {
        }

        /// <summary>
        /// Status comes from the caller, not from the adapter; every other value is copied from the
        /// adapter property of the same name.
        /// </summary>
        public ProtocolAdapterLookupView(ProtocolAdapter protocolAdapter, ProtocolStatus status)
        {
            Id = protocolAdapter.Id;
            Status = status;
            Name = protocolAdapter.Name;
            Address = protocolAdapter.Address;
            ClusterState = protocolAdapter.ClusterState;
            ClusterProtocolAdapterId = protocolAdapter.ClusterProtocolAdapterId;
            ClusterRole = protocolAdapter.ClusterRole;
        }

        [JsonProperty("id")]
        [System.Text.Json.Serialization.JsonPropertyName("id")]
        public int Id { get; set; }

        [JsonProperty("status")]
        [System.Text.Json.Serialization.JsonPropertyName("status")]
        public ProtocolStatus Status { get; set; }

        [JsonProperty("name")]
        [System.Text.Json.Serialization.JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonProperty("address")]
        [System.Text.Json.Serialization.JsonPropertyName("address")]
        public string Address { get; set; }

        [JsonProperty("clusterRole")]
        [System.Text.Json.Serialization.JsonPropertyName("clusterRole")]
        public ProtocolAdapterClusterRole ClusterRole { get; set; }

        [JsonProperty("clusterState")]
        [System.Text.Json.Serialization.JsonPropertyName("clusterState")]
        public ProtocolAdapterClusterState ClusterState { get; set; }

        /// <summary>
        /// Nullable, so a missing cluster protocol adapter id is serialized as JSON null.
        /// </summary>
        [JsonProperty("clusterProtocolAdapterId")]
        [System.Text.Json.Serialization.JsonPropertyName("clusterProtocolAdapterId")]
        public int? ClusterProtocolAdapterId { get; set; }
    }
}
