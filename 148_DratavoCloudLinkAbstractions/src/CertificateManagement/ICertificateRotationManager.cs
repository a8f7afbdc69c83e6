using Dratavo.CloudLink.Abstractions.Data;
using Dratavo.NetStandard.Abstractions;

namespace Dratavo.CloudLink.Abstractions.CertificateManagement
{
    /// <summary>
    /// Represents an manager for certificate rotation.
    /// </summary>
    public interface ICertificateRotationManager
    {
        /// <summary>
        /// Exchange client certificates.
        /// </summary>
        /// <param name="certificateExchangeRequest">The certificate exchange request.</param>
        /// <returns>The result.</returns>
        CertificateExchangeResponse ExchangeClientCertificates(CertificateExchangeRequest certificateExchangeRequest);

        /// <summary>
        /// Deletes the cloud link agent certificates.
        /// </summary>
        /// <param name="cloudLinkAgentCertificateDeletionRequest">The request to delete CloudLink agent certificates.</param>
        /// <returns>Void response.</returns>
        VoidResponse DeleteCloudLinkAgentCertificate(CloudLinkAgentCertificateDeletionRequest cloudLinkAgentCertificateDeletionRequest);
    }
}
