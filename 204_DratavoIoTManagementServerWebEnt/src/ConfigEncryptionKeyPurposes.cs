using System.Security.Cryptography;

namespace Dratavo.IoT.ManagementServer.WebEntities;

/// <summary>
/// Enum for encryption key purposes 
/// </summary>
public enum ConfigEncryptionKeyPurposes
{
    /// <summary>
    /// The MS encryption key purpose
    /// </summary>
    MsEncryptionKey = 1
}
