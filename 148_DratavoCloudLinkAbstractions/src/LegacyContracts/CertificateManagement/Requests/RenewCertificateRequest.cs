using System.Runtime.Serialization;

namespace Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement.Requests
{
    /// <summary>
    /// DataContract is declared again here because DataContractSerializer does not inherit the
    /// attribute. The new member is sent together with all members from GetCertificateRequest.
    /// </summary>
    [DataContract]
    public class RenewCertificateRequest : GetCertificateRequest
    {
        /// <summary>
        /// The current certificate content to be renewed.
        /// </summary>
        [DataMember]
        public byte[] CurrentCertificateContent { get; set; }
    }
}
