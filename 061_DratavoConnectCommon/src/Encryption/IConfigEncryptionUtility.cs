namespace Dratavo.Connect.Common.Encryption;

/// <summary>
/// Encryption and decryption both go through the ConfigDataProtector exposed here.
/// </summary>
public interface IConfigEncryptionUtility
{
    /// <summary>
    /// The data protector to use for encrypting configs.
    /// </summary>
    BaseDataProtector ConfigDataProtector { get; }

    /// <summary>
    /// Hashes and encrypts a config value using the <see cref="ConfigDataProtector"/>.
    /// </summary>
    string EncryptConfigValue(string unencryptedValue);

    /// <summary>
    /// Decrypts and hashes a config value using the <see cref="ConfigDataProtector"/>.
    /// </summary>
    string DecryptConfigValue(string encryptedValue);
}
