/*
 * Names of the Ipc operations, each spelled exactly like the matching member of the Ipc interface,
 * for use where a call is identified by name.
 */
namespace Dratavo.XTSocket.Ipc.constants;

internal static class IpcMethodNames
{
    public const string GET_SCHEMA = "GetSchema";
    public const string SUBSCRIBE = "Subscribe";
    public const string INIT = "Init";
    public const string GET_INFO = "GetInfo";
    public const string REQUEST_DATA = "RequestData";
    public const string REGISTER_CALLBACK = "RegisterCallBack";
    public const string UNREGISTER_CALLBACK = "UnregisterCallBack";
    public const string IS_VALIDATION_ENABLED = "IsValidationEnabled";
    public const string GET_SOCKET_VERSION = "GetSocketVersion";
}
