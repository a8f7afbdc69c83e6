using Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement.Requests;
using Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement.Responses;

namespace Dratavo.CloudLink.Abstractions.CertificateManagement
{
    /// <summary>
    /// Represents a service for checking the revocation status of the certificates.
    /// </summary>
    public interface ICertificateRevocationCheckerService
    {
        /// <summary>
        /// Returns the revocation status of a certificate.
        /// </summary>
        /// <param name="certificateRevocationStatusCheckRequest">The certificate to be validated.</param>
        /// <returns>A CertificateRevocationStatusCheckResponse.</returns>
        CertificateRevocationStatusCheckResponse CheckRevocationStatus(CertificateRevocationStatusCheckRequest certificateRevocationStatusCheckRequest);
    }
}
