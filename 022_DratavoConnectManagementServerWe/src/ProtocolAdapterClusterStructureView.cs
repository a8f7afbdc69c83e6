using System.Collections.Generic;
using Newtonsoft.Json;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    /// <summary>
    /// Cluster information, which couples a Protocol Adapter to the list of Protocol Adapters ids that it reports it belongs to. Returned by MEP/PA http/query.
    /// </summary>
    public class ProtocolAdapterClusterStructureView
    {
        /// <summary>
        /// The key "ProtocolAdapter" is PascalCase while "clusterMembers" is camelCase, and both
        /// spellings must match the JSON.
        /// </summary>
        [JsonProperty("ProtocolAdapter")]
        [JsonPropertyName("ProtocolAdapter")]
        public ProtocolAdapterView ProtocolAdapter { get; set; }

        [JsonProperty("clusterMembers")]
        [JsonPropertyName("clusterMembers")]
        public List<ProtocolAdapterView> ClusterMembers { get; set; }
    }
}
