namespace Dratavo.HelpDesk.Framework.Core.Cryptography
{
    using System;
    using System.Security.Cryptography;
    using System.Text;
    using log4net;

    /// <summary>
    /// RSA key kept in a named key container of the machine key store, created on first use, so every
    /// service of the machine that names the same container reads the same secrets.
    /// </summary>
    public class RsaKey : IRsaKey
    {
        private const int KeySize = 2048;

        private static readonly ILog Log = LogManager.GetLogger(typeof(RsaKey));

        public RsaKey(string keyContainerName)
        {
            if (string.IsNullOrEmpty(keyContainerName))
            {
                throw new ArgumentNullException(nameof(keyContainerName));
            }

            KeyContainerName = keyContainerName;
        }

        public string KeyContainerName { get; private set; }

        public bool TryEncrypt64(string plainText, out string encryptedBase64)
        {
            encryptedBase64 = null;
            try
            {
                using (var rsa = OpenKey())
                {
                    // OAEP padding with a 2048-bit key limits input to 214 bytes under SHA-1 (256
                    // - 2*20 - 2); longer text fails here and returns false. A null plainText
                    // throws from GetBytes, which is not caught.
                    encryptedBase64 = Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(plainText), true));
                    return true;
                }
            }
            catch (CryptographicException exception)
            {
                Log.Error("Encryption with key container " + KeyContainerName + " failed.", exception);
                return false;
            }
        }

        public bool TryDecrypt64(string encryptedBase64, out string plainText)
        {
            plainText = null;
            try
            {
                using (var rsa = OpenKey())
                {
                    // Malformed base64 raises FormatException and returns false; a null input
                    // throws ArgumentNullException, which is not caught.
                    plainText = Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(encryptedBase64), true));
                    return true;
                }
            }
            catch (Exception exception) when (exception is CryptographicException || exception is FormatException)
            {
                Log.Error("Decryption with key container " + KeyContainerName + " failed.", exception);
                return false;
            }
        }

        private RSACryptoServiceProvider OpenKey()
        {
            var parameters = new CspParameters
            {
                KeyContainerName = KeyContainerName,
                Flags = CspProviderFlags.UseMachineKeyStore
            };
            // The key is created in the container when none exists, and KeySize applies only then.
            // PersistKeyInCsp keeps the key after disposal.
            return new RSACryptoServiceProvider(KeySize, parameters) { PersistKeyInCsp = true };
        }
    }
}
