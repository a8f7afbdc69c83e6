namespace Dratavo.Connect.ManagementServer.Services.Encryption;

/// <summary>
/// Encrypts and decrypts application data; Initialize must run first.
/// </summary>
public interface IEncryptionService
{
    /// <summary>
    /// It *needs* to be called before any other operation
    /// </summary>
    void Initialize();

    string Encrypt(string plaintext);
    byte[] Encrypt(byte[] plaintext);

    /// <summary>
    /// Decrypt throws on failure, while the TryDecrypt overloads return false instead.
    /// </summary>
    string Decrypt(string protectedData);
    bool TryDecrypt(string protectedData, out string plaintext);
    bool TryDecrypt(byte[] protectedData, out byte[] plaintext);

    /// <summary>
    /// Use for application configuration only. DO NOT USE IT ELSEWHERE!!
    /// </summary>
    string EncryptForConfig(string plaintext);

    /// <summary>
    /// Use for application configuration only. DO NOT USE IT ELSEWHERE!!
    /// </summary>
    string DecryptFromConfig(string protectedData);
    /// <summary>
    /// Returns false instead of throwing when config data cannot be decrypted.
    /// </summary>
    bool TryDecryptFromConfig(string protectedData, out string plaintext);

    /// <summary>
    /// Use for application configuration only. DO NOT USE IT ELSEWHERE!!
    /// </summary>
    byte[] EncryptForConfig(byte[] plainData);

    /// <summary>
    /// Use for application configuration only. DO NOT USE IT ELSEWHERE!!
    /// </summary>
    byte[] DecryptFromConfig(byte[] protectedData);
}
