using System.Text.Json.Nodes;
using Newtonsoft.Json;

namespace Dratavo.Connect.Protocols.Stacks.MqttRpc.Utilities
{
    /// <summary>
    /// MQTT RPC is, for the moment, a peculiar variation of JSON RPC.
    /// </summary>
    /// <remarks>
    /// c.f. http://www.jsonrpc.org/specification.
    /// In particular:
    /// - There seem to be only two commands used today: subscribeAll and invokeRPC.
    /// - There seem to be no actual notifications, from what I can so far see. We're expecting responses for all messages being sent to agents.
    /// - The posted messages from master do not seem to contain an id, indeed those are neither requests, notifications or responses accoding to the
    ///   json rpc specification.
    /// </remarks>
    public abstract class JsonRpcMessage
    {
        protected JsonRpcMessage()
        {
            // Every derived message gets "2.0" through this constructor, so it is written even if
            // callers never set Version.
            Version = "2.0";
        }

        /// <summary>
        /// All JSON RPC messages must contain the version.
        /// </summary>
        /// <remarks>
        /// Here it should always be 2.0
        /// </remarks>
        [System.Text.Json.Serialization.JsonPropertyName("jsonrpc")]
        [JsonProperty("jsonrpc")]
        public string Version { get; set; }
    }

    /// <summary>
    /// A subclass handling JSON RPC requests.
    /// </summary>
    public class JsonRpcRequest : JsonRpcMessage
    {
        /// <summary>
        /// There is no parameterless constructor, so deserializers must bind id, method and params
        /// by constructor parameter name.
        /// </summary>
        public JsonRpcRequest(uint id, string method, JsonNode? parameters)
        {
            // The id is unsigned, so a negative or fractional id in incoming JSON fails to
            // deserialize instead of being accepted.
            Id = id;
            Method = method;
            // A null parameters value is stored as is; whether it is written as null or left out
            // depends on the serializer settings.
            Parameters = parameters;
        }

        /// <summary>
        /// Unique ID for this request (used by a server to track / notify about its response).
        /// </summary>
        /// <remarks>
        /// This pact restricts the use of an unsigned integer for the request ID.
        /// </remarks>
        [System.Text.Json.Serialization.JsonPropertyName("id")]
        [JsonProperty("id")]
        public uint Id { get; set; }

        /// <summary>
        /// JSON RPC method name.
        /// </summary>
        /// <remarks>
        /// Please not that TPDev code will restrict the use of this variable to invokeRPC or subscribeAll.
        /// </remarks>
        [System.Text.Json.Serialization.JsonPropertyName("method")]
        [JsonProperty("method")]
        public string Method { get; set; }

        /// <summary>
        /// When present a list of provided call parameters.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("params")]
        [JsonProperty("params")]
        public JsonNode? Parameters { get; set; }

        /// <summary>
        /// Message data.
        /// </summary>
        /// <remarks>
        /// This may contain one of many inclusive fields.  Null and missing fields are allowed by class.
        /// </remarks>
        [System.Text.Json.Serialization.JsonPropertyName("data")]
        [JsonProperty("data")]
        public JsonNode? Data { get; set; }

        /// <summary>
        /// Update error code.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("ErrorCode")]
        [JsonProperty("ErrorCode")]
        public string? ErrorCode { get; set; }

        /// <summary>
        /// Update error status.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("ErrorStatus")]
        [JsonProperty("ErrorStatus")]
        public string? ErrorStatus { get; set; }
    }

    /// <summary>
    /// Covers JSON RPC responses.
    /// </summary>
    public class JsonRpcResponse : JsonRpcMessage
    {
        /// <summary>
        /// Result and error are both optional and stored as given; nothing here stops both being
        /// set or both being null.
        /// </summary>
        public JsonRpcResponse(uint id, JsonNode? result, JsonRpcResponseError? error)
        {
            Id = id;
            Result = result;
            Error = error;
        }

        /// <summary>
        /// ID of the response. Corresponds to the ID the request the response was sent for.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("id")]
        [JsonProperty("id")]
        public uint Id { get; set; }

        /// <summary>
        /// Optional error detail.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("error")]
        [JsonProperty("error")]
        public JsonRpcResponseError? Error { get; set; }

        /// <summary>
        /// Optional result data... or not.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("result")]
        [JsonProperty("result")]
        public JsonNode? Result { get; set; }
    }

