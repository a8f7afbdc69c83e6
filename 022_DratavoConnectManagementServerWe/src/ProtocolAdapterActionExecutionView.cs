using System.Collections.Generic;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class ProtocolAdapterActionExecutionView
    {
        /// <summary>
        /// A missing protocolAdapterIds leaves the list null, not empty.
        /// </summary>
        [JsonProperty("protocolAdapterIds")]
        [JsonPropertyName("protocolAdapterIds")]
        public IList<int> ProtocolAdapterIds { get; set; }

        [JsonProperty("inputAction")]
        [JsonPropertyName("inputAction")]
        public BrowserInputActionView InputAction { get; set; }
    }
}
