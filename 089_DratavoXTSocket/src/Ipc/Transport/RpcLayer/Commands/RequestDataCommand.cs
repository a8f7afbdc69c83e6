using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Dratavo.XTSocket.Ipc.Enums;
using Dratavo.XTSocket.Ipc.Interfaces;
using Dratavo.XTSocket.Ipc.Models;
using Dratavo.XTSocket.Ipc.Transport.RpcLayer.Commands.Interfaces;
using Dratavo.XTSocket.Ipc.Transport.RpcLayer.Interfaces.IRequest;

namespace Dratavo.XTSocket.Ipc.Transport.RpcLayer.Commands;

/// <summary>
/// Represents a command to request a response against a request.
/// </summary>
/// <param name="server">The server to invoke the valuation on.</param>
/// <param name="deserializer">The deserializer to use when deserializing json.</param>
/// <param name="logger">The logger to log with.</param>
internal class RequestDataCommand(
    IRequestServer server,
    IDeserializer deserializer,
    ILogger<RequestDataCommand>? logger = null) : ICommand
{
    /// <summary>
    /// A missing logger falls back to a no-op logger, so logging below is always safe to call.
    /// </summary>
    private readonly ILogger<RequestDataCommand> logger = logger ?? NullLogger<RequestDataCommand>.Instance;

    /// <inheritdoc/>
    public RequestType GetRequestType()
    {
        return RequestType.RequestData;
    }

    /// <inheritdoc />
    public async Task<XTSResponse?> ExecuteAsync(string? arguments, Consumer consumer)
    {
        // Arguments must be a JSON array of requests; an empty array still reaches the server.
        var requests = deserializer.Try<List<Request>>(arguments);
        XTSResponse? response = null;

        if (requests is not null)
        {
            response = await server.RequestData(requests, consumer).ConfigureAwait(false);
        }
        else
        {
            // Unreadable arguments are logged and answered with null, so the server never sees a
            // partial list.
            logger.LogWarning("Could not deserialize requests {arguments}", arguments);
        }

        return response;
    }
}
