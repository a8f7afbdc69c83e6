/*
 * Carries a JSON-RPC reply that echoes the request id and holds a result or an error object, each
 * written only when it is not null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dratavo.IoT.Protocols.Stacks.MqttRpc.Utilities
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JsonRpcResponse : JsonRpcMessage
    {
        #region Properties

        /// <summary>
        /// Unlike the request id, this one has no default handling, so an id of 0 is still written.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public uint Id { get; set; }

        [JsonProperty(PropertyName = "error", NullValueHandling = NullValueHandling.Ignore)]
        public JsonRpcResponseError Error { get; set; }

        [JsonProperty(PropertyName = "result", NullValueHandling = NullValueHandling.Ignore)]
        public JToken Result { get; set; }

        #endregion

        #region Constructors

        public JsonRpcResponse(uint id, JToken result, JsonRpcResponseError error) {
            Id = id;
            Result = result;
            Error = error;
        }

        #endregion
    }
}
