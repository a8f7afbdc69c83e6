/*
 * Request body that identifies one protocol instance by its string id and the browser input action
 * to run on it.
 */
using Newtonsoft.Json;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class ProtocolActionExecutionView
    {
        [JsonProperty("protocolInstanceId")]
        [JsonPropertyName("protocolInstanceId")]
        public string ProtocolInstanceId { get; set; }

        [JsonProperty("inputAction")]
        [JsonPropertyName("inputAction")]
        public BrowserInputActionView InputAction { get; set; }
    }
}
