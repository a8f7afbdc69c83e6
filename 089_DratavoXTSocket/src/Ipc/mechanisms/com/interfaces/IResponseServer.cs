/*
 * Server-side sink that receives XTSResponse events in the COM mechanism.
 */
using Dratavo.XTSocket.Ipc.models;

namespace Dratavo.XTSocket.Ipc.mechanisms.com.interfaces;

internal interface IResponseServer
{
    void OnEvent(XTSResponse response);
}
