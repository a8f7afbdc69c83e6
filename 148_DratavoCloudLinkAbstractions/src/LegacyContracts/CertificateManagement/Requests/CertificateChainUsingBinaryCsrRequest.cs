using System.Runtime.Serialization;

namespace Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement.Requests
{
    /// <summary>
    /// Represents the request for GetCertificateChainUsingBinaryCsr.
    /// </summary>
    [DataContract]
    public class CertificateChainUsingBinaryCsrRequest : RoutableRequest
    {
        /// <summary>
        /// Gets or sets the CSR data.
        /// </summary>
        /// <value>
        /// The CSR data.
        /// </value>
        [DataMember]
        public byte[] CsrData { get; set; }

        /// <summary>
        /// Gets or sets the template.
        /// </summary>
        /// <value>
        /// The template.
        /// </value>
        [DataMember]
        public CertificateTemplate Template { get; set; }

        /// <summary>
        /// Gets or sets the user certificate credential hash information.
        /// </summary>
        /// <value>
        /// The user certificate credential hash.
        /// </value>
        [DataMember]
        public string UserCertificateCredentialHash { get; set; }
    }
}
