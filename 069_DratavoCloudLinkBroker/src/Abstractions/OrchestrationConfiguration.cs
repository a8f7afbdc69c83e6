using Dratavo.NetStandard.Abstractions;

namespace Dratavo.CloudLink.Broker.Abstractions
{
    /// <summary>
    /// The "OrchestrationConfiguration" section: the remote orchestration service and its credentials.
    /// </summary>
    public sealed class OrchestrationConfiguration
    {
        public string AuthorizationEndpoint { get; set; }

        /// <summary>
        /// Format string; {0} is the agent identifier.
        /// </summary>
        public string DiscoveryEndpoint { get; set; }

        /// <summary>
        /// Format string; {0} is the agent identifier.
        /// </summary>
        public string ConfigurationEndpoint { get; set; }

        /// <summary>
        /// Format string; {0} is the agent identifier.
        /// </summary>
        public string ClientCertificatesEndpoint { get; set; }

        public string UserName { get; set; }

        public StringEnvelope Password { get; set; }

        public string ClientId { get; set; }

        public StringEnvelope Secret { get; set; }

        public int TokenCacheTimeoutSeconds { get; set; }
    }
}
