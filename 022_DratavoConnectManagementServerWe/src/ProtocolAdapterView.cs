/*
 * Flattens a ProtocolAdapter into a JSON view for web clients, adding values the caller supplies
 * separately: protocol names, protocol status, instance count and update status. The parameterless
 * constructor leaves every property at its default so a deserializer can create an instance and
 * fill it from JSON. The other constructor copies the adapter's fields one by one. ComponentType
 * is written as its enum member name by both serializers, while the other enum properties follow
 * whatever enum handling the serializer settings give.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.Common.Json;
using JsonIncludeAttribute = System.Text.Json.Serialization.JsonIncludeAttribute;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class ProtocolAdapterView
    {
        public ProtocolAdapterView()
        {
        }
        /// <summary>
        /// Both protocolAdapter and protocolNames must be non-null: the adapter is dereferenced
        /// directly, and the List copy constructor throws on a null source. RuntimeIdentifier is
        /// the only member read through a null-conditional.
        /// </summary>
        public ProtocolAdapterView(ProtocolAdapter protocolAdapter, List<string> protocolNames, ProtocolStatus status, int instanceCount, ProtocolAdapterUpdateStatus protocolAdapterUpdateStatus)
        {
            Id = protocolAdapter.Id;
            IsConnected = protocolAdapter.IsConnected;
            Name = protocolAdapter.Name;
            Address = protocolAdapter.Address;
            // Copying into a new list keeps later changes to the caller's list from showing in the
            // view, and the reverse.
            ProtocolNamesList = new List<string>(protocolNames);
            ComponentType = protocolAdapter.ComponentType;
            ClusterState = protocolAdapter.ClusterState;
            ClusterProtocolAdapterId = protocolAdapter.ClusterProtocolAdapterId;
            ClusterRole = protocolAdapter.ClusterRole;
            Status = status;
            InstanceCount = instanceCount;
            Version = protocolAdapter.Version;
            ProtocolAdapterUpdateStatus = protocolAdapterUpdateStatus;
            // This constructor always leaves the action ids empty, so any ids must be assigned
            // after construction.
            ProtocolAdapterLevelActionIds = [];
            WebhookReceiverAddress = protocolAdapter.WebhookReceiverAddress;
            // Stores the identifier's Value, or null when the adapter has no runtime identifier.
            RuntimeIdentifier = protocolAdapter.RuntimeIdentifier?.Value;
            Purpose = protocolAdapter.Purpose;
        }

        [JsonProperty("id")]
        [JsonPropertyName("id")]
        public int Id { get; set; }

        [JsonProperty("isConnected")]
        [JsonPropertyName("isConnected")]
        public bool IsConnected { get; set; }

        [JsonProperty("address")]
        [JsonPropertyName("address")]
        public string Address { get; set; }

        [JsonProperty("name")]
        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonProperty("protocolNamesList")]
        [JsonPropertyName("protocolNamesList")]
        public List<string> ProtocolNamesList { get; set; }

        /// <summary>
        /// Each serializer reads only its own converter attribute, so both are needed for the enum
        /// to appear as its member name rather than its number in either output.
        /// </summary>
        [JsonProperty("componentType")]
        [JsonPropertyName("componentType")]
        [JsonConverter(typeof(StringEnumConverter))]
        [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
        public ComponentType ComponentType { get; set; }

        [JsonProperty("clusterRole")]
        [JsonPropertyName("clusterRole")]
        public ProtocolAdapterClusterRole ClusterRole { get; set; }

        [JsonProperty("clusterState")]
        [JsonPropertyName("clusterState")]
        public ProtocolAdapterClusterState ClusterState { get; set; }

        [JsonProperty("clusterProtocolAdapterId")]
        [JsonPropertyName("clusterProtocolAdapterId")]
        public int? ClusterProtocolAdapterId { get; set; }

        [JsonProperty("instanceCount")]
        [JsonPropertyName("instanceCount")]
        public int InstanceCount { get; set; }

        [JsonProperty("status")]
        [JsonPropertyName("status")]
        public ProtocolStatus Status { get; set; }

        [JsonProperty("version")]
        [JsonPropertyName("version")]
        public string Version { get; set; }

        [JsonProperty("protocolAdapterUpdateStatus")]
        [JsonPropertyName("protocolAdapterUpdateStatus")]
        public ProtocolAdapterUpdateStatus ProtocolAdapterUpdateStatus { get; set; }

        [JsonProperty("protocolAdapterLevelActionIds")]
        [JsonPropertyName("protocolAdapterLevelActionIds")]
        public string[] ProtocolAdapterLevelActionIds { get; set; }

        [JsonProperty("webhookReceiverAddress")]
        [JsonPropertyName("webhookReceiverAddress")]
        public string WebhookReceiverAddress { get; set; }

        [JsonProperty("runtimeIdentifier")]
        [JsonPropertyName("runtimeIdentifier")]
        public string RuntimeIdentifier { get; set; }

        [JsonProperty("purpose")]
        [JsonPropertyName("purpose")]
        public ProtocolAdapterPurpose Purpose { get; set; }
    }
}
