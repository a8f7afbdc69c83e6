using Dratavo.Connect.Common.Definitions.FileStoreModels;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities
{
    /// <summary>
    /// Data Structure to transfer certificate and context while generating the certificate
    /// </summary>
    public class GeneratedCertificate
    {
        /// <summary>
        /// Parameterless constructor needed so JSON deserialization can create the object.
        /// </summary>
        public GeneratedCertificate()
        {

        }

        /// <summary>
        /// Constructor to create the <see cref="GeneratedCertificate"/>
        /// </summary>
        /// <param name="certificate">Generate Certificate Database Entity</param>
        /// <param name="certificateFile">Certificate File Store Alias</param>
        /// <param name="keyFile">Key File Store Alias</param>
        public GeneratedCertificate(Certificate certificate, FileStoreType certificateFile, FileStoreType keyFile)
        {
            CertificateDatabaseEntity = certificate;
            CertificateFile = certificateFile;
            KeyFile = keyFile;
        }

        /// <summary>
        /// Gets or sets the certificate database entity
        /// </summary>
        [JsonPropertyName("certificateDatabaseEntity")]
        public Certificate CertificateDatabaseEntity { get; set; }

        /// <summary>
        /// Gets or sets the file store type for the certificate file
        /// </summary>
        [JsonPropertyName("certificateFile")]
        public FileStoreType CertificateFile { get; set; }

        /// <summary>
        /// Gets or sets the file store type for the key file
        /// </summary>
        [JsonPropertyName("keyFile")]
        public FileStoreType KeyFile { get; set; }
    }
}
