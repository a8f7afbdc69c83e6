using System.Collections.Generic;
using Newtonsoft.Json;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    /// <summary>
    /// Request body that targets a list of protocol adapters by integer id with a single browser
    /// input action. Compare the single-instance ProtocolActionExecutionView.
    /// </summary>
    public class ProtocolAdapterActionExecutionView
    {
        [JsonProperty("protocolAdapterIds")]
        [JsonPropertyName("protocolAdapterIds")]
        public IList<int> ProtocolAdapterIds { get; set; }

        [JsonProperty("inputAction")]
        [JsonPropertyName("inputAction")]
        public BrowserInputActionView InputAction { get; set; }
    }
}
