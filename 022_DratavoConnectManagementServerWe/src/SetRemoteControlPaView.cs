/*
 * Request body carrying a single int id, named "remoteControlPaId" for both serializers.
 */
using Newtonsoft.Json;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace Dratavo.Connect.ManagementServer.WebEntities;

public class SetRemoteControlPaView
{
    [JsonProperty("remoteControlPaId")]
    [JsonPropertyName("remoteControlPaId")]
    public int RemoteControlPaId { get; set; }
}
