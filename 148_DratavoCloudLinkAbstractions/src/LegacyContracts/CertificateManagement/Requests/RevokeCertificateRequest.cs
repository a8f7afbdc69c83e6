using System.Runtime.Serialization;

namespace Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement.Requests
{
    /// <summary>
    /// Represents the request for RevokeCertificate.
    /// </summary>
    [DataContract]
    public class RevokeCertificateRequest : RoutableRequest
    {
        /// <summary>
        /// Gets or sets the name of the subject.
        /// </summary>
        /// <value>The name of the subject.</value>
        [DataMember]
        public string SubjectName { get; set; }
    }
}
