using System;
using Dratavo.IoT.Common.Encryption;
using System.Reflection;
using static Dratavo.IoT.Common.Logging.WrappingExtensions;
using Serilog;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.IoT.Common.Certificate
{
    /// <summary>
    /// Builds a per-component RSA certificate plus two keys: a key encryption key wrapped with the
    /// certificate's RSA key, and a data encryption key wrapped with the key encryption key.
    /// </summary>
    public class CertificateEncryptionUtilities : ICertificateEncryptionUtilities
    {
        private const int EncryptionCertificateKeyStrength = 4096;
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

        // used to generate a CA certificate (to be shared with component) for encrypting key encryption key.
        private const string ComponentEncryptionCertCommonNamePrefix = "SOTICONNECT_COMPONENT_KEY";
        private const string ComponentEncryptionCertFriendlyNamePrefix = "Dratavo Connect Component Key";

        /// <summary>
        /// The caller receives the raw key bytes and their wrapped Base64 forms through the out
        /// parameters. The returned password is derived from the wrapped key encryption key, so the
        /// same wrapped value must be kept to rebuild it.
        /// </summary>
        public (X509Certificate2 certWithPrivateKey, string encryptionCertPassword) GenerateEncryptionCertForComponent(
            string componentName,
            int numYearsValid,
            ICertificateUtilities certificateUtilities,
            out string keyEncryptionKeySecured,
            out byte[] keyEncryptionKeyBytes,
            out string dataEncryptionKeySecured,
            out byte[] dataEncryptionKeyBytes)
        {
            var commonName = GetCommonNameForComponentEncryptionCert(componentName);
            var subjectName = new X500DistinguishedName($"CN={commonName}, O=DRATAVO RIL, L=Waterloo, S=ON, C=CA");

            var result =
                certificateUtilities.GenerateCACertificate(
                    subjectName,
                    GetFriendlyNameForComponentEncryptionCert(componentName),
                    numYearsValid,
                    null,
                    true,
                    EncryptionCertificateKeyStrength);

            X509Certificate2 certWithExportablePrivateKey = result.Item1;
            RSAParameters componentEncryptionKeyRSA = result.Item2;

            // create a fresh key encryption key and encrypt it using the provisioned RSA key of the component
            byte[] keyEncryptionKey = EncryptionHelper.CreateEncryptionKeyBytes();

            // encrypt the key encryption key 
            RSA componentEncryptionCertActualRSAKey = RSA.Create(componentEncryptionKeyRSA);
            // Uses the same padding as ComponentCertificateDataProtector, so a component
            // decrypting with that protector can unwrap this key.
            byte[] encryptedKeyEncryptionKey = componentEncryptionCertActualRSAKey.Encrypt(keyEncryptionKey, ComponentCertificateDataProtector.EncryptionPadding);

            keyEncryptionKeyBytes = keyEncryptionKey; // return this key encryption key to caller so that the data encryption key can be encrypted (secured) with it
            string keyEncryptionKeyEncryptedAndSecured = Convert.ToBase64String(encryptedKeyEncryptionKey);
            // The password is a SHA-512 hash of the Base64 wrapped key encryption key, not of the
            // raw key.
            var encryptionCertPassword = BuildEncryptionCertPassword(keyEncryptionKeyEncryptedAndSecured);

            keyEncryptionKeySecured = keyEncryptionKeyEncryptedAndSecured; //return key encryption key encrypted and secured so that it can be provided to the component

            // Create an initial Data encryption key by component and secure it with key encryption key
            byte[] dataEncryptionKey = EncryptionHelper.CreateEncryptionKeyBytes();
            dataEncryptionKeyBytes = dataEncryptionKey;
            
            // The purpose string must match the one used when unwrapping.
            // GenerateDekByEncryptionCertForComponent uses the same text so both paths produce
            // compatible ciphertext.
            NgAESDataProtector dataProtector = new NgAESDataProtector("secure data encryption key", keyEncryptionKey, Wrap(Log));
            byte[] encryptedAndSecure = dataProtector.Encrypt(dataEncryptionKey);
            string securedDataEncryptionKey = Convert.ToBase64String(encryptedAndSecure);
            dataEncryptionKeySecured = securedDataEncryptionKey;

            return (certWithExportablePrivateKey, encryptionCertPassword);
        }

        /// <summary>
        /// Issues a new data encryption key for an existing component certificate. The certificate
        /// must carry an RSA private key and the input must be Base64 of a key encryption key
        /// wrapped with that certificate's public key.
        /// </summary>
        public void GenerateDekByEncryptionCertForComponent(
                X509Certificate2 cert,
                string base64KekEncrypted,
                out string dataEncryptionKeySecured,
                out byte[] dataEncryptionKeyBytes)
        {

            RSA? componentEncryptionCertActualRSAKey = cert.GetRSAPrivateKey();

            //Decrypt kek by component encrpytion private key
            byte[] encryptedKek = Convert.FromBase64String(base64KekEncrypted);
            // Throws a NullReferenceException if the certificate has no RSA private key, and a
            // CryptographicException if the input was wrapped with a different key or padding.
            byte[] decryptedKek = componentEncryptionCertActualRSAKey!.Decrypt(encryptedKek, ComponentCertificateDataProtector.EncryptionPadding);

            // Create an initial Data encryption key by component and secure it with key encryption key
            byte[] dataEncryptionKey = EncryptionHelper.CreateEncryptionKeyBytes();
            dataEncryptionKeyBytes = dataEncryptionKey;

            NgAESDataProtector dataProtector = new NgAESDataProtector("secure data encryption key", decryptedKek, Wrap(Log));
            byte[] encryptedAndSecure = dataProtector.Encrypt(dataEncryptionKey);
            string securedDataEncryptionKey = Convert.ToBase64String(encryptedAndSecure);
            dataEncryptionKeySecured = securedDataEncryptionKey;
        }

        public string BuildEncryptionCertPassword(string baseString)
        {
            return HashHelper.ComputeSha512Hash(baseString);
        }

        private string GetCommonNameForComponentEncryptionCert(string componentName)
        {
            // For example, component "Agent" gives "SOTICONNECT_COMPONENT_KEY_Agent".
            return $"{ComponentEncryptionCertCommonNamePrefix}_{componentName}";
        }

        private string GetFriendlyNameForComponentEncryptionCert(string componentName)
        {
            return $"{ComponentEncryptionCertFriendlyNamePrefix} - {componentName}";
        }
    }
}
