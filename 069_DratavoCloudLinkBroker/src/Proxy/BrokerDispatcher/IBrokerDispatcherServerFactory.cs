/*
 * Contract for creating a dispatcher server for one gRPC streaming call. It takes the dispatcher,
 * the server, node and connection ids, both message streams, the discovery service options, a
 * broadcast handler and the call context.
 */
using Grpc.Core;
using Microsoft.Extensions.Options;
using Dratavo.CloudLink.Broker.Abstractions;
using Dratavo.CloudLink.Broker.BroadcastHandler;

namespace Dratavo.CloudLink.Broker.Proxy.BrokerDispatcher
{
    public interface IBrokerDispatcherServerFactory
    {
        IBrokerDispatcherServer Create(
            IBrokerDispatcher brokerDispatcher,
            string serverId,
            string nodeId,
            string connectionId,
            IAsyncStreamReader<ProtoMessage> requestStream,
            IServerStreamWriter<ProtoMessage> responseStream,
            IOptions<DiscoveryServiceConfiguration> options,
            IBrokerBroadcastHandler brokerBroadcastHandler,
            ServerCallContext context);
    }
}
