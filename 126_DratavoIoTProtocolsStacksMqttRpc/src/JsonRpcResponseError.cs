using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

using Dratavo.IoT.Protocols.Stacks.MqttRpc.Utilities;

namespace Dratavo.IoT.Protocols.Stacks.MqttRpc
{
    /// <summary>
    /// Error object of a JSON-RPC response, carrying a numeric code, an optional message and
    /// optional structured details.
    /// </summary>
    public class JsonRpcResponseError
    {
        /// <summary>
        /// Standard constructor used by JSON deserializer.
        /// </summary>
        [JsonConstructor]
        public JsonRpcResponseError()
        { }

        /// <summary>
        /// Standard constructor used to compose the JSON-RPC call.
        /// </summary>
        /// <param name="code">The mandatory error code <see cref="JsonRpcErrorCode"/>.</param>
        /// <param name="message">Short error message.</param>
        /// <param name="data">Optional error-dependent details.</param>
        public JsonRpcResponseError(JsonRpcErrorCode code, [AllowNull] string message, JsonNode? data = null) : this((int)code, message, data)
        { }

        /// <summary>
        /// Standard constructor used to compose the JSON-RPC call.
        /// </summary>
        /// <param name="code">The mandatory error code.</param>
        /// <param name="message">Short error message.</param>
        /// <param name="data">Optional error-dependent details.</param>
        public JsonRpcResponseError(int code, [AllowNull] string message, JsonNode? data = null)
        {
            // Code is kept as a plain int, so values outside JsonRpcErrorCode survive a round trip
            // unchanged.
            Code = code;
            Message = message;
            Data = data;
        }

        /// <summary>
        /// Property names are capitalized explicitly so the wire names do not depend on the
        /// serializer naming policy.
        /// </summary>
        [JsonPropertyName("Code")]
        public int Code { get; set; }

        [JsonPropertyName("Message")]
        public string? Message { get; set; }

        [JsonPropertyName("Data")]
        public JsonNode? Data { get; set; }
    }
}
