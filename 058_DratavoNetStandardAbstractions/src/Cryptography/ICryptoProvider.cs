/*
 * Byte-array encryption contract that CryptoProviderExtensions wraps for text.
 */
namespace Dratavo.NetStandard.Abstractions.Cryptography
{
    public interface ICryptoProvider
    {
        byte[] Encrypt(byte[] data);
        byte[] Decrypt(byte[] data);
    }
}
