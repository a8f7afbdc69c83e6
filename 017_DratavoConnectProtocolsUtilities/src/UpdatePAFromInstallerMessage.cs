/*
 * Carries what an installer supplies to update the PA: the installer package from the file store,
 * an encryption key, the root certificate with its password, and the file store root certificate.
 * Each is under a fixed JSON name. Unlike the other messages in this namespace, it has no
 * Serialize method of its own.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Common.Definitions.FileStoreModels;
using Dratavo.Connect.Common.Json;

namespace Dratavo.Connect.Protocols.Utilities.PACommon
{
    public class UpdatePAFromInstallerMessage
    {
        [JsonPropertyName("InstallerPackage")]
        public FileStoreType InstallerPackage { get; set; }

        [JsonPropertyName("EncryptionKey")]
        public string EncryptionKey { get; set; }

        [JsonPropertyName("ConnectRootCertificate")]
        public FileType ConnectRootCertificate { get; set; }

        [JsonPropertyName("ConnectRootCertificatePassword")]
        public string ConnectRootCertificatePassword { get; set; }

        [JsonPropertyName("FileStoreRootCertificate")]
        public FileType FileStoreRootCertificate { get; set; }
    }
}
