namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Models
{
    /// <inheritdoc />
    public class McClientIntegrationModel
    {
        /// <summary>
        /// Gets or sets the api client id.
        /// </summary>
        /// <value>
        /// The api client id.
        /// </value>
        public int McApiClientId { get; set; }

        /// <summary>
        /// Gets or sets the certificate data.
        /// </summary>
        /// <value>
        /// The certificate data.
        /// </value>
        public string RCCertificateData { get; set; }

        /// <summary>
        /// Gets or sets the key data.
        /// </summary>
        /// <value>
        /// The key data.
        /// </value>
        public string RCKeyData { get; set; }
    }
}
