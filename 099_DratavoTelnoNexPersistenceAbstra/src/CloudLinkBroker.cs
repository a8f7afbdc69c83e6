/*
 * An immutable description of a cloud-link broker: its name, six endpoint strings, a client id, a
 * secret with its hash, and separate agent and client scopes. Every one of the twelve constructor
 * values is required, and null, empty or whitespace input throws ArgumentException. Only blankness
 * is checked: endpoints are not parsed and the secret is not compared with its hash.
 */
namespace Dratavo.TelnoNex.Persistence.Abstractions
{
    public sealed class CloudLinkBroker
    {
        public CloudLinkBroker
        (
            string name,
            string agentEndpoint,
            string clientEndpoint,
            string authorizationEndpoint,
            string configurationEndpoint,
            string certificatesEndpoint,
            string discoveryEndpoint,
            string clientId,
            string secret,
            string secretHash,
            string agentScope,
            string clientScope
        )
        {
            // The checks run in this order, not in parameter order, and name is checked last. For
            // example, if both name and agentEndpoint are blank, the exception comes from
            // agentEndpoint. After all checks pass, the object is complete and cannot change.
            AgentEndpoint = !string.IsNullOrWhiteSpace(agentEndpoint) ? agentEndpoint : throw new System.ArgumentException(nameof(agentEndpoint));
            ClientEndpoint = !string.IsNullOrWhiteSpace(clientEndpoint) ? clientEndpoint : throw new System.ArgumentException(nameof(clientEndpoint));
            AuthorizationEndpoint = !string.IsNullOrWhiteSpace(authorizationEndpoint) ? authorizationEndpoint : throw new System.ArgumentException(nameof(authorizationEndpoint));
            ConfigurationEndpoint = !string.IsNullOrWhiteSpace(configurationEndpoint) ? configurationEndpoint : throw new System.ArgumentException(nameof(configurationEndpoint));
            CertificatesEndpoint = !string.IsNullOrWhiteSpace(certificatesEndpoint) ? certificatesEndpoint : throw new System.ArgumentException(nameof(certificatesEndpoint));
            DiscoveryEndpoint = !string.IsNullOrWhiteSpace(discoveryEndpoint) ? discoveryEndpoint : throw new System.ArgumentException(nameof(discoveryEndpoint));
            SecretHash = !string.IsNullOrWhiteSpace(secretHash) ? secretHash : throw new System.ArgumentException(nameof(secretHash));
            ClientId = !string.IsNullOrWhiteSpace(clientId) ? clientId : throw new System.ArgumentException(nameof(clientId));
            Secret = !string.IsNullOrWhiteSpace(secret) ? secret : throw new System.ArgumentException(nameof(secret));
            AgentScope = !string.IsNullOrWhiteSpace(agentScope) ? agentScope : throw new System.ArgumentException(nameof(agentScope));
            ClientScope = !string.IsNullOrWhiteSpace(clientScope) ? clientScope : throw new System.ArgumentException(nameof(clientScope));
            Name = !string.IsNullOrWhiteSpace(name) ? name : throw new System.ArgumentException(nameof(name));
        }

        public string Name { get; }

        public string AgentEndpoint { get; }

        public string ClientEndpoint { get; }

        public string AuthorizationEndpoint { get; }

        public string ConfigurationEndpoint { get; }

        public string CertificatesEndpoint { get; }

        public string DiscoveryEndpoint { get; }

        public string SecretHash { get; }

        public string ClientId { get; }

        public string Secret { get; }

        public string AgentScope { get; }

        public string ClientScope { get; }
    }
}
