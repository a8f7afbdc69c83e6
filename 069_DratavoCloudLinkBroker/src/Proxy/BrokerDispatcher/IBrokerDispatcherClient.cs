/*
 * Contract for a dispatcher client that is handed a response message and lets a caller await that
 * response, with optional cancellation.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.CloudLink.Broker.Proxy.BrokerDispatcher
{
    public interface IBrokerDispatcherClient
    {
        void ReceiveResponse(ProtoMessage messageResponse);

        Task<ProtoMessage> WaitToReceiveResponse(CancellationToken cancellationToken = default);
    }
}
