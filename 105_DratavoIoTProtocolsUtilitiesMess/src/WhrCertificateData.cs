namespace Dratavo.IoT.Protocols.Utilities.Messages
{
    using Dratavo.IoT.Common.Certificate;

    /// <summary>
    /// Contains data about certificate comming from the plugin.
    /// </summary>
    public class WhrCertificateData
    {
        /// <summary>
        /// Gets or sets information about certificate
        /// </summary>
        public CertificateInfo CertInfo { get; set; }

        /// <summary>
        /// Gets or sets certificate deployment transaction.
        /// </summary>
        public uint TransactionId { get; set; }

        /// <summary>
        /// Gets or sets the Api Id associated.
        /// </summary>
        public string ApiId { get; set; }

        /// <summary>
        /// Gets or sets the certificate deployment result.
        /// </summary>
        public CertActionStatus Status { get; set; }
    }

    /// <summary>
    /// Deploy certificate status.
    /// </summary>
    public enum CertActionStatus
    {
        /// <summary>
        /// Unknown State
        /// </summary>
        Unknown,

        /// <summary>
        /// Certificate Deployed successfully.
        /// </summary>
        Deployed,

        /// <summary>
        /// Deployment Failed.
        /// </summary>
        DeploymentFailed,

        /// <summary>
        /// ready to be activated.
        /// </summary>
        ReadyToActivate,

        /// <summary>
        /// activation failed.
        /// </summary>
        ActivationRequestFailed,

        /// <summary>
        /// Activation cancelled.
        /// </summary>
        ActivationCancelled
    }
}
