using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;

using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.Common.Encryption
{
    /// <summary>
    /// Non-Generic data protector encrypting and decrypting using AES
    /// </summary>
    public class NgAESDataProtector : BaseDataProtector, IDataProtector
    {
        /// <summary>
        /// Builds its logger from the global log manager and hands over to the constructor that
        /// takes a logger.
        /// </summary>
        public NgAESDataProtector(string purpose, byte[] entropy)
            : this(purpose, entropy, GlobalLogManager.CreateLogWrapper<NgAESDataProtector>())
        {
        }

        public NgAESDataProtector(string purpose, byte[] entropy, ILogWrapper log)
            : base(purpose, entropy, log)
        {
        }

        /// <summary>
        /// The key bytes come from the certificate-protected key, and it is unwrapped before the
        /// base class ever sees it.
        /// </summary>
        public NgAESDataProtector(string purpose, string rsaSecuredEncryptionKey, string componentEncryptionCertPath, ILogWrapper log) 
            : base(purpose, EntropyFromCertificate(rsaSecuredEncryptionKey, componentEncryptionCertPath, log), log)
        {
        }

        /// <summary>
        /// Unwraps the stored key with the component certificate. A 32-byte result is used as the
        /// key as it is. Any other length is taken to be the older base64 text form, which is
        /// decrypted again and base64-decoded.
        /// </summary>
        public static byte[] EntropyFromCertificate(string rsaSecuredEncryptionKey, string componentEncryptionCertPath, ILogWrapper log)
        {
            var rsaProtector = new ComponentCertificateDataProtector("secure key encryption key", componentEncryptionCertPath, rsaSecuredEncryptionKey, log);
            // Throws a FormatException if the configured key is not valid base64, so nothing is
            // built with a bad key.
            var certEncryptedKeyBytes = Convert.FromBase64String(rsaSecuredEncryptionKey);
            byte[] decryptedKeyBytes = rsaProtector.Decrypt(certEncryptedKeyBytes);

            // Only a result of exactly ByteKeyLength bytes counts as a raw key. An older key that
            // happens to decrypt to 32 bytes would be misread.
            if(decryptedKeyBytes.Length == NgEncryptionHelper.ByteKeyLength)
            {
                return decryptedKeyBytes; 
            }

            // Else base64 encoded encoded (old unsafe method) keep compatibility for a while
            return Convert.FromBase64String(rsaProtector.Decrypt(rsaSecuredEncryptionKey));
        }

        /// <summary>
        /// Returns null for null input or for any failure, and never throws. Callers have to check
        /// for null.
        /// </summary>
        public override byte[] Encrypt(byte[] clearBytes)
        {
            if (clearBytes == null)
            {
                return null;
            }

            try
            {
                using var clearStream = new MemoryStream(clearBytes);
                // Runs the async path on the thread pool and blocks for the result, so the await
                // inside never needs the caller's synchronization context.
                using var cryptStream = Task.Run(async () => await EncryptToStreamAsync(clearStream).ConfigureAwait(false)).GetAwaiter().GetResult() as MemoryStream;
                return cryptStream?.ToArray();
            }
            catch (Exception e)
            {
                Log.Error($"Error occurred during encryption: {e.Message}");
            }

            return null;
        }

        public override async Task<Stream> EncryptToStreamAsync(Stream clearStream)
        {
            // The result lives in a fresh MemoryStream, so the whole ciphertext is held in memory.
            return await EncryptToStreamAsync(clearStream, new MemoryStream());
        }

        /// <summary>
        /// Encrypts the stream using the specified key length. That can cause memory pressure based on the stream size.
        /// Different encryption algorithms may require different key sizes, and using a size that does not conform to the algorithm requirements may result in failures.
        /// </summary>
        /// <param name="clearStream">clear stream</param>
        /// <param name="encryptedStream">Destination stream</param>
        /// <returns>Encrypted stream</returns>
        public async Task<Stream> EncryptToStreamAsync(Stream clearStream, Stream encryptedStream)
        {
            // A null destination stream is not checked. It throws inside the try block and then
            // again at the Dispose after the catch.
            if (clearStream == null)
            {
                return null;
            }

            try
            {   
                // Aes.Create generates a fresh random IV each time. The same plaintext therefore
                // never gives the same ciphertext.
                using (var aesProvider = Aes.Create())
                {
                    //AES key valid length = 128, 192, 256 bit
                    aesProvider.Key = entropy;

                    // Write the initialization vector in the encrypted output stream
                    var  initializationVector = aesProvider.IV;
                    // Output layout is the IV (16 bytes for AES) followed by the ciphertext.
                    // DecryptFromStreamAsync reads the IV back from this prefix.
                    await encryptedStream.WriteAsync(initializationVector, 0, initializationVector.Length).ConfigureAwait(false);

                    // leaveOpen keeps the destination open. Disposing the CryptoStream writes the
                    // final padded block, so the stream is complete only after this block ends.
                    using (var cryptStream = new CryptoStream(encryptedStream, aesProvider.CreateEncryptor(), CryptoStreamMode.Write, leaveOpen: true))
                    {
                        await clearStream.CopyToAsync(cryptStream).ConfigureAwait(false);  
                    }

                    // Rewinds the destination so the caller reads from the IV. This needs a
                    // seekable destination.
                    encryptedStream.Position = 0;
                    return encryptedStream;
                }
            }
            catch (Exception e)
            {
                Log.Error($"Error occurred during stream encryption: {e.Message}");
            }

            // On failure the destination is disposed and the source is rewound, which allows a
            // retry. A non-seekable source throws here.
            encryptedStream.Dispose();
            clearStream.Position = 0;
            return null;
        }

        public override byte[] Decrypt(byte[] encryptedBytes)
        {
            // Empty input returns null as well, because there is not even an IV to read.
            if (encryptedBytes == null || encryptedBytes.Length == 0)
            {
                return null;
            }

            try
            {
                using var encryptedStream = new MemoryStream(encryptedBytes);
                // Blocks on the async decrypt in the same way as Encrypt. Wrong keys and corrupted
                // data are logged as warnings and return null.
                using var decrypted = Task.Run(async() => await DecryptFromStreamAsync(encryptedStream).ConfigureAwait(false)).GetAwaiter().GetResult() as MemoryStream;
                return decrypted?.ToArray();
            }
            catch (Exception e)
            {
                Log.Warn($"Error occurred during decryption: {e.Message}");
            }
            return null;
        }

        public override async Task<Stream> DecryptFromStreamAsync(Stream encryptedStream)
        {
            // The starting capacity of 0x1000 is 4096 bytes, and the stream grows as needed.
            var decryptedStream = new MemoryStream(0x1000);
            return await DecryptFromStreamAsync(encryptedStream, decryptedStream);
        }

        /// <summary>
        /// Decrypts the stream using the specified key length. That can cause memory pressure based on the stream size.
        /// Different encryption algorithms may require different key sizes, and using a size that does not conform to the algorithm requirements may result in failures.
        /// sets decrypted position at 0.
        /// </summary>
        /// <param name="encryptedStream">Encrypted stream</param>
        /// <returns>Decrypted stream</returns>
        public async Task<Stream> DecryptFromStreamAsync(Stream encryptedStream, Stream clearStream)
        {
            // Reading Length needs a seekable stream. A non-seekable one throws before the try
            // block.
            if (encryptedStream == null || encryptedStream.Length == 0)
            {
                return null;
            }

            try
            {
                using (var aesProvider = Aes.Create())
                {
                    // The IV length comes from the algorithm's default IV (16 bytes), which
                    // matches the prefix written during encryption.
                    var initializationVector = new byte[aesProvider.IV.Length];
                    // A short read is not checked. With a truncated input, decryption fails later
                    // with a padding error.
                    await encryptedStream.ReadAsync(initializationVector, 0, initializationVector.Length).ConfigureAwait(false);
                 
                    // leaveOpen lets the caller keep the encrypted stream, which is rewound if
                    // decryption fails.
                    using (CryptoStream cryptStream = new CryptoStream(encryptedStream, aesProvider.CreateDecryptor(entropy, initializationVector), CryptoStreamMode.Read, leaveOpen:true))
                    {
                        var buffer = new byte[0x1000];
                        var count = 0;

                        while ((count = await cryptStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                        {
                            await clearStream.WriteAsync(buffer, 0, count).ConfigureAwait(false);
                        }

                        // Rewinds the output for the caller. Padding has already been checked on
                        // the final read, so a wrong key never reaches this point.
                        clearStream.Position = 0;
                        return clearStream;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warn($"Error occurred during stream decryption: {e.Message}");
            }

            // On failure the output is disposed and the input is rewound to its start, IV
            // included.
            clearStream.Dispose();
            encryptedStream.Position = 0;
            return null;
        }
    }
}
