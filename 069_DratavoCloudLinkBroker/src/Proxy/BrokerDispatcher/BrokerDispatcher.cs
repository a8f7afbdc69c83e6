using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using Grpc.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dratavo.CloudLink.Abstractions.Data;
using Dratavo.CloudLink.Broker.Abstractions;
using Dratavo.CloudLink.Broker.BroadcastHandler;

namespace Dratavo.CloudLink.Broker.Proxy.BrokerDispatcher;

/// <summary>
/// Keeps the agent connections open on this broker, keyed by server id, node id and connection id,
/// and delivers each message to the connections of the agent named by its "To" attribute.
/// </summary>
internal sealed class BrokerDispatcher : IBrokerDispatcher
{
    private readonly ConcurrentDictionary<string, IBrokerDispatcherServer> _servers = new();
    private readonly IBrokerDispatcherServerFactory _serverFactory;
    private readonly IConnectionGuard _connectionGuard;
    private readonly ProxyAuthorization _proxyAuthorization;
    private readonly IOptions<DiscoveryServiceConfiguration> _options;
    private readonly IServiceProvider _serviceProvider;
    private readonly ILogger<BrokerDispatcher> _logger;

    public BrokerDispatcher(
        IBrokerDispatcherServerFactory serverFactory,
        IConnectionGuard connectionGuard,
        ProxyAuthorization proxyAuthorization,
        IOptions<DiscoveryServiceConfiguration> options,
        IServiceProvider serviceProvider,
        ILogger<BrokerDispatcher> logger)
    {
        _serverFactory = serverFactory ?? throw new ArgumentNullException(nameof(serverFactory));
        _connectionGuard = connectionGuard ?? throw new ArgumentNullException(nameof(connectionGuard));
        _proxyAuthorization = proxyAuthorization ?? throw new ArgumentNullException(nameof(proxyAuthorization));
        _options = options ?? throw new ArgumentNullException(nameof(options));
        _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Only a missing recipient throws; no open connection or failed nodes give a result message
    /// with the DeliveryResult.
    /// </summary>
    public async Task<ProtoMessage> SendAsync(ProtoMessage message)
    {
        _logger.LogMethodEntry(nameof(SendAsync), (nameof(message), message.ToString()));
        // A message without a To attribute is rejected before any lookup.
        if (!message.Attributes.TryGetValue(AttributeKeys.To, out string to) || string.IsNullOrWhiteSpace(to))
        {
            throw new RpcException(new Status(StatusCode.InvalidArgument, "The message names no recipient."));
        }

        // A message with a Filter attribute came from the agent node it names and goes to the
        // other nodes only; no reply is awaited.
        message.Attributes.TryGetValue(AttributeKeys.Filter, out string filter);
        // ServerId must equal To exactly. With a filter, the node it names is skipped: for agent A
        // with nodes n1 and n2 and filter n1, only n2 receives the message.
        var servers = _servers.Values.Where(s => s.ServerId == to && (filter == null || s.NodeId != filter)).ToList();
        if (servers.Count == 0)
        {
            _logger.LogWarning("No connection of agent [{to}] is open on this broker.", to);
            return CreateResult(message, DeliveryResult.RecipientUnavailable);
        }

        if (filter != null)
        {
            foreach (var server in servers)
            {
                // Sends are not awaited and their results are dropped, so Delivered only means the
                // message was handed over.
                _ = server.Send(message);
            }

            return CreateResult(message, DeliveryResult.Delivered);
        }

        // AnyNode: the first node that answers; Broadcast: every node, the first answer is returned.
        message.Attributes.TryGetValue(AttributeKeys.DeliveryType, out string deliveryType);
        // The value is compared with the enum name, so only "Broadcast" takes this path; a missing
        // or other value goes to the AnyNode loop.
        if (deliveryType == RequestDeliveryType.Broadcast.ToString())
        {
            // Each node gets its own clone, so the sends do not share one message object.
            var replies = await Task.WhenAll(servers.Select(s => s.Send(message.Clone())));
            // A reply with no attributes counts as no answer. The reply chosen is the first in
            // server order, not in arrival order, and if all are empty the result is
            // RecipientsError.
            return replies.FirstOrDefault(r => r.Attributes.Count > 0) ?? CreateResult(message, DeliveryResult.RecipientsError);
        }

        // Nodes are tried in turn; an exception moves on to the next node, and the first reply is
        // returned.
        foreach (var server in servers)
        {
            try
            {
                return await server.Send(message, throwOnException: true).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                _logger.LogWarning("Node [{nodeId}] of agent [{to}] failed: {message}", server.NodeId, to, e.Message);
            }
        }

        return CreateResult(message, DeliveryResult.RecipientsError);
    }

    public IBrokerDispatcherServer CreateServer(IAsyncStreamReader<ProtoMessage> requestStream, IServerStreamWriter<ProtoMessage> responseStream, ServerCallContext context)
    {
        var serverId = context.RequestHeaders.GetValue(Constants.HeaderServerId);
        // A missing node header becomes empty, so the key is then the server id plus the
        // connection id.
        var nodeId = context.RequestHeaders.GetValue(Constants.HeaderNodeId) ?? string.Empty;

        // Throws RpcException when the token is missing or names another agent (which blocks it).
        _proxyAuthorization.ProcessRequest(serverId, context.RequestHeaders.GetValue(Constants.HeaderAuthorization));
        // Blocking is checked only after authorization has passed.
        if (_connectionGuard.IsBlocked(serverId))
        {
            throw new RpcException(new Status(StatusCode.PermissionDenied, $"Connection blocked [{serverId}]"));
        }

        // Each stream gets a new id, so reconnects of the same node get separate entries. "N"
        // gives 32 hex digits without dashes.
        var connectionId = Guid.NewGuid().ToString("N");
        var server = _serverFactory.Create(this, serverId, nodeId, connectionId, requestStream, responseStream, _options,
            _serviceProvider.GetService<IBrokerBroadcastHandler>(), context);
        // The key is the plain concatenation of the three ids, and RemoveServer must be given the
        // same string.
        _servers[serverId + nodeId + connectionId] = server;
        return server;
    }

    public void RemoveServer(string key)
    {
        // An unknown key does nothing, so a server is disposed only once.
        if (_servers.TryRemove(key, out var server))
        {
            server.Dispose();
        }
    }

    private static ProtoMessage CreateResult(ProtoMessage request, DeliveryResult result)
    {
        var response = new ProtoMessage();
        request.Attributes.TryGetValue(AttributeKeys.MessageId, out string messageId);
        // A request without a MessageId gets an empty InResponseTo.
        response.Attributes.Add(AttributeKeys.InResponseTo, messageId ?? string.Empty);
        response.Attributes.Add(AttributeKeys.MessageType, MessageType.Response.ToString());
        response.Attributes.Add(AttributeKeys.DeliveryResult, result.ToString());
        return response;
    }
}
