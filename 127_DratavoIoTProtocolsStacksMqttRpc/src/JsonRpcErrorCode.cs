/*
 * Lists JSON-RPC error codes as int values, all negative and inside the -32768 to -32000 range
 * that JSON-RPC reserves; JsonRpcResponseError casts them to int for its "code" field.
 */
namespace Dratavo.IoT.Protocols.Stacks.MqttRpc.Utilities
{
    public enum JsonRpcErrorCode
    {
        // JSON-RPC standard error codes
        InternalError = -32603,
        InvalidParams = -32602,
        InvalidRequest = -32600,
        MethodNotFound = -32601,
        ParseErrorNotWellFormed = -32700,
        ParseErrorUnsupportedEncoding = -32701,
        ParseErrorInvalidEncodingCharacter = -32702,

        UnhandledClrException = -32010,

        ApplicationError = -32500,
        SystemError = -32400,
        TransportError = -32300
    };
}
