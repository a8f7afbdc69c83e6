using System.Threading.Tasks;
using Grpc.Core;

namespace Dratavo.CloudLink.Broker.Proxy.BrokerDispatcher
{
    /// <summary>
    /// Routes messages to the agent connections (servers) open on this broker.
    /// </summary>
    public interface IBrokerDispatcher
    {
        /// <summary>
        /// Delivers the message to the agent named by its "To" attribute and returns the agent's reply.
        /// </summary>
        Task<ProtoMessage> SendAsync(ProtoMessage message);

        /// <summary>
        /// Accepts the streamed call of an agent; null when the server could not be created.
        /// </summary>
        IBrokerDispatcherServer CreateServer(IAsyncStreamReader<ProtoMessage> requestStream, IServerStreamWriter<ProtoMessage> responseStream, ServerCallContext context);

        void RemoveServer(string key);
    }
}
