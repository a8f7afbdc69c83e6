using System.Text.Json.Serialization;
using Dratavo.Connect.Common.Definitions.FileStoreModels;

namespace Dratavo.Connect.Protocols.Stacks.Snmp.Utilities
{
    /// <summary>
    /// Input message from the download certificate service message with SNMP-specific properties for certificate and key types.
    /// </summary>
    public class DownloadCertificateInputMessage
    {
        /// <summary>
        /// The CA certificate file reference to download.
        /// </summary>
        [JsonPropertyName("caCertificate")]
        public FileStoreView? CaCertificate { get; set; }

        /// <summary>
        /// The client certificate file reference to download.
        /// </summary>
        [JsonPropertyName("clientCertificate")]
        public FileStoreView? ClientCertificate { get; set; }

        /// <summary>
        /// The client certificate key file reference to download.
        /// </summary>
        [JsonPropertyName("clientCertificateKey")]
        public FileStoreView? ClientCertificateKey { get; set; }

        /// <summary>
        /// Gets or sets the type of certificate to download (CaCertificate, ClientCertificate).
        /// </summary>
        [JsonPropertyName("certificateType")]
        public string? CertificateType { get; set; }

        /// <summary>
        /// Determines whether the message contains any certificate content to process.
        /// </summary>
        /// <param name="isCaCert">Output parameter indicating if the message contains a CA certificate</param>
        /// <returns>True if at least one certificate URL is available</returns>
        public bool HasCertificates(out bool isCaCert)
        {
            // isCaCert stays false on every path except the CA branch, so callers can read it even
            // when the method returns false.
            isCaCert = false;

            // The CA certificate is checked first and wins: if both a CA and a client pair are
            // present, only the CA result is reported.
            if (CaCertificate != null && !string.IsNullOrEmpty(CaCertificate.Url))
            {
                isCaCert = true;
                return true;
            }
            // A client certificate counts only together with its key; either one alone, or an
            // empty URL on either, gives false.
            if (ClientCertificate != null && !string.IsNullOrEmpty(ClientCertificate.Url)
                && ClientCertificateKey != null && !string.IsNullOrEmpty(ClientCertificateKey.Url))
            {
                return true;
            }

            return false;
        }
    }
}
