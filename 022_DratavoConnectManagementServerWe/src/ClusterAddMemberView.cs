/*
 * Holds one internal id, serialized as internalId by both JSON libraries.
 */
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class ClusterAddMemberView
    {
        [JsonProperty("internalId")]
        [JsonPropertyName("internalId")]
        public string InternalId { get; set; }
    }
}
