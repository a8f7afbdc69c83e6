using System.Text.Json.Serialization;
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.Common.Definitions.FileStoreModels;

namespace Dratavo.IoT.Protocols.Utilities.PACommon;

/// <summary>
/// Installer update payload; JSON names are pinned by attributes, so renaming a property keeps the
/// wire format unchanged. The package and the file store root certificate share one encryption key,
/// so both must be decrypted with EncryptionKey.
/// </summary>
public class UpdatePAFromInstallerMessage 
{
    /// <summary>
    /// The file stored attached to the message.
    /// </summary>
    [JsonPropertyName("InstallerPackage")]
    public FileStoreType InstallerPackage { get; set; }
    
    /// <summary>
    /// The key used to encrypt the package.
    /// </summary>
    [JsonPropertyName("EncryptionKey")]
    public string EncryptionKey { get; set; }

    /// <summary>
    /// The connectRootCertificate to install to the MC.
    /// It is encrypted.
    /// </summary>
    [JsonPropertyName("ConnectRootCertificate")]
    public FileType ConnectRootCertificate { get; set; }

    /// <summary>
    /// The password of the connect certificate.
    /// </summary>
    [JsonPropertyName("ConnectRootCertificatePassword")]
    public string ConnectRootCertificatePassword { get; set; }

    /// <summary>
    /// The encrypted contents of the root certificate to install.
    /// It is encrypted with the same key as the whole package.
    /// </summary>
    [JsonPropertyName("FileStoreRootCertificate")]
    public FileType FileStoreRootCertificate { get; set; }
}
