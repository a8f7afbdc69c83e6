using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement
{
    /// <summary>
    /// Represents a certificate template used by a certification authority.
    /// </summary>
    [DataContract]
    public class CertificateTemplate
    {
        /// <summary>
        /// Gets the name of the certificate template.
        /// </summary>
        /// <value>The name.</value>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the name of the certification authority template.
        /// </summary>
        /// <value>The name of the certification authority template.</value>
        [DataMember]
        public string CertificationAuthorityTemplateName { get; set; }

        /// <summary>
        /// Gets or sets the target certificate.
        /// </summary>
        /// <value>The certificate target.</value>
        [DataMember]
        public CertificateTarget CertificateTarget { get; set; }

        /// <summary>
        /// Gets or sets the subject template.
        /// </summary>
        /// <value>The subject template.</value>
        [DataMember]
        public string SubjectTemplate { get; set; }

        /// <summary>
        /// Gets or sets the alternative subject template.
        /// </summary>
        /// <value>The alternative subject template.</value>
        [DataMember]
        public string AlternativeSubjectTemplate { get; set; }

        /// <summary>
        /// Gets or sets the certificate usage.
        /// </summary>
        /// <value>The certificate usage.</value>
        [DataMember]
        public X509KeyUsageFlags CertificateUsage { get; set; }

        /// <summary>
        /// Gets or sets the size of the key.
        /// </summary>
        /// <value>The size of the key.</value>
        [DataMember]
        public int KeySize { get; set; }
    }
}
