/*
 * Contract for creating broker dispatcher client instances.
 */
namespace Dratavo.CloudLink.Broker.Proxy.BrokerDispatcher
{
    public interface IBrokerDispatcherClientFactory
    {
        IBrokerDispatcherClient Create();
    }
}
