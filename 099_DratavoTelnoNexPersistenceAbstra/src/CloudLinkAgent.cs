/*
 * An immutable record of one cloud-link agent: three required identity strings (identifier, agent
 * name, broker name) plus optional client credentials and four certificate byte arrays. The short
 * constructor creates an agent with only its identity, and CloudLinkAgentExtensions fills in the
 * credentials in stages by building new instances. Certificate arrays are stored by reference as
 * passed, so a caller that later changes an array also changes what this agent holds.
 */
namespace Dratavo.TelnoNex.Persistence.Abstractions
{
    public sealed class CloudLinkAgent
    {
        /// <summary>
        /// Passes default, which is null for string and byte[], for the client id, secret hash and
        /// all four certificates, giving an agent with no credentials yet.
        /// </summary>
        public CloudLinkAgent(string identifier, string agentName, string brokerName)
            : this
                (
                    identifier,
                    agentName,
                    brokerName,
                    default,
                    default,
                    default,
                    default,
                    default,
                    default
                )
        {
        }

        public CloudLinkAgent
        (
            string identifier,
            string agentName,
            string brokerName,
            string clientId,
            string clientSecretHash,
            byte[] clientSigningCertificate,
            byte[] clientEncryptionCertificate,
            byte[] agentSigningCertificate,
            byte[] agentEncryptionCertificate
        )
        {
            // Only the three identity values are checked, and null, empty or whitespace input
            // throws. The six credential values may be null, so half-configured agents can exist;
            // EnsureClientConfigured and EnsureFullyConfigured check them later.
            Identifier = !string.IsNullOrWhiteSpace(identifier) ? identifier : throw new System.ArgumentException(nameof(identifier));
            AgentName = !string.IsNullOrWhiteSpace(agentName) ? agentName : throw new System.ArgumentException(nameof(agentName));
            BrokerName = !string.IsNullOrWhiteSpace(brokerName) ? brokerName : throw new System.ArgumentException(nameof(brokerName));
            ClientId = clientId;
            ClientSecretHash = clientSecretHash;
            ClientEncryptionCertificate = clientEncryptionCertificate;
            ClientSigningCertificate = clientSigningCertificate;
            AgentEncryptionCertificate = agentEncryptionCertificate;
            AgentSigningCertificate = agentSigningCertificate;
        }

        public string Identifier { get; }

        public string AgentName { get; }

        public string BrokerName { get; }

        public string ClientId { get; }

        public string ClientSecretHash { get; }

        public byte[] AgentEncryptionCertificate { get; }

        public byte[] AgentSigningCertificate { get; }

        public byte[] ClientEncryptionCertificate { get; }

        public byte[] ClientSigningCertificate { get; }
    }
}
