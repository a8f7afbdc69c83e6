/*
 * Builds the error object placed in a JSON-RPC response from a numeric code, a message and
 * optional extra data.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dratavo.IoT.Protocols.Stacks.MqttRpc.Utilities
{
    /// <summary>
    /// Property names carry explicit keys, so they are written as
    /// "code", "message" and "data".
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class JsonRpcResponseError
    {
        #region Properties

        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("data")]
        public JToken Data { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Json.NET uses this empty constructor when reading an error and then fills the
        /// properties.
        /// </summary>
        [JsonConstructor]
        public JsonRpcResponseError() { }

        /// <summary>
        /// Casts the enum to its int value and forwards to the int overload, so
        /// JsonRpcErrorCode.MethodNotFound is stored as -32601.
        /// </summary>
        public JsonRpcResponseError(JsonRpcErrorCode code, string message, JToken data = null) : this((int)code, message, data) { }

        public JsonRpcResponseError(int code, string message, JToken data = null) {
            Code = code;
            Message = message;
            Data = data;
        }

        #endregion
    }
}
