/*
 * A request body that carries a single integer id in remoteControlPaId.
 */
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.WebEntities
{
    public class SetRemoteControlPaView
    {
        [JsonProperty("remoteControlPaId")]
        [JsonPropertyName("remoteControlPaId")]
        public int RemoteControlPaId { get; set; }
    }
}
