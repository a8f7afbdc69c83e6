using Dratavo.NetStandard.Abstractions;

namespace Dratavo.CloudLink.Broker.Abstractions
{
    /// <summary>
    /// The "ProxyConfiguration" section.
    /// </summary>
    public sealed class ProxyConfiguration
    {
        /// <summary>
        /// The JSON file of blocked connections, relative to the executable's folder.
        /// </summary>
        public string BlockedConnectionsFilePath { get; set; }

        /// <summary>
        /// Protected "true" or "false"; true turns connection blocking off.
        /// </summary>
        public StringEnvelope ConnectionBlockingDisabled { get; set; }
    }
}
