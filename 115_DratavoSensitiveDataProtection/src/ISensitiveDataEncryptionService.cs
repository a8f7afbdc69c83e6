namespace Dratavo.SensitiveDataProtection
{
    using Dratavo.SensitiveDataProtection.Model;

    /// <summary>
    /// Provides encryption and decryption functionality for sensitive data
    /// using the specified data encryption key (DEK).
    /// </summary>
    public interface ISensitiveDataEncryptionService
    {
        /// <summary>
        /// Encrypts the specified plaintext data using the given data key.
        /// </summary>
        /// <param name="plainData">The raw data to encrypt.</param>
        /// <param name="dataKey">The data encryption key (DEK) to use.</param>
        /// <returns>The encrypted ciphertext bytes.</returns>
        byte[] Encrypt(byte[] plainData, DataKey dataKey);

        /// <summary>
        /// Decrypts the specified ciphertext bytes using the given data key.
        /// </summary>
        /// <param name="encryptedData">The encrypted bytes to decrypt.</param>
        /// <param name="dataKey">The data encryption key (DEK) used to decrypt.</param>
        /// <returns>The decrypted plaintext bytes.</returns>
        byte[] Decrypt(byte[] encryptedData, DataKey dataKey);
    }
}
