using Dratavo.CloudLinkAgent.NetCore.Setup;
using Dratavo.CloudLink.Abstractions;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.CloudLink.Server.CertificateManagement
{
    /// <summary>
    /// Interface for internal CLA certificate rotation
    /// </summary>
    public interface IClaCertificateRotationManager
    {
        /// <summary>
        /// Update the internal CLA client and agent certificates
        /// </summary>
        /// <param name="certificates">Client and agent certificates with Agent Node Id</param>
        VoidResponse UpdateClientCertificates(IDictionary<string, CloudLinkAgentConfigurationCertificates> certificates);
    }
}
