using System.Runtime.Serialization;

namespace Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement.Requests
{
    /// <summary>
    /// Represents the request for CertificateRevocationStatusCheck.
    /// </summary>
    public class CertificateRevocationStatusCheckRequest
    {
        /// <summary>
        /// The certificate to check revocation status for.
        /// </summary>
        /// <value>
        /// The certificate to check.
        /// </value>
        [DataMember]
        public byte[] CertificateToCheck { get; set; }

        /// <summary>
        /// The issuer certificate.
        /// </summary>
        /// <value>
        /// The issuer certificate.
        /// </value>
        [DataMember]
        public byte[] IssuerCertificate { get; set; }

        /// <summary>
        /// The OCSP url for revocation status check.
        /// </summary>
        /// <value>
        /// The OCSP url.
        /// </value>
        [DataMember]
        public string OcspUrl { get; set; }
    }
}
