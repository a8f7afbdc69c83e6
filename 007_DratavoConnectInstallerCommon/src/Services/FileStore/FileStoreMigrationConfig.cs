/*
 * Supplies FileStoreMigration with the protector for the current encryption and the raw bytes of
 * the new key.
 */
using Dratavo.Connect.Common.Encryption;

namespace Dratavo.Connect.Installer.Common.Services.FileStore;

public class FileStoreMigrationConfig
{
    public NgAESDataProtector OldDataProtector { get; set; }
    public byte[] NewDataEncryptionKeyBytes { get; set; }
}
