using Microsoft.Extensions.DependencyInjection;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Service
{
    /// <summary>
    /// Encrypt/Decrypt data using AES
    /// </summary>
    public interface ICryptoService
    {
        /// <summary>
        /// Encrypt data using AES (Advanced Encryption Standard)
        /// </summary>
        /// <param name="plainText">data which need to be encrypted</param>
        /// <param name="key">key</param>
        /// <param name="initialVector">initial vector</param>
        /// <returns></returns>
        byte[] Encrypt(byte[] plainText, byte[] key, byte[] initialVector);

        /// <summary>
        /// Decrypt data using AES (Advanced Encryption Standard)
        /// </summary>
        /// <param name="cipherText">data which need to be decrypted</param>
        /// <param name="key">key</param>
        /// <param name="initialVector">initial vector</param>
        /// <returns></returns>
        byte[] Decrypt(byte[] cipherText, byte[] key, byte[] initialVector);

        /// <summary>
        /// This function returns the byte stream which has data with encrypted appended with token and Iv
        /// where data Fmt:- (Token,UUIDLen,UUID,Iv,EncryptedData)
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="token"></param>
        /// <param name="appendGuid"></param>
        /// <returns></returns>
        byte[] ReadyForEncrypt(byte[] buffer, string token, bool appendGuid);

        /// <summary>
        /// This function returns the byte array which doesn't have data with encrypted append With token and Iv
        /// where data Fmt:- (Iv,EncryptedData)
        /// </summary>
        /// <param name="encryptedData"></param>
        /// <returns></returns>
        byte[] ReadyForDecrypt(byte[] encryptedData);
        /// <summary>
        /// This function returns the encrypted data with endcryption between session key and Public key of erg proxy
        /// </summary>
        /// <param name="data"></param>
        /// <param name="modulus"></param>
        /// <param name="exponent"></param>
        /// <returns></returns>
        byte[] EncryptSessionWithRSA(byte[] data, string modulus, string exponent);
    }
}
