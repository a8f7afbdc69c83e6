/*
 * Holds a single integer, protocolAdapterSourceId, under the same JSON name for both serializers.
 */
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class ClusterBuildView
    {
        [JsonProperty("protocolAdapterSourceId")]
        [JsonPropertyName("protocolAdapterSourceId")]
        public int ProtocolAdapterSourceId { get; set; }
    }
}
