/*
 * Handles subscribe requests by parsing the argument text as a list of strings. That list is
 * handed, together with the consumer, to the request server, and the server's response is
 * returned.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Dratavo.XTSocket.Ipc.Enums;
using Dratavo.XTSocket.Ipc.Interfaces;
using Dratavo.XTSocket.Ipc.Models;
using Dratavo.XTSocket.Ipc.Transport.RpcLayer.Commands.Interfaces;
using Dratavo.XTSocket.Ipc.Transport.RpcLayer.Interfaces.IRequest;

namespace Dratavo.XTSocket.Ipc.Transport.RpcLayer.Commands;

internal class SubscribeCommand: ICommand
{
    private IRequestServer _server;
    private IDeserializer _deserializer;
    private readonly ILogger<SubscribeCommand> logger;

    public SubscribeCommand(IRequestServer server, IDeserializer deserializer, ILogger<SubscribeCommand> logger = null)
    {
        _server = server;
        _deserializer = deserializer;
        // Without a logger, a no-op logger is used, so later logging calls need no null checks.
        this.logger = logger ?? NullLogger<SubscribeCommand>.Instance;
    }

    public RequestType GetRequestType()
    {
        return RequestType.Subscribe;
    }

    public async Task<XTSResponse> ExecuteAsync(string arguments, Consumer consumer)
    {
        var subscriptionList = _deserializer.Try<List<string>>(arguments);
        XTSResponse? response = null;
        // If the arguments cannot be parsed, the server is never called; a warning is logged and
        // the method returns a null response.
        if (subscriptionList is not null)
        {
            // ConfigureAwait(false) lets the method continue without the captured context.
            response = await _server.Subscribe(subscriptionList, consumer).ConfigureAwait(false);
        }
        else
        {
            this.logger.LogWarning("Could not deserialize subscriptionList {arguments}", arguments);
        }

        return response;
    }
}
