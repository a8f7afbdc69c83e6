using Dratavo.XTSocket.Ipc.Enums;
using Dratavo.XTSocket.Ipc.Models;
using Dratavo.XTSocket.Ipc.Transport.RpcLayer.Commands.Interfaces;
using Dratavo.XTSocket.Ipc.Transport.RpcLayer.Interfaces.IRequest;

namespace Dratavo.XTSocket.Ipc.Transport.RpcLayer.Commands;

/// <summary>
///     Represents a command to send a message.
/// </summary>
/// <param name="server">The server to invoke the valuation on.</param>
internal class MessageCommand(IRequestServer server) : ICommand
{
    /// <inheritdoc/>
    public RequestType GetRequestType()
    {
        return RequestType.Message;
    }

    /// <inheritdoc />
    public async Task<XTSResponse?> ExecuteAsync(string? arguments, Consumer consumer)
    {
        // Null arguments skip the server call and return no response; an empty string is still
        // sent on.
        XTSResponse? response = null;

        if (arguments is not null)
        {
            // The raw argument text goes to the server unparsed, with no deserialization step.
            response = await server.SendMessage(arguments, consumer).ConfigureAwait(false);
        }

        return response;
    }
}
