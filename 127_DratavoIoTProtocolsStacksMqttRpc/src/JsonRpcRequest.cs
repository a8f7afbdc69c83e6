/*
 * Describes an outgoing JSON-RPC call whose id, method name and parameters are all set through the
 * constructor and written under "id", "method" and "params".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dratavo.IoT.Protocols.Stacks.MqttRpc.Utilities
{
    public class JsonRpcRequest : JsonRpcMessage
    {
        #region Properties

        /// <summary>
        /// Default value handling drops an id of 0 from the JSON, so such a request goes out with
        /// no "id" member at all.
        /// </summary>
        [JsonProperty(PropertyName = "id", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public uint Id { get; set; }

        [JsonProperty(PropertyName = "method")]
        public string Method { get; set; }

        [JsonProperty(PropertyName = "params", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public JToken Parameters { get; set; }

        #endregion

        #region Constructors

        public JsonRpcRequest(uint id, string method, JToken parameters) {
            Id = id;
            Method = method;
            Parameters = parameters;
        }

        #endregion
    }
}
