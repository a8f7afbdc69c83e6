/*
 * Holds an agent's certificate settings as six settable strings. The two agent certificates each
 * have a matching password property, while the two client certificates have none.
 */
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.CloudLinkAgent.NetCore.Setup
{
    public class CloudLinkAgentConfigurationCertificates
    {
        public string AgentEncryptionCertificate { get; set; }
        public string AgentEncryptionCertificatePassword { get; set; }
        public string AgentSigningCertificate { get; set; }
        public string AgentSigningCertificatePassword { get; set; }
        public string ClientEncryptionCertificate { get; set; }
        public string ClientSigningCertificate { get; set; }
    }
}
