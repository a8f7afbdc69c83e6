/*
 * Shapes a protocol adapter for the web API. It copies identity, connection, address, cluster and
 * version fields from a ProtocolAdapter record and takes the protocol names, status, instance
 * count and update status from the caller. Each property has matching camelCase names for
 * Newtonsoft.Json and System.Text.Json. Only ComponentType has a string-enum converter attached.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Clusterization;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using System.Collections.Generic;
using SystemJson = System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.WebEntities
{
    public class ProtocolAdapterView
    {
        /// <summary>
        /// Lets both JSON libraries create an instance when they read a request body.
        /// </summary>
        public ProtocolAdapterView()
        {
        }

        /// <summary>
        /// protocolAdapter and protocolNames must not be null: the first is read directly, and the
        /// spread below enumerates the second.
        /// </summary>
        public ProtocolAdapterView(
            ProtocolAdapter protocolAdapter,
            List<string> protocolNames,
            ProtocolStatus status,
            int instanceCount,
            ProtocolAdapterUpdateStatus protocolAdapterUpdateStatus)
        {
            Id = protocolAdapter.Id;
            IsConnected = protocolAdapter.IsConnected;
            Name = protocolAdapter.Name;
            Address = protocolAdapter.Address;
            // The spread copies the names into a new list, so later changes to the caller's list
            // do not reach the view.
            ProtocolNamesList = [.. protocolNames];
            ComponentType = protocolAdapter.ComponentType;
            ClusterState = protocolAdapter.ClusterState;
            ClusterProtocolAdapterId = protocolAdapter.ClusterProtocolAdapterId;
            ClusterRole = protocolAdapter.ClusterRole;
            Status = status;
            InstanceCount = instanceCount;
            Version = protocolAdapter.Version;
            ProtocolAdapterUpdateStatus = protocolAdapterUpdateStatus;
            // Starts as an empty array rather than null, so a new view serializes "[]"; nothing
            // taken from the adapter fills it here.
            ProtocolAdapterLevelActionIds = [];
            WebhookReceiverAddress = protocolAdapter.WebhookReceiverAddress;
        }

        [JsonProperty("id")]
        [SystemJson.JsonPropertyName("id")]
        public int Id { get; set; }

        [JsonProperty("isConnected")]
        [SystemJson.JsonPropertyName("isConnected")]
        public bool IsConnected { get; set; }

        [JsonProperty("address")]
        [SystemJson.JsonPropertyName("address")]
        public string Address { get; set; }

        [JsonProperty("name")]
        [SystemJson.JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonProperty("protocolNamesList")]
        [SystemJson.JsonPropertyName("protocolNamesList")]
        public List<string> ProtocolNamesList { get; set; }

        /// <summary>
        /// Converters on both serializers write and read the enum by member name, so the JSON holds
        /// a string such as the member's name instead of its numeric value.
        /// </summary>
        [JsonProperty("componentType"), JsonConverter(typeof(StringEnumConverter))]
        [SystemJson.JsonPropertyName("componentType"), SystemJson.JsonConverter(typeof(SystemJson.JsonStringEnumConverter))]
        public ComponentType ComponentType { get; set; }

        /// <summary>
        /// The enums here and below have no converter attribute, so they follow each serializer's
        /// own settings, which by default write the underlying number.
        /// </summary>
        [JsonProperty("clusterRole")]
        [SystemJson.JsonPropertyName("clusterRole")]
        public ProtocolAdapterClusterRole ClusterRole { get; set; }

        [JsonProperty("clusterState")]
        [SystemJson.JsonPropertyName("clusterState")]
        public ProtocolAdapterClusterState ClusterState { get; set; }

        /// <summary>
        /// Nullable, so an adapter with no cluster id serializes as null rather than 0.
        /// </summary>
        [JsonProperty("clusterProtocolAdapterId")]
        [SystemJson.JsonPropertyName("clusterProtocolAdapterId")]
        public int? ClusterProtocolAdapterId { get; set; }

        /// <summary>
        /// Passed in by the caller and not read from the adapter record.
        /// </summary>
        [JsonProperty("instanceCount")]
        [SystemJson.JsonPropertyName("instanceCount")]
        public int InstanceCount { get; set; }

        [JsonProperty("status")]
        [SystemJson.JsonPropertyName("status")]
        public ProtocolStatus Status { get; set; }

        [JsonProperty("version")]
        [SystemJson.JsonPropertyName("version")]
        public string Version { get; set; }

        [JsonProperty("protocolAdapterUpdateStatus")]
        [SystemJson.JsonPropertyName("protocolAdapterUpdateStatus")]
        public ProtocolAdapterUpdateStatus ProtocolAdapterUpdateStatus { get; set; }

        [JsonProperty("protocolAdapterLevelActionIds")]
        [SystemJson.JsonPropertyName("protocolAdapterLevelActionIds")]
        public string[] ProtocolAdapterLevelActionIds { get; set; }

        [JsonProperty("webhookReceiverAddress")]
        [SystemJson.JsonPropertyName("webhookReceiverAddress")]
        public string WebhookReceiverAddress { get; set; }
    }
}
