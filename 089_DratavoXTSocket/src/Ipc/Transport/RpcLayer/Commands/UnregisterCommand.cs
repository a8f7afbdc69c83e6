/*
 * Handles callback-unregister requests by forwarding the consumer to the request server and
 * returning its response.
 */
using Dratavo.XTSocket.Ipc.Enums;
using Dratavo.XTSocket.Ipc.Models;
using Dratavo.XTSocket.Ipc.Transport.RpcLayer.Commands.Interfaces;
using Dratavo.XTSocket.Ipc.Transport.RpcLayer.Interfaces.IRequest;

namespace Dratavo.XTSocket.Ipc.Transport.RpcLayer.Commands;

internal class UnregisterCommand: ICommand
{
    private IRequestServer _server;

    public UnregisterCommand(IRequestServer server)
    {
        _server = server;
    }

    public RequestType GetRequestType()
    {
        return RequestType.UnregisterCallback;
    }

    public async Task<XTSResponse> ExecuteAsync(string arguments, Consumer consumer)
    {
        // The argument text is ignored; only the consumer is passed to the server.
        return await _server.UnregisterCallback(consumer).ConfigureAwait(false);
    }

}
