using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.CloudLink.Broker.Proxy.BrokerDispatcher
{
    /// <summary>
    /// Provides one waiting client per dispatched request.
    /// </summary>
    public sealed class BrokerDispatcherClientFactory : IBrokerDispatcherClientFactory
    {
        public IBrokerDispatcherClient Create() => new BrokerDispatcherClient();

        private sealed class BrokerDispatcherClient : IBrokerDispatcherClient
        {
            private readonly TaskCompletionSource<ProtoMessage> _response = new TaskCompletionSource<ProtoMessage>(TaskCreationOptions.RunContinuationsAsynchronously);

            public void ReceiveResponse(ProtoMessage messageResponse) => _response.TrySetResult(messageResponse);

            public Task<ProtoMessage> WaitToReceiveResponse(CancellationToken cancellationToken = default) => _response.Task.WaitAsync(cancellationToken);
        }
    }
}
