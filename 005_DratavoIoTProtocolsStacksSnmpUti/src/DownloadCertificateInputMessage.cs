using System.Text.Json.Serialization;
using Dratavo.IoT.Common.Definitions.FileStoreModels;

namespace Dratavo.IoT.Protocols.Stacks.Snmp.Utilities
{
    /// <summary>
    /// Represents the input message for downloading a certificate via SNMP protocol.
    /// </summary>
    public class DownloadCertificateInputMessage
    {
        /// <summary>
        /// Gets or sets the certificate authority (CA) certificate view.
        /// Will be available if certificate type is ca_pki.
        /// </summary>
        [JsonPropertyName("caCertificate")]
        public FileStoreView CaCertificate { get; set; }

        /// <summary>
        /// Gets or sets the client certificate view.
        /// Will be available if certificate type is client_pki.
        /// </summary>
        [JsonPropertyName("clientCertificate")]
        public FileStoreView ClientCertificate { get; set; }

        /// <summary>
        /// Gets or sets the client certificate key view.
        /// Will be available if certificate type is client_pki.
        /// </summary>
        [JsonPropertyName("clientCertificateKey")]
        public FileStoreView ClientCertificateKey { get; set; }

        /// <summary>
        /// Gets or sets the certificate type of the certificate we are trying to download.
        /// Can be ca_pki or client_pki.
        /// </summary>
        [JsonPropertyName("certificateType")]
        public string CertificateType { get; set; }

        /// <summary>
        /// Method to check whether the Certificate is CA cert or Client cert
        /// </summary>
        /// <param name="isCaCert">isCaCert</param>
        /// <returns>Is a Valid Certificate</returns>
        public bool HasCertificates(out bool isCaCert)
        {
            // isCaCert stays false whenever the method returns false or the client pair is chosen.
            isCaCert = false;

            // The CA certificate wins: when its URL is set, the client certificate and key are not
            // examined at all.
            if ((CaCertificate != null) && (!string.IsNullOrEmpty(CaCertificate.Url)))
            {
                isCaCert = true;
                return true;
            }
            else if ((ClientCertificate != null) && !string.IsNullOrEmpty(ClientCertificate.Url) && (ClientCertificateKey != null) && !string.IsNullOrEmpty(ClientCertificateKey.Url))
            {
                return true;
            }

            // CertificateType is not consulted here, so the outcome rests only on which URLs are
            // present.
            return false;
        }
    }
}
