/*
 * Moves a CloudLinkAgent through its setup stages by building new immutable instances and
 * validates each stage. UpdateClient sets the client id, secret hash and client certificates.
 * UpdateAgentCertificates then adds the agent certificates, but only after EnsureClientConfigured
 * passes, so the calls must happen in that order. Calling UpdateClient again returns an agent
 * whose agent certificates are null, so they must be supplied again. The Ensure methods throw on
 * the first missing value they find and return nothing when all are present.
 */
namespace Dratavo.TelnoNex.Persistence.Abstractions
{
    public static class CloudLinkAgentExtensions
    {
        /// <summary>
        /// Checks every input before building anything. Blank strings and null arrays throw, but a
        /// zero-length array is accepted. The identity is copied from the given agent.
        /// </summary>
        public static CloudLinkAgent UpdateClient(this CloudLinkAgent agent, string clientId, string clientSecretHash, byte[] clientSigningCertificate, byte[] clientEncryptionCertificate)
        {
            if (agent == null)
            {
                throw new System.ArgumentNullException(nameof(agent));
            }

            if (string.IsNullOrWhiteSpace(clientId))
            {
                throw new System.ArgumentException(nameof(clientId));
            }

            if (string.IsNullOrWhiteSpace(clientSecretHash))
            {
                throw new System.ArgumentException(nameof(clientSecretHash));
            }

            if (clientSigningCertificate == null)
            {
                throw new System.ArgumentNullException(nameof(clientSigningCertificate));
            }

            if (clientEncryptionCertificate == null)
            {
                throw new System.ArgumentNullException(nameof(clientEncryptionCertificate));
            }

            // The trailing defaults set both agent certificates to null even if the input agent
            // had them, so a client update always resets the agent stage. The input agent itself
            // is not changed.
            return new CloudLinkAgent
                (
                    agent.Identifier,
                    agent.AgentName,
                    agent.BrokerName,
                    clientId,
                    clientSecretHash,
                    clientSigningCertificate,
                    clientEncryptionCertificate,
                    default,
                    default
                );
        }

        /// <summary>
        /// EnsureClientConfigured also throws ArgumentNullException for a null agent, so no
        /// separate agent check is needed here.
        /// </summary>
        public static CloudLinkAgent UpdateAgentCertificates(this CloudLinkAgent agent, byte[] agentSigningCertificate, byte[] agentEncryptionCertificate)
        {
            EnsureClientConfigured(agent);

            if (agentSigningCertificate == null)
            {
                throw new System.ArgumentNullException(nameof(agentSigningCertificate));
            }

            if (agentEncryptionCertificate == null)
            {
                throw new System.ArgumentNullException(nameof(agentEncryptionCertificate));
            }

            // Copies the identity and all four client values unchanged and replaces only the two
            // agent certificates.
            return new CloudLinkAgent
                (
                    agent.Identifier,
                    agent.AgentName,
                    agent.BrokerName,
                    agent.ClientId,
                    agent.ClientSecretHash,
                    agent.ClientSigningCertificate,
                    agent.ClientEncryptionCertificate,
                    agentSigningCertificate,
                    agentEncryptionCertificate
                );
        }

        /// <summary>
        /// Checks client values first, then the agent signing certificate, then the agent
        /// encryption certificate. For example, an agent returned by UpdateClient fails on the
        /// agent signing certificate because UpdateClient left it null.
        /// </summary>
        public static void EnsureFullyConfigured(this CloudLinkAgent agent)
        {
            EnsureClientConfigured(agent);

            if (agent.AgentSigningCertificate == null)
            {
                throw new System.ArgumentNullException(nameof(agent.AgentSigningCertificate));
            }

            if (agent.AgentEncryptionCertificate == null)
            {
                throw new System.ArgumentNullException(nameof(agent.AgentEncryptionCertificate));
            }
        }

        /// <summary>
        /// String values must be non-blank, but the certificates are only checked for null, so an
        /// empty byte array passes.
        /// </summary>
        public static void EnsureClientConfigured(this CloudLinkAgent agent)
        {
            if (agent == null)
            {
                throw new System.ArgumentNullException(nameof(agent));
            }

            if (string.IsNullOrWhiteSpace(agent.ClientId))
            {
                throw new System.ArgumentException(nameof(agent.ClientId));
            }

            if (string.IsNullOrWhiteSpace(agent.ClientSecretHash))
            {
                throw new System.ArgumentException(nameof(agent.ClientSecretHash));
            }

            if (agent.ClientSigningCertificate == null)
            {
                throw new System.ArgumentNullException(nameof(agent.ClientSigningCertificate));
            }

            if (agent.ClientEncryptionCertificate == null)
            {
                throw new System.ArgumentNullException(nameof(agent.ClientEncryptionCertificate));
            }
        }
    }
}
