using System.Collections.Generic;
using Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement.Requests;
using Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement.Responses;

namespace Dratavo.CloudLink.Abstractions.CertificateManagement
{
    /// <summary>
    /// Represents a remote service for the certificate manager.
    /// </summary>
    public interface IRemoteEjbcaManagerService : IRemoteAdcsManager
    {
        #region Methods

        /// <summary>
        /// Gets the CA certificates.
        /// </summary>
        List<CertificateResponse> GetCACertificates(LegacyContracts.RoutableRequest request);

        #endregion

        /// <summary>
        /// Creates the EJBCA certification authority manager.
        /// </summary>
        /// <param name="request">The EJBCA certificate authority request.</param>
        /// <returns>The unique characteristic for the EJBCA CA instance.</returns>
        System.Guid CreateEjbcaCertificationAuthorityManager(CreateEjbCaEstCertificationAuthorityManagerRequest request);
    }
}
