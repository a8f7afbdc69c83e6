/*
 * Encrypts a string to AES ciphertext bytes and decrypts it back. Each call builds its own Aes
 * instance from the caller's key and IV, and text passes through UTF-8 using the StreamWriter and
 * StreamReader defaults. The two methods reverse each other only when both are given the same key
 * and IV.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Dratavo.CloudLink.Common
{
    public static class AESFileEncryptionProvider
    {
        /// <summary>
        /// Encrypts a plaintext string using AES encryption.
        /// </summary>
        /// <param name="plainText">The plaintext string to encrypt.</param>
        /// <param name="key">The encryption key.</param>
        /// <param name="iv">The initialization vector.</param>
        /// <returns>The encrypted byte array.</returns>
        public static byte[] AESEncrypt(string plainText, byte[] key, byte[] iv)
        {
            // An empty string is rejected with ArgumentNullException, just as null is, so empty
            // text can never be encrypted.
            if (plainText == null || plainText.Length <= 0)
                throw new ArgumentNullException(nameof(plainText));
            if (key == null || key.Length == 0)
                throw new ArgumentNullException(nameof(key));
            if (iv == null || iv.Length == 0)
                throw new ArgumentNullException(nameof(iv));

            byte[] encrypted;

            using (var aes = Aes.Create())
            {
                // Aes checks lengths when they are assigned: the key must be 16, 24 or 32 bytes
                // and the IV 16 bytes, or a CryptographicException is thrown.
                aes.Key = key;
                aes.IV = iv;

                var encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                using (var msEncrypt = new MemoryStream())
                using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                {
                    // Disposing the writer flushes it and closes the CryptoStream, which writes
                    // the final padded block. Reading the MemoryStream before this point would
                    // miss that block.
                    using (var swEncryptOuter = new StreamWriter(csEncrypt))
                    {
                        swEncryptOuter.Write(plainText);
                    }
                    // ToArray still works after the MemoryStream has been closed by the
                    // CryptoStream.
                    encrypted = msEncrypt.ToArray();
                }
            }

            return encrypted;
        }

        /// <summary>
        /// Decrypts encrypted data using AES algorithm.
        /// </summary>
        /// <param name="cipherText">The encrypted data to decrypt.</param>
        /// <param name="key">The decryption key.</param>
        /// <param name="iv">The initialization vector.</param>
        /// <returns>The decrypted plain text.</returns>
        public static string AESDecrypt(byte[] cipherText, byte[] key, byte[] iv)
        {
            if (cipherText == null || cipherText.Length == 0)
                throw new ArgumentNullException(nameof(cipherText));
            if (key == null || key.Length == 0)
                throw new ArgumentNullException(nameof(key));
            if (iv == null || iv.Length == 0)
                throw new ArgumentNullException(nameof(iv));

            string plaintext;

            using (var aes = Aes.Create())
            {
                aes.Key = key;
                aes.IV = iv;

                var decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                using (var msDecrypt = new MemoryStream(cipherText))
                using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                {
                    using (var srDecrypt = new StreamReader(csDecrypt))
                    {
                        // A wrong key or IV, or corrupted input, usually fails the padding check
                        // and throws CryptographicException while the reader reads to the end.
                        plaintext = srDecrypt.ReadToEnd();
                    }
                }
            }

            return plaintext;
        }
    }
}
