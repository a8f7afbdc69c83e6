/*
 * A request body that applies one browser input action to a list of protocol instances, named by
 * their ids.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using SystemText = System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.WebEntities
{
    public class ProtocolInstanceActionExecutionView
    {
        /// <summary>
        /// Declared as IList&lt;int&gt;; both serializers fill it with a List&lt;int&gt; when they
        /// read JSON.
        /// </summary>
        [JsonProperty("protocolInstanceIds")]
        [SystemText.JsonPropertyName("protocolInstanceIds")]
        public IList<int> ProtocolInstanceIds { get; set; }

        [JsonProperty("inputAction")]
        [SystemText.JsonPropertyName("inputAction")]
        public BrowserInputActionView InputAction { get; set; }
    }
}
