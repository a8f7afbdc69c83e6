/*
 * Encryption and decryption contract over byte arrays, strings and streams. The TryDecrypt
 * overloads report success through a bool with an out result, and EnsureIsEncrypted takes text
 * that may already be encrypted.
 */
using System.IO;
using System.Threading.Tasks;

namespace Dratavo.IoT.NetStandardCommon.Encryption
{
    public interface IDataProtector
    {
        byte[] Encrypt(byte[] plaintext);
        Task<Stream> EncryptToStreamAsync(Stream protectedStream);
        byte[] Decrypt(byte[] protectedData);
        Task<Stream> DecryptFromStreamAsync(Stream protectedStream);
        string Encrypt(string clearText);
        string Decrypt(string encryptedText);
        bool TryDecrypt(string encryptedText, out string plaintext);
        bool TryDecrypt(byte[] encryptedBytes, out byte[] plaintext);
        string EnsureIsEncrypted(string possiblyEncryptedText);
    }
}
