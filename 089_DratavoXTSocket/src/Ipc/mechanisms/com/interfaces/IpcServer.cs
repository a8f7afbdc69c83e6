/*
 * COM-facing server contract that mirrors Ipc, using string arguments and results in place of
 * JObject, Request lists and XTSResponse.
 */
namespace Dratavo.XTSocket.Ipc.mechanisms.com.interfaces;

public interface IpcServer
{
    string GetSchema();
    string Subscribe(List<string> values);
    string Init(string parameters);
    string GetInfo(List<string> attributes);
    Dictionary<string, string> RequestData(List<string> requests);
    string RegisterCallBack(object callback);
    string UnregisterCallBack();
    string IsValidationEnabled();
    string GetSocketVersion();
}
