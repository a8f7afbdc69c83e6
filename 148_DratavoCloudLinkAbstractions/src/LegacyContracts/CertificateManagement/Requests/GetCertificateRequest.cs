using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement.Requests
{
    /// <summary>
    /// Represents the request for GetCertificate.
    /// </summary>
    [DataContract]
    public class GetCertificateRequest : RoutableRequest
    {
        /// <summary>
        /// Gets or sets the certificate template.
        /// </summary>
        /// <value>The certificate template.</value>
        [DataMember]
        public CertificateTemplate CertificateTemplate { get; set; }

        /// <summary>
        /// Gets or sets the subject parameters.
        /// </summary>
        /// <value>The subject parameters.</value>
        [DataMember]
        public IDictionary<string, string> SubjectParameters { get; set; }

        /// <summary>
        /// Gets or sets the user certificate credential hash information.
        /// </summary>
        /// <value>
        /// The user certificate credential hash.
        /// </value>
        [DataMember]
        public string UserCertificateCredentialHash { get; set; }

        /// <summary>
        /// Gets or sets the request message.
        /// </summary>
        /// <value>
        /// The request message.
        /// </value>
        [DataMember]
        public string RequestMessage { get; set; }
    }
}
