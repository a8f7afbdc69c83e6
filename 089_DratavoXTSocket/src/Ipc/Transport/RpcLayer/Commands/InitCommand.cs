using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using Dratavo.XTSocket.Ipc.Enums;
using Dratavo.XTSocket.Ipc.Interfaces;
using Dratavo.XTSocket.Ipc.Models;
using Dratavo.XTSocket.Ipc.Transport.RpcLayer.Commands.Interfaces;
using Dratavo.XTSocket.Ipc.Transport.RpcLayer.Interfaces.IRequest;

namespace Dratavo.XTSocket.Ipc.Transport.RpcLayer.Commands;

/// <summary>
/// Represents a command to initialize the server with a configuration.
/// </summary>
/// <param name="server">The server to invoke the valuation on.</param>
/// <param name="deserializer">The deserializer to use when deserializing json.</param>
/// <param name="logger">The logger to log with.</param>
internal class InitCommand(
    IRequestServer server,
    IDeserializer deserializer,
    ILogger<InitCommand>? logger = null) : ICommand
{
    /// <summary>
    /// A missing logger falls back to a no-op logger, so the warning path below never needs a null
    /// check.
    /// </summary>
    private readonly ILogger<InitCommand> logger = logger ?? NullLogger<InitCommand>.Instance;

    /// <inheritdoc/>
    public RequestType GetRequestType()
    {
        return RequestType.Init;
    }

    /// <inheritdoc />
    public async Task<XTSResponse?> ExecuteAsync(string? arguments, Consumer consumer)
    {
        // Try yields null instead of throwing when the arguments are null or not a JSON object.
        var parameters = deserializer.Try<JObject>(arguments);
        XTSResponse? response = null;

        if (parameters is not null)
        {
            response = await server.Init(parameters, consumer).ConfigureAwait(false);
        }
        else
        {
            // Unreadable arguments only produce a warning; the caller gets a null response rather
            // than an error.
            logger.LogWarning("Could not deserialize parameters {arguments}", arguments);
        }

        return response;
    }
}
