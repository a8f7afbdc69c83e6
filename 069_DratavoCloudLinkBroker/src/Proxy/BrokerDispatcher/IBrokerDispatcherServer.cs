using System;
using System.Threading.Tasks;

namespace Dratavo.CloudLink.Broker.Proxy.BrokerDispatcher
{
    /// <summary>
    /// One agent connection: the streamed call of one agent node.
    /// </summary>
    public interface IBrokerDispatcherServer : IDisposable
    {
        string ServerId { get; }

        string NodeId { get; }

        string ConnectionId { get; }

        Task StartAsync();

        Task<ProtoMessage> Send(ProtoMessage messageRequest, bool throwOnException = false);
    }
}
