using System;
using System.IO;
using System.Threading.Tasks;
using System.Text;
using Dratavo.IoT.NetStandardCommon.Logging;

namespace Dratavo.IoT.NetStandardCommon.Encryption
{
    /// <summary>
    /// Base for protectors. The string overloads wrap the byte-level Encrypt and Decrypt with UTF-8
    /// and Base64, and they log and return null instead of throwing.
    /// </summary>
    public abstract class BaseDataProtector
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BaseDataProtector" /> class.
        /// </summary>
        /// <param name="purpose">The purpose of this instance.</param>
        /// <param name="entropy">The entropy byte array.</param>
        /// <param name="log">The log wrapper.</param>
        protected BaseDataProtector(string purpose, byte[] entropy, ILogWrapper log)
        {
            this.entropy = entropy;
            Purpose = purpose;
            Log = log;
        }

        /// <summary>
        /// Encrypts the specified clear text.
        /// </summary>
        /// <param name="plaintext">The bytes to encrypt.</param>
        /// <returns>The encrypted bytes.</returns>
        public abstract byte[] Encrypt( byte[] plaintext );

        /// <summary>
        /// Encrypts the specified clear text to stream.
        /// </summary>
        /// <param name="protectedStream">The bytes to encrypt.</param>
        public abstract Task<Stream> EncryptToStreamAsync( Stream protectedStream );

        /// <summary>
        /// Decrypt the specified encrypted text.
        /// </summary>
        /// <param name="protectedData">The bytes to decrypt.</param>
        public abstract byte[] Decrypt( byte[] protectedData );

        /// <summary>
        /// Decrypt the specified encrypted text from stream.
        /// </summary>
        /// <param name="protectedStream">The bytes to decrypt.</param>
        public abstract Task<Stream> DecryptFromStreamAsync( Stream protectedStream );

        public string Purpose { get; set; }

        /// <summary>
        /// Encrypts the specified clear text.
        /// </summary>
        /// <param name="clearText">The clear text.</param>
        /// <returns>
        /// Encrypted text.
        /// </returns>
        public virtual string Encrypt( string clearText )
        {
            if (clearText == null)
            {
                return null;
            }

            try
            {
                byte[] clearBytes = Encoding.UTF8.GetBytes( clearText );
                return Convert.ToBase64String(Encrypt(clearBytes));
            }
            catch (Exception ex)
            {
                // Any failure is swallowed here. Callers tell it apart from success only by a null
                // result.
                Log.Error( "Error occurred during encryption: " + ex.Message );
                return null;
            }
        }

        /// <summary>
        /// Decrypts the specified protected text.
        /// </summary>
        /// <param name="encryptedText">The protected text.</param>
        /// <returns>Clear text.</returns>
        public virtual string Decrypt( string encryptedText )
        {
            // An empty string round-trips as empty, while whitespace-only input counts as not
            // decryptable and gives null.
            if ( encryptedText == string.Empty )
            {
                return string.Empty;
            }

            // Whitespace only at this point, since empty was handled above.
            if (string.IsNullOrWhiteSpace( encryptedText ))
            {
                return null;
            }

            try
            {
                // Input that is not Base64, or a failed decryption, ends in the catch and gives
                // null.
                byte[] encryptedBytes = Convert.FromBase64String( encryptedText );
                byte[] decrypted = Decrypt( encryptedBytes );
                return Encoding.UTF8.GetString( decrypted );
            }
            catch (Exception ex)
            {
                Log.Error( "Error occurred during decryption: " + ex.Message );
                return null;
            }
        }

        /// <summary>
        /// Tries to decrypt the specified base-64 encoded text. Upon decryption failure plaintext gets set.
        /// </summary>
        /// <param name="encryptedText">The base-64 encoded text.</param>
        /// <param name="plaintext">The plaintext.</param>
        public virtual bool TryDecrypt( string encryptedText, out string plaintext )
        {
            // The result is true only when decryption gave non-null. An empty string counts as
            // success.
            plaintext = Decrypt( encryptedText );
            return plaintext != null;
        }

        public virtual bool TryDecrypt( byte[] encryptedBytes, out byte[] plaintext )
        {
            try
            {
                plaintext = Decrypt( encryptedBytes );
            }
            catch (Exception ex)
            {
                Log.Error( "Error occurred during decryption: " + ex.Message );
                plaintext = null;
                return false;
            }
            return plaintext != null;
        }

        /// <summary>
        /// Ensures the text is encrypted.
        /// </summary>
        /// <param name="possiblyEncryptedText">The possibly encrypted text.</param>
        public virtual string EnsureIsEncrypted( string possiblyEncryptedText )
        {
            string ignored;
            // Text that already decrypts is returned unchanged; anything else is encrypted. Null
            // input encrypts to null.
            return TryDecrypt( possiblyEncryptedText, out ignored ) ? possiblyEncryptedText : Encrypt( possiblyEncryptedText );
        }

        /// <summary>
        /// The entropy byte array.
        /// </summary>
        protected byte[] entropy;
        protected readonly ILogWrapper Log;
    }
}
