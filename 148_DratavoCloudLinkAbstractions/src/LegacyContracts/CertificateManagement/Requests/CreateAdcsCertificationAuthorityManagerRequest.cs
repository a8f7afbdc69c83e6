using System.Runtime.Serialization;

namespace Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement.Requests
{
    /// <summary>
    /// Represents the request for CreateAdcsCertificationAuthorityManager.
    /// </summary>
    [DataContract]
    public class CreateAdcsCertificationAuthorityManagerRequest
    {
        /// <summary>
        /// Gets or sets the configuration.
        /// </summary>
        /// <value>The configuration.</value>
        [DataMember]
        public AdcsCertificationAuthorityManagerConfiguration Configuration { get; set; }
    }
}
