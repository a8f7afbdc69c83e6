/*
 * Creates a ChannelFactory for a channel type from a named endpoint configuration.
 */
using System.ServiceModel;

namespace Dratavo.WcfHelpers
{
    public interface IChannelFactoryFactory
    {
        ChannelFactory<TChannel> Create<TChannel>(string endpointConfigurationName);
    }
}
