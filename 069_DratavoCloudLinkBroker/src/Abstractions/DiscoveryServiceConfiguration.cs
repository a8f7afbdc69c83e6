namespace Dratavo.CloudLink.Broker.Abstractions
{
    /// <summary>
    /// The "DiscoveryServiceConfiguration" section: the remote service that records which brokers an agent is connected to.
    /// </summary>
    public sealed class DiscoveryServiceConfiguration
    {
        public bool Enabled { get; set; }

        public string AddConnectionInfoEndpoint { get; set; }

        /// <summary>
        /// Format string; {0} is the agent identifier, {1} the connection id.
        /// </summary>
        public string DeleteConnectionInfoEndpoint { get; set; }

        /// <summary>
        /// Format string; {0} is the agent identifier.
        /// </summary>
        public string GetConnectionInfoEndpoint { get; set; }

        public string TokenEndpoint { get; set; }

        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        public string Scope { get; set; }
    }
}
