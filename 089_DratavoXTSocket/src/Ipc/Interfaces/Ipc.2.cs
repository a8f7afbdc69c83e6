/*
 * Client-side contract for a disposable socket session. It covers schema, subscription, init,
 * info, batched data keyed by request key, callbacks and version queries.
 */
using Newtonsoft.Json.Linq;
using Dratavo.XTSocket.Ipc.models;

namespace Dratavo.XTSocket.Ipc.interfaces;

public interface Ipc: IDisposable
{
    XTSResponse GetSchema();
    XTSResponse Subscribe(List<string> values);
    XTSResponse Init(JObject parameters);
    XTSResponse GetInfo(List<Request> attributes);
    Dictionary<string, XTSResponse> RequestData(List<Request> requests);
    XTSResponse RegisterCallBack(IResponse callback);
    XTSResponse UnregisterCallBack();
    XTSResponse IsValidationEnabled();
    XTSResponse GetSocketVersion();
}
