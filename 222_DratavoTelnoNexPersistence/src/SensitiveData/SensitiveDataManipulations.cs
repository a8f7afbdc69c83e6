using Dratavo.SensitiveDataProtection;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace Dratavo.TelnoNex.Persistence.SensitiveData
{
    /// <summary>
    /// Manipulates sensitive data.
    /// </summary>
    /// <remarks>
    /// The class encapsulate all the encryption/decryption logic. It should only be used by database logic to reduce
    /// the chance of leaking sensitive data.
    /// </remarks>
    internal sealed class SensitiveDataManipulations
    {
        private readonly ISensitiveDataEncryptionService _sensitiveDataEncryptionService;
        private readonly IDataKeyService _dataKeyService;

#nullable enable

        /// <summary>
        /// Initializes a new instance of the <see cref="SensitiveDataManipulations"/> class.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public SensitiveDataManipulations(ISensitiveDataEncryptionService sensitiveDataEncryptionService, IDataKeyService dataKeyService)
        {
            _sensitiveDataEncryptionService = sensitiveDataEncryptionService ?? throw new ArgumentNullException(nameof(sensitiveDataEncryptionService));
            _dataKeyService = dataKeyService ?? throw new ArgumentNullException(nameof(dataKeyService));
        }

#nullable restore

        /// <summary>
        /// Encrypts the provided data.
        /// </summary>
        /// <param name="data">The data to encrypt.</param>
        /// <returns>
        /// A tuple composed of the encrypted data and the identifier of the data key used to encrypt the data.
        /// </returns>
        public Tuple<byte[], int> Encrypt(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // Encryption always uses the key that the key service returns by default, and its id
            // must be stored with the ciphertext.
            var dataKey = _dataKeyService.GetKey();

            return Tuple.Create(_sensitiveDataEncryptionService.Encrypt(data, dataKey), dataKey.Id);
        }

        /// <summary>
        /// Decrypts the provided data with the given <paramref name="keyId"/>.
        /// </summary>
        /// <param name="keyId">The data key identifier that should be used to decrypt the protected data.</param>
        /// <param name="data">The data to decrypt.</param>
        /// <returns>An array containing the decrypted data.</returns>
        public byte[] Decrypt(int keyId, byte[] data)
        {
            // Decryption needs the same key id that Encrypt returned for this data.
            return _sensitiveDataEncryptionService.Decrypt(data, _dataKeyService.GetKey(keyId));
        }

        /// <summary>
        /// Encrypts the text using UTF8 and the last data key.
        /// </summary>
        public Tuple<byte[], int> EncryptText(string text)
        {
            // Null text throws from GetBytes before any key is fetched.
            return Encrypt(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// Decrypts the text using UTF8 and the provided data key id.
        /// </summary>
        public string DecryptText(int keyId, byte[] data)
        {
            // Assumes the plaintext was UTF-8, which holds for data written by EncryptText.
            return Encoding.UTF8.GetString(Decrypt(keyId, data));
        }
    }
}