    /// <summary>
    /// The body of a response indicating one error.
    /// </summary>
    public class JsonRpcResponseError
    {
        /// <summary>
        /// Both JSON libraries are pointed at this empty constructor so they fill the properties
        /// through setters rather than the overloads below.
        /// </summary>
        [System.Text.Json.Serialization.JsonConstructor]
        [JsonConstructor]
        public JsonRpcResponseError()
        {
        }

        /// <summary>
        /// Use this overload if you want to construct an error response from the defined error codes.
        /// </summary>
        /// <param name="code">Error code.</param>
        /// <param name="message">Error message.</param>
        public JsonRpcResponseError(JsonRpcErrorCode code, string message, JsonNode? data = null)
            : this((int)code, message, data)
        {
        }

        /// <summary>
        /// Use this overload if you want to construct an error response from any given error code.
        /// Caution: You must make sure your error code is outside of the range used by JSON RPC internal error codes!
        /// </summary>
        /// <param name="code">Error code.</param>
        /// <param name="message">Error message.</param>
        /// <param name="data">Optional error detail.</param>
        public JsonRpcResponseError(int code, string message, JsonNode? data = null)
        {
            // The code is stored unchecked, so a custom code can collide with a value of
            // JsonRpcErrorCode.
            Code = code;
            Message = message;
            Data = data;
        }

        /// <summary>
        /// Error code.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("Code")]
        [JsonProperty("Code")]
        public int Code { get; set; }

        /// <summary>
        /// Error message.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("Message")]
        [JsonProperty("Message")]
        public string? Message { get; set; }

        /// <summary>
        /// Optional error detail.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("Data")]
        [JsonProperty("Data")]
        public JsonNode? Data { get; set; }
    }

    /// <summary>
    /// The predefined error codes to be used with the custom Json RPC implementation used here.
    /// </summary>
    /// <remarks>
    /// The given error codes are directly taking from Json RPC prescriptions in regards to their meaning and messages.
    /// cf. https://www.jsonrpc.org/specification, section 5.1
    /// </remarks>
    public enum JsonRpcErrorCode
    {
        /// <summary>
        /// Invalid JSON was received by the server.
        /// An error occurred on the server while parsing the JSON text.
        /// </summary>
        ParseErrorNotWellFormed = -32700,

        /// <summary>
        /// Only UTF-8 encoding is currently supported.
        /// Other variations won't be accepted.
        /// </summary>
        ParseErrorUnsupportedEncoding = -32701,

        /// <summary>
        /// Occurs when the encoding contain invalid UTF-8 or the system is unable to automatically
        /// decode the details sent by the client.
        /// </summary>
        ParseErrorInvalidEncodingCharacter = -32702,

        /// <summary>
        /// The JSON sent is not a valid Request object.
        /// </summary>
        InvalidRequest = -32600,

        /// <summary>
        /// The method does not exist / is not available.
        /// </summary>
        MethodNotFound = -32601,

        /// <summary>
        /// Invalid method parameter(s).
        /// </summary>
        /// <remarks>
        /// For TPDevice that means that the request can't be successfully made if the base device API & client server API mismatch.
        /// </remarks>
        InvalidParams = -32602,

        /// <summary>
        /// Internal error that makes the MQTT RPC server unable to proceed with the call.
        /// </summary>
        InternalError = -32603,

        /// <summary>
        /// <b>FOR TP-DEVICE RESERVED USE.</b>
        /// Reserved for unhandled .NET CLR based exceptions that occur server-side.
        /// </summary>
        UnhandledClrException = -32010,

        /// <summary>
        /// <b>FOR TP-DEVICE RESERVED USE.</b>
        /// Base error value for application specific errors, for use with the JSON RPC server.
        /// </summary>
        /// <remarks>  
        /// This value is reserved for implementation-defined server,
        /// application-specific errors (internal tp-device application errors).
        /// </remarks>
        ApplicationError = -32500,

        /// <summary>
        /// <b>FOR TP-DEVICE RESERVED USE.</b>
        /// Base error value for System specific errors, for use with the JSON RPC server.
        /// </summary>
        /// <remarks>
        /// Device-specific inability to process the request
        /// (underlying failure linked to the current host system).
        /// </remarks>
        SystemError = -32400,

        /// <summary>
        /// <b>FOR TP-DEVICE RESERVED USE.</b>
        /// Base error value for transport specific errors, for use with the JSON RPC server.
        /// </summary>
        /// <remarks>
        /// Communication failure in relation to the transportation (MQTT) chosen between the RPC server and client.
        /// </remarks>
        TransportError = -32300
    }
}
