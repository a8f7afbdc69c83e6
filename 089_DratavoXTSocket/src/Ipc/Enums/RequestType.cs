/*
 * RPC request kinds. Members take implicit values 0–11 in declaration order, so GetSchema is 0 and
 * Message is 11, and inserting a member shifts every later value.
 */
namespace Dratavo.XTSocket.Ipc.Enums
{
    /// <summary>
    /// RPC Request Types
    /// </summary>
    public enum RequestType
    {
        GetSchema,
        Subscribe,
        GetInfo,
        RequestData,
        UnregisterCallback,
        Init,
        ConnectAck,
        DisconnectAck,
        IsValidationEnabled,
        GetSocketVersion,
        GetMetadata,
        Message
    }
}
