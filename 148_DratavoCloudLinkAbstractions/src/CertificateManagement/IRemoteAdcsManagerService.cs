using System;
using Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement.Requests;

namespace Dratavo.CloudLink.Abstractions.CertificateManagement
{
    /// <summary>
    /// Represents a remote service for the certificate manager.
    /// </summary>
    public interface IRemoteAdcsManagerService : IRemoteAdcsManager
    {
        /// <summary>
        /// Creates the ADCS certification authority manager.
        /// </summary>
        /// <param name="request">The ADCS certificate authority request.</param>
        /// <returns>
        /// The unique characteristic for the ADCS CA instance.
        /// </returns>
        Guid CreateAdcsCertificationAuthorityManager(CreateAdcsCertificationAuthorityManagerRequest request);
    }
}
