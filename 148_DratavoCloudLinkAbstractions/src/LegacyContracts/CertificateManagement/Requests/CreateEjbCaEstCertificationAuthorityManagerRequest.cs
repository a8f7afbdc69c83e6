namespace Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement.Requests
{
    /// <summary>
    /// Represents the request for CreateEjbCaEstCertificationAuthorityManager.
    /// </summary>
    public class CreateEjbCaEstCertificationAuthorityManagerRequest
    {
        /// <summary>
        /// Gets or sets the configuration.
        /// </summary>
        /// <value>The configuration.</value>
        public EstConfiguration Configuration { get; set; }
    }
}
