/*
 * Creates and unwraps a component's encryption keys. GenerateEncryptionCertForComponent asks the
 * supplied ICertificateUtilities for a self-signed 4096-bit certificate with its key attached. It
 * then makes a random key-encryption key (KEK) and encrypts it with that certificate's RSA key. It
 * also makes a random data-encryption key (DEK) and encrypts it under the KEK with AES.
 * GenerateDekByEncryptionCertForComponent reverses the first step: it recovers the KEK from the
 * certificate's private key and issues a fresh DEK under it. The password string is the SHA-512
 * hash of the base64 encrypted KEK, so it can be rebuilt from the stored KEK string alone.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Dratavo.IoT.Common.Legacy.Encryption;
using Dratavo.IoT.NetStandardCommon.Certificate;
using Dratavo.IoT.NetStandardCommon.Encryption;

namespace Dratavo.IoT.Common.Certificate
{
    public class CertificateEncryptionUtilities: ICertificateEncryptionUtilities
    {
        /// <summary>
        /// Passed as keyStrength to GenerateCACertificate, overriding its 2048-bit default.
        /// </summary>
        private const int EncryptionCertificateKeyStrength = 4096;
        private const string ComponentEncryptionCertCommonNamePrefix = "SOTICONNECT_COMPONENT_KEY";
        private const string ComponentEncryptionCertFriendlyNamePrefix = "Dratavo Connect Component Key";
        
        public (X509Certificate2 encryptionCert, string secureKeyEncryption) GenerateEncryptionCertForComponent( string componentName, int numYearsValid,
            ICertificateUtilities certificateUtilities, out string keyEncryptionKeySecured, out byte[] keyEncryptionKeyBytes, out string dataEncryptionKeySecured,
            out byte[] dataEncryptionKeyBytes )
        {
            var componentEncryptionCertSubjectName =
                new X500DistinguishedName( $"CN={GetCommonNameForComponentEncryptionCert( componentName )}, O=DRATAVO Labs, L=Exampleville, S=ON, C=CA" );
            var (encryptionCert, encryptionCertKeyParams) =
                certificateUtilities.GenerateCACertificate( componentEncryptionCertSubjectName, GetFriendlyNameForComponentEncryptionCert( componentName ),
                    numYearsValid, includeKey: true, keyStrength: EncryptionCertificateKeyStrength );

            // Rebuilds an RSA object from the exported parameters, so the KEK is encrypted with
            // the same key pair the certificate carries.
            var keyFromCert = RSA.Create( encryptionCertKeyParams );

            var kek = EncryptionHelperLegacy.CreateEncryptionKeyBytes();
            // The padding must match the one used by Decrypt in
            // GenerateDekByEncryptionCertForComponent, or the KEK cannot be recovered.
            var encryptedKek = keyFromCert.Encrypt( kek, ComponentCertificateDataProtector.EncryptionPadding );
            keyEncryptionKeyBytes = kek;
            
            var base64KekEncrypted = Convert.ToBase64String( encryptedKek );

            // Hashes the base64 text, not the raw KEK, so any holder of keyEncryptionKeySecured
            // can derive the same value through BuildEncryptionCertPassword.
            var secureKeyEncryption = BuildEncryptionCertPassword( base64KekEncrypted );

            keyEncryptionKeySecured = base64KekEncrypted;

            var dek = EncryptionHelperLegacy.CreateEncryptionKeyBytes();
            dataEncryptionKeyBytes = dek;
            // The DEK is only stored encrypted under the KEK. Reading it back needs the KEK, which
            // in turn needs the certificate's private key.
            var encryptedDek = new AESDataProtectorLegacy( "secure data encryption key", kek ).Encrypt( dek );
            dataEncryptionKeySecured = Convert.ToBase64String( encryptedDek );
            
            return (encryptionCert, secureKeyEncryption);
        }

        /// <summary>
        /// cert must carry an RSA private key, and base64KekEncrypted is the
        /// keyEncryptionKeySecured string from GenerateEncryptionCertForComponent. Each call yields
        /// a new random DEK, not the one created earlier.
        /// </summary>
        public void GenerateDekByEncryptionCertForComponent( X509Certificate2 cert, string base64KekEncrypted, out string dataEncryptionKeySecured,
            out byte[] dataEncryptionKeyBytes )
        {
            
            var privateKey = cert.GetRSAPrivateKey();
            var encryptedKek = Convert.FromBase64String( base64KekEncrypted );
            
            // A certificate other than the one that wrapped the KEK fails here with a
            // cryptographic exception.
            var kek = privateKey.Decrypt( encryptedKek, ComponentCertificateDataProtector.EncryptionPadding );
            
            var dek = EncryptionHelperLegacy.CreateEncryptionKeyBytes();
            dataEncryptionKeyBytes = dek;
            var encryptedDek = new AESDataProtectorLegacy( "secure data encryption key", kek ).Encrypt( dek );
            dataEncryptionKeySecured = Convert.ToBase64String( encryptedDek );
        }
        
        /// <summary>
        /// Computes the SHA-512 hash string of the secure encryption key.
        /// </summary>
        /// <param name="baseString">The base64 encoded kek.</param>
        /// <returns>The password to use to load the encryption certificate.</returns>
        public string BuildEncryptionCertPassword(string baseString)
        {
            return HashHelper.ComputeSha512Hash(baseString);
        }

        private string GetCommonNameForComponentEncryptionCert( string componentName )
        {
            // For example, "Gateway" gives "SOTICONNECT_COMPONENT_KEY_Gateway", which becomes the
            // CN of the subject name.
            return $"{ComponentEncryptionCertCommonNamePrefix}_{componentName}";
        }

        private string GetFriendlyNameForComponentEncryptionCert( string componentName )
        {
            // For example, "Gateway" gives "Dratavo Connect Component Key - Gateway".
            return $"{ComponentEncryptionCertFriendlyNamePrefix} - {componentName}";
        }
    }
}
