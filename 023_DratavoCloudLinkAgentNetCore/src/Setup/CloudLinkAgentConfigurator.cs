/*
 * Defines the async hook signature that builds agent configuration data.
 */
using System.Threading.Tasks;

namespace Dratavo.CloudLinkAgent.NetCore.Setup
{
    /// <summary>
    /// Takes raw JSON plus separate signing and encryption certificate data.
    /// </summary>
    public delegate Task<CloudLinkAgentConfigurationData> CloudLinkAgentConfigurator(
        string configurationJson,
        TransportCertificateConfigurationData signingCertificate,
        TransportCertificateConfigurationData encryptionCertificate);
}
