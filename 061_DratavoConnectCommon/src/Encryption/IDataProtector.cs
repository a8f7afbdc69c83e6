using System.IO;
using System.Threading.Tasks;

namespace Dratavo.Connect.Common.Encryption;

/// <summary>
/// The byte, stream and string overloads cover the same operations. Decrypt suits input known to be
/// encrypted, while the TryDecrypt overloads report failure through their bool result for input
/// that may not be. EnsureIsEncrypted returns an empty string for null or empty input and leaves
/// encrypted text unchanged, so calling it twice gives the same value.
/// </summary>
public interface IDataProtector
{
    /// <summary>
    /// Encrypts a byte array using the current encrypter and key. The size of the encrypted data will always be more than the size of the original data.
    /// </summary>
    byte[] Encrypt(byte[] plaintext);

    /// <summary>
    /// Encrypts a stream using the current encrypter and key. The size of the encrypted data will always be more than the size of the original data.
    /// </summary>
    Task<Stream> EncryptToStreamAsync(Stream protectedStream);

    /// <summary>
    /// Decrypts a byte array using the current encrypter and key.
    /// </summary>
    byte[] Decrypt(byte[] protectedData);

    /// <summary>
    /// Decrypts a stream using the current encrypter and key.
    /// </summary>
    Task<Stream> DecryptFromStreamAsync(Stream protectedStream);

    /// <summary>
    /// Encrypts a string using the current encrypter and key. The size of the encrypted data will always be more than the size of the original data.
    /// </summary>
    string Encrypt(string clearText);

    /// <summary>
    /// Decrypts a string using the current encrypter and key.
    /// </summary>
    string Decrypt(string encryptedText);

    /// <summary>
    /// Attempts to decrypt the given string using the current encrypter and key.
    /// </summary>
    bool TryDecrypt(string encryptedText, out string plaintext);

    /// <summary>
    /// Attempts to decrypt the given bytes using the current encrypter and key.
    /// </summary>
    bool TryDecrypt(byte[] encryptedBytes, out byte[] plaintext);

    /// <summary>
    /// Returns the same string if the text is already encrypted; otherwise, returns the encrypted text. If the text is null or empty, it returns an empty string.
    /// Uses the secret ID suffix to determine which encrypter is associated with the secret ID.
    /// <br />There is no way to verify if the text is planar or encrypted, so wherever you call this, make sure you are passing in the correct text.
    /// </summary>
    /// <param name="possiblyEncryptedText">Text that may or may not be encrypted.</param>
    string EnsureIsEncrypted(string possiblyEncryptedText);
}
