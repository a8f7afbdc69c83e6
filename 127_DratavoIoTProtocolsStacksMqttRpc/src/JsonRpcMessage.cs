/*
 * Base for JSON-RPC messages: only opted-in properties are serialized, and the internal
 * constructor stamps every derived message with "jsonrpc": "2.0".
 */
using Newtonsoft.Json;

namespace Dratavo.IoT.Protocols.Stacks.MqttRpc.Utilities
{
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class JsonRpcMessage
    {
        #region Properties

        [JsonProperty(PropertyName = "jsonrpc")]
        public string Version { get; set; }

        #endregion

        #region Constructors

        internal JsonRpcMessage() {
            Version = "2.0";
        }

        #endregion
    }
}
