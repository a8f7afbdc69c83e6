namespace Dratavo.IoT.NetStandardCommon.Encryption
{
    public interface IConfigEncryptionUtility
    {
        /// <summary>
        /// The protector used by both config methods below.
        /// </summary>
        BaseDataProtector ConfigDataProtector { get; }

        /// <summary>
        /// This takes the representation of what is stored in the config file and encrypts it for use in memory. This is used for config values
        /// that are stored and read from the config, but require encryption in memory.
        /// </summary>
        /// <param name="unencryptedValue">The unencrypted value</param>
        /// <returns>The value in an encrypted form usable immediately</returns>
        string EncryptConfigValue(string unencryptedValue);

        /// <summary>
        /// This takes the encrypted version of a value and decrypts it and returns the unencrypted value
        /// </summary>
        /// <param name="encryptedValue">The encrypted value</param>
        /// <returns>An unencrypted version usable immediately in memory</returns>
        string DecryptConfigValue(string encryptedValue);
    }
}
