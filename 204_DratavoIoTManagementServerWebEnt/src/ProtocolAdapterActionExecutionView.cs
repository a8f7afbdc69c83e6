using Newtonsoft.Json;
using Dratavo.IoT.ManagementServer.DataStructures;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.WebEntities
{
    /// <summary>
    /// Runs the same input action on every listed protocol adapter.
    /// </summary>
    public class ProtocolAdapterActionExecutionView
    {
        /// <summary>
        /// IDs for protocol adapter device
        /// </summary>
        [JsonProperty("protocolAdapterIds")]
        [JsonPropertyName("protocolAdapterIds")]
        public IList<int> ProtocolAdapterIds { get; set; }

        /// <summary>
        /// Input actions to be executed
        /// </summary>
        [JsonProperty("inputAction")]
        [JsonPropertyName("inputAction")]
        public BrowserInputActionView InputAction { get; set; }
    }
}
