using System.Runtime.Serialization;

namespace Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement.Responses
{
    /// <summary>
    /// Represents the response with the requested certificate.
    /// </summary>
    [DataContract]
    public class CertificateResponse
    {
        /// <summary>
        /// Gets or sets the certificate content.
        /// </summary>
        /// <value>The content.</value>
        [DataMember]
        public byte[] Content { get; set; }
    }
}
