namespace Dratavo.IoT.ManagementServer.Services.Encryption;

/// <summary>
/// Service for encrypting and decrypting sensitive data (passwords, API keys, tokens).
/// </summary>
/// <remarks>
/// This service handles:
/// 1. Encryption key management (generation and secure storage)
/// 2. Password/data encryption using AES-GCM 256-bit
/// 3. Password/data decryption
/// 4. Legacy password migration (base64 to encrypted)
/// </remarks>
public interface IEncryptionService
{
    /// <summary>
    /// Initializes the encryption key.
    /// Generates a new key if one doesn't exist.
    /// </summary>
    void Initialize();

    /// <summary>
    /// Encrypts an ASCII string.
    /// </summary>
    /// <param name="plaintext">ASCII string to encrypt.</param>
    /// <returns>Base64-encoded protected data containing version + nonce + cipherText + tag.</returns>
    string Encrypt(string plaintext);
    /// <summary>
    /// Encrypts a byte array using encryption key.
    /// </summary>
    byte[] Encrypt(byte[] plaintext);

    /// <summary>
    /// Decrypts protected data.
    /// </summary>
    /// <param name="protectedData">Base64-encoded protected blob.</param>
    /// <returns>Plaintext.</returns>
    /// <exception cref="System.Security.Cryptography.CryptographicException">If decryption fails (bad key, bad version, corrupted data).</exception>
    string Decrypt(string protectedData);

    /// <summary>
    /// Attempts to decrypt protected data without throwing.
    /// </summary>
    /// <param name="protectedData">Base64-encoded protected blob.</param>
    /// <param name="plaintext">Decrypted ASCII plaintext if successful.</param>
    /// <returns>True if decryption succeeded, false otherwise.</returns>
    bool TryDecrypt(string protectedData, out string plaintext);
    /// <summary>
    /// Attempts to decrypt the specified protected data and outputs the resulting plaintext if successful.
    /// </summary>
    /// <param name="protectedData">The encrypted bytes to decrypt.</param>
    /// <param name="plaintext">When this method returns, contains the decrypted bytes if decryption succeeded; otherwise, the value is undefined and
    /// may be null.</param>
    /// <returns>true if decryption succeeded; otherwise, false.</returns>
    bool TryDecrypt(byte[] protectedData, out byte[] plaintext);
    /// <summary>
    /// Encrypts a string value for storage in configuration files.
    /// </summary>
    /// <param name="plaintext">The plaintext value to encrypt.</param>
    /// <returns>Base64-encoded encrypted value with DRATAVO prefix.</returns>
    string EncryptForConfig(string plaintext);
    /// <summary>
    /// Decrypts a string value that was encrypted for configuration storage.
    /// </summary>
    /// <param name="protectedData">The encrypted value to decrypt.</param>
    /// <returns>Decrypted plaintext value.</returns>
    /// <exception cref="System.Security.Cryptography.CryptographicException">If decryption fails.</exception>
    string DecryptFromConfig(string protectedData);
    /// <summary>
    /// Attempts to decrypt a configuration value without throwing.
    /// </summary>
    /// <param name="protectedData">The encrypted value to decrypt.</param>
    /// <param name="plaintext">Decrypted ASCII plaintext if successful.</param>
    /// <returns>True if decryption succeeded, false otherwise.</returns>
    bool TryDecryptFromConfig(string protectedData, out string plaintext);

    /// <summary>
    /// Encrypts byte array data for storage in configuration files.
    /// </summary>
    /// <param name="plainData">The byte array to encrypt.</param>
    /// <returns>Encrypted byte array with DRATAVO prefix.</returns>
    byte[] EncryptForConfig(byte[] plainData);

    /// <summary>
    /// Decrypts byte array data that was encrypted for configuration storage.
    /// </summary>
    /// <param name="protectedData">The encrypted byte array to decrypt.</param>
    /// <returns>Decrypted plaintext byte array.</returns>
    /// <exception cref="System.Security.Cryptography.CryptographicException">If decryption fails.</exception>
    byte[] DecryptFromConfig(byte[] protectedData);
}
