using Grpc.Core;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dratavo.CloudLink.Broker.Abstractions;
using Dratavo.CloudLink.Broker.BroadcastHandler;

namespace Dratavo.CloudLink.Broker.Proxy.BrokerDispatcher;

/// <summary>
/// Provides instances of <see cref="BrokerDispatcherServer"/>
/// </summary>
public class BrokerDispatcherServerFactory : IBrokerDispatcherServerFactory
{
    /// <summary>
    /// Kept so every created server receives its own typed logger.
    /// </summary>
    private readonly ILoggerFactory _loggerFactory;
    private readonly IBrokerDispatcherClientFactory _brokerClientFactory;
    private readonly ILogger<BrokerDispatcherServerFactory> _logger;

    /// <summary>
    /// Constructs a new instance of <see cref="BrokerDispatcherServerFactory"/>
    /// </summary>
    public BrokerDispatcherServerFactory(ILoggerFactory loggerFactory,
        IBrokerDispatcherClientFactory brokerClientFactory)
    {
        _loggerFactory = loggerFactory;
        _logger = _loggerFactory.CreateLogger<BrokerDispatcherServerFactory>();
        _brokerClientFactory = brokerClientFactory;
    }

    /// <summary>
    /// Creates an instance of <see cref="BrokerDispatcherServer"/>
    /// </summary>
    /// <param name="brokerDispatcher">The parent <see cref="IBrokerDispatcher"/> for the <see cref="BrokerDispatcherServer"/></param>
    /// <param name="serverId">The server identifier for the <see cref="BrokerDispatcherServer"/></param>
    /// <param name="nodeId">The server node identifier that connects to CLA</param>
    /// <param name="connectionId">Unique connection identifier per gRPC connection</param>
    /// <param name="requestStream">The request stream from the CLA to read the request messages</param>
    /// <param name="responseStream">The request stream from the CLA to write the request messages</param>
    /// <param name="options">Instance of DiscoveryServiceConfiguration</param>
    /// <param name="brokerBroadcastHandler">Instance of IBrokerBroadcastHandler</param>
    public IBrokerDispatcherServer Create(IBrokerDispatcher brokerDispatcher, string serverId, string nodeId, string connectionId,
        IAsyncStreamReader<ProtoMessage> requestStream, IServerStreamWriter<ProtoMessage> responseStream, IOptions<DiscoveryServiceConfiguration> options, IBrokerBroadcastHandler brokerBroadcastHandler, ServerCallContext context)
    {
        // Logs only the server id; the stream and context arguments are passed through unchanged.
        _logger.LogMethodEntry(nameof(Create), (nameof(serverId), serverId));
        
        // The client factory is shared by all servers this factory creates; the other dependencies
        // are supplied per connection.
        return new BrokerDispatcherServer(brokerDispatcher, serverId, nodeId, connectionId, _brokerClientFactory, requestStream, responseStream,
            _loggerFactory.CreateLogger<BrokerDispatcherServer>(), options, brokerBroadcastHandler, context);
    }
}
