namespace Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Requests
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Adds certificate bytes for a named user; routing data comes from RoutableRequest.
    /// </summary>
    [DataContract]
    public class AddCertificateRequest : RoutableRequest
    {
        /// <summary>
        /// The username
        /// </summary>
        [DataMember]
        public string UserName { get; set; }

        /// <summary>
        /// The content of the certificate that is being added to AD
        /// </summary>
        [DataMember]
        public byte[] CertificateContent { get; set; }
    }
}
