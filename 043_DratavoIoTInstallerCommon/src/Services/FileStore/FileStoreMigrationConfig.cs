/*
 * Supplies the existing data protector and the raw bytes of the new encryption key.
 */
using Dratavo.IoT.Common.Encryption;

namespace Dratavo.IoT.Installer.Common.Services.FileStore;

public class FileStoreMigrationConfig
{
    public NgAESDataProtector OldDataProtector { get; set; }
    public byte[] NewDataEncryptionKeyBytes { get; set; }
}
