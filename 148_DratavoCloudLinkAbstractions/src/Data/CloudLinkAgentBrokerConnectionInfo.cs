namespace Dratavo.CloudLink.Abstractions.Data
{
    /// <summary>
    /// Represent the CloudLink Agent Broker Connection Information
    /// </summary>
    public sealed class CloudLinkAgentBrokerConnectionInfo
    {
        /// <summary>
        /// Broker DNS
        /// </summary>
        public string BrokerDns { get; set; }

        /// <summary>
        /// CloudLink Agent Identifier
        /// </summary>
        public string CloudLinkAgentIdentifier { get; set; }

        /// <summary>
        /// CloudLink Node Id
        /// </summary>
        public string NodeId { get; set; }

        /// <summary>
        /// CloudLink Node Connection Id
        /// </summary>
        public string ConnectionId { get; set; }
    }
}
