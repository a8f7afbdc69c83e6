using Newtonsoft.Json;
using Dratavo.IoT.ManagementServer.DataStructures;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.WebEntities
{
    /// <summary>
    /// Runs one input action against a single protocol instance.
    /// </summary>
    public class ProtocolActionExecutionView
    {
        /// <summary>
        /// IDs for protocol instance
        /// </summary>
        [JsonProperty("protocolInstanceId")]
        [JsonPropertyName("protocolInstanceId")]
        public string ProtocolInstanceId { get; set; }

        /// <summary>
        /// Input actions to be executed
        /// </summary>
        [JsonProperty("inputAction")]
        [JsonPropertyName("inputAction")]
        public BrowserInputActionView InputAction { get; set; }
    }
}
