namespace Dratavo.HelpDesk.Framework.Core.Cryptography
{
    /// <summary>
    /// An asymmetric key that protects secrets stored in the databases.
    /// </summary>
    public interface IRsaKey
    {
        bool TryEncrypt64(string plainText, out string encryptedBase64);

        bool TryDecrypt64(string encryptedBase64, out string plainText);
    }
}
