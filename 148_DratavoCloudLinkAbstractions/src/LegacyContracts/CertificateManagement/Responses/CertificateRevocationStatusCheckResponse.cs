using System.Runtime.Serialization;
using Dratavo.CloudLink.Abstractions.Data;

namespace Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement.Responses
{
    /// <summary>
    /// Represents the response for CertificateRevocationStatusCheck.
    /// </summary>
    public class CertificateRevocationStatusCheckResponse
    {
        /// <summary>
        /// The certificate revocation status.
        /// </summary>
        /// <value>The certificate revocation status.</value>
        [DataMember]
        public CertificateRevocationStatus CertificateRevocationStatus { get; set; }
    }
}
