/*
 * Request body naming, by id, the protocol instances together with one BrowserInputActionView;
 * both properties use the same JSON names for Newtonsoft.Json and System.Text.Json.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class ProtocolInstanceActionExecutionView
    {
        [JsonProperty("protocolInstanceIds")]
        [JsonPropertyName("protocolInstanceIds")]
        public IList<int> ProtocolInstanceIds { get; set; }

        [JsonProperty("inputAction")]
        [JsonPropertyName("inputAction")]
        public BrowserInputActionView InputAction { get; set; }
    }
}
