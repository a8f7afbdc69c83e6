/*
 * Named-pipe server mirror of the Ipc operations. Each takes the raw RequestMsg and returns the
 * same response types as the client contract.
 */
using Dratavo.XTSocket.Ipc.mechanisms.NamedPipe.models;
using Dratavo.XTSocket.Ipc.models;

namespace Dratavo.XTSocket.Ipc.mechanisms.NamedPipe.interfaces;

internal interface IpcServer
{
    XTSResponse GetSchema(RequestMsg request);
    XTSResponse Subscribe(RequestMsg request);
    XTSResponse GetInfo(RequestMsg request);
    XTSResponse Init(RequestMsg request);
    XTSResponse RegisterCallBack(RequestMsg request);
    Dictionary<string, XTSResponse> RequestData(RequestMsg request);
    XTSResponse UnregisterCallBack(RequestMsg request);
    XTSResponse IsValidationEnabled(RequestMsg request);
    XTSResponse GetSocketVersion(RequestMsg request);
}
