/*
 * Settings for a basic HTTP client binding: security mode, size limits in bytes and XML reader
 * quotas, each with a default value.
 */
using System.ServiceModel;

namespace Dratavo.WcfHelpers.Model
{
    public class ChannelFactoryBinding
    {
        public BasicHttpSecurityMode SecurityMode { get; set; }

        public int MaxBufferSize { get; set; } = 65536;

        public int MaxBufferPoolSize { get; set; } = 524288;

        public int MaxReceivedMessageSize { get; set; } = 65536;

        public ChannelFactoryReaderQuotas ReaderQuotas { get; set; } = new ChannelFactoryReaderQuotas();
    }
}
