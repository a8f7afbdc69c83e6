/*
 * Encrypts and decrypts byte arrays with RSA OAEP using SHA-512 and the RSA key of a component
 * certificate, which is either passed in or loaded from a PFX file whose password is the SHA-512
 * hex hash of a supplied key string. The byte methods back the string, try and ensure helpers
 * inherited from BaseDataProtector. Both stream methods throw NotImplementedException.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Dratavo.IoT.NetStandardCommon.Logging;

namespace Dratavo.IoT.NetStandardCommon.Encryption
{
    public class ComponentCertificateDataProtector : BaseDataProtector
    {
        /// <summary>
        /// Encryption padding to use with component-owned certificate
        /// </summary>
        public static readonly RSAEncryptionPadding EncryptionPadding = RSAEncryptionPadding.OaepSHA512;

        /// <summary>
        /// Name of the component encryption certificate belonging to the SDK client component.
        /// </summary>
        public const string ComponentEncryptionCertificateName = "encryption.pfx";

        /// <summary>
        /// Chains to the certificate constructor; ReadCertificateFile is static so it can run
        /// inside the constructor initializer.
        /// </summary>
        public ComponentCertificateDataProtector( string purpose, string path, string keyEncryptionKeySecured, ILogWrapper log )
            : this (purpose, ReadCertificateFile(path, keyEncryptionKeySecured), log )
        {            
        }

        public ComponentCertificateDataProtector( string purpose, X509Certificate2 componentEncryptionCert, ILogWrapper log )
            : base( purpose, null, log )
        {
            ComponentPrivateKey = componentEncryptionCert.GetRSAPrivateKey();

            if (ComponentPrivateKey == null)
            {
                throw new FileNotFoundException("Component encryption certificate for component does not have a private key");
            }
            // An expired certificate is still used; the only effect is a logged warning.
            if (componentEncryptionCert.NotAfter < DateTime.UtcNow)
            {
                Log.Warn("Component encryption certificate has expired");
            }
        }

        private static X509Certificate2 ReadCertificateFile( string path, string keyEncryptionKeySecured )
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("Component encryption certificate has not been created");
            }

            if (string.IsNullOrWhiteSpace(keyEncryptionKeySecured))
            {
                throw new ArgumentNullException("keyEncryptionKeySecured", "Component does not have a key encryption key");
            }
           
            // The PFX password is the lowercase hex SHA-512 digest of the key string, 128
            // characters long, not the string itself.
            string keyEncryptionHash = HashHelper.ComputeSha512Hash( keyEncryptionKeySecured );
            return new X509Certificate2(path, keyEncryptionHash);
        }

        private RSA ComponentPrivateKey { get; }

        public override byte[] Encrypt( byte[] clearBytes )
        {
            if (clearBytes == null)
            {
                return null;
            }

            // Empty input maps to empty output without touching the key; Decrypt mirrors this, so
            // an empty array round-trips.
            if (clearBytes.Length == 0)
            {
                return new byte[0];
            }

            // OAEP caps the input at the key size in bytes minus 130; with a 2048-bit key that is
            // 256 - 2*64 - 2 = 126 bytes, and longer input throws.
            return ComponentPrivateKey.Encrypt( clearBytes, EncryptionPadding );
        }

        public override Task<Stream> EncryptToStreamAsync( Stream protectedStream )
        {
            throw new NotImplementedException( "Encrypting RSA to stream is not supported" );
        }

        public override byte[] Decrypt( byte[] encryptedBytes )
        {
            if (encryptedBytes == null)
            {
                return null;
            }

            if (encryptedBytes.Length == 0)
            {
                return new byte[0];
            }

            return ComponentPrivateKey.Decrypt( encryptedBytes, EncryptionPadding );
        }

        public override Task<Stream> DecryptFromStreamAsync( Stream protectedStream )
        {
            throw new NotImplementedException( "Decrypting RSA from stream is not supported" );
        }
    }
}
