using Dratavo.XTSocket.Ipc.Enums;
using Dratavo.XTSocket.Ipc.Models;
using Dratavo.XTSocket.Ipc.Transport.RpcLayer.Commands.Interfaces;
using Dratavo.XTSocket.Ipc.Transport.RpcLayer.Interfaces.IRequest;

namespace Dratavo.XTSocket.Ipc.Transport.RpcLayer.Commands;

/// <summary>
///     Represents a command to return if the server must validate single packet commands.
/// </summary>
/// <param name="server">The server to invoke the valuation on.</param>
internal class IsValidationEnabledCommand(IRequestServer server) : ICommand
{
    /// <inheritdoc/>
    public RequestType GetRequestType()
    {
        // This kind takes no arguments, so any text the caller sends is ignored.
        return RequestType.IsValidationEnabled;
    }

    /// <inheritdoc />
    public async Task<XTSResponse?> ExecuteAsync(string? arguments, Consumer consumer)
    {
        // The consumer is passed through so the server can answer per caller.
        return await server.IsValidationEnabled(consumer).ConfigureAwait(false);
    }
}
