/*
 * Named-pipe client contract: send a request message and wait for its response.
 */
using Dratavo.XTSocket.Ipc.mechanisms.NamedPipe.models;

namespace Dratavo.XTSocket.Ipc.mechanisms.NamedPipe.interfaces;

internal interface IpcClient
{
    ResponseMsg SendAndWait(RequestMsg msg);
}
