using Dratavo.Connect.Common.Definitions.FileStoreModels;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities
{
    /// <summary>
    /// Data Structure to transfer certificate and context while deploying to the device
    /// </summary>
    public class CertificateDeployTemplate
    {
        /// <summary>
        /// Gets or sets the file store type for the certificate file
        /// </summary>
        [JsonPropertyName("fileStoreType")]
        public FileStoreType FileStoreType { get; set; }

        /// <summary>
        /// Gets or sets the file store type for the key file
        /// </summary>
        [JsonPropertyName("keyFileStoreType")]
        public FileStoreType KeyFileStoreType { get; set; }

        /// <summary>
        /// Gets or sets the category of the certificate
        /// </summary>
        [JsonPropertyName("certificateCategory")]
        public CertificateCategory CertificateCategory { get; set; }
    }
}
