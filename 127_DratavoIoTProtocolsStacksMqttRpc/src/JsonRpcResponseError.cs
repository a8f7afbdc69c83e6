using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dratavo.IoT.Protocols.Stacks.MqttRpc.Utilities
{
    /// <summary>
    /// Property names carry no explicit key, so the default Newtonsoft naming writes them as
    /// "Code", "Message" and "Data".
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class JsonRpcResponseError
    {
        #region Properties

        [JsonProperty]
        public int Code { get; set; }

        [JsonProperty]
        public string Message { get; set; }

        [JsonProperty]
        public JToken Data { get; set; }

        #endregion

        #region Constructors

        [JsonConstructor]
        public JsonRpcResponseError() { }

        /// <summary>
        /// Casts the enum to its integer value, for example InvalidParams becomes -32602.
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
