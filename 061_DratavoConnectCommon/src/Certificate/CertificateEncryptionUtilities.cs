using Serilog;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Common.Logging;
using System;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.Connect.Common.Certificate
{
	/// <summary>
	/// A class that generates the envelope encryption methods that are shared between the server and services
	/// </summary>
	public class CertificateEncryptionUtilities : ICertificateEncryptionUtilities
    {
        /// <summary>
        /// The common name is this prefix, an underscore, then componentName
        /// (GetCommonNameForComponentEncryptionCert). The friendly name uses the separate prefix
        /// below with " - ".
        /// </summary>
        private const string ComponentEncryptionCertCommonNamePrefix = "SOTICONNECT_COMPONENT_KEY";
        private const string ComponentEncryptionCertFriendlyNamePrefix = "Dratavo Connect Component Key";
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Method used to generate the encryption cert and the secure strings for both Key and data encryption keys.
        /// </summary>
        /// <param name="componentName">the name of the service or component who needs the certificate</param>
        /// <param name="numYearsValid"> The number of years the cert is valid for</param>
        /// <param name="certificateUtilities">a util class containing the tools needed to generate such a cert</param>
        /// <param name="keyEncryptionKeySecured">The base64-encrypted-by-certificate string for the KEK</param>
        /// <param name="keyEncryptionKeyBytes">The raw KEK in byte array form</param>
        /// <param name="dataEncryptionKeySecured">The base64-encrypted-by-KEK string for the DEK</param>
        /// <param name="dataEncryptionKeyBytes">The raw DEK in byte array form</param>
        /// <returns>the certificate object and the raw password used to create it</returns>
        public (X509Certificate2 EncryptionCert, string Password) GenerateEncryptionCertForComponent(
            string componentName,
            int numYearsValid,
            ICertificateUtilities certificateUtilities,
            out string keyEncryptionKeySecured,out byte[] keyEncryptionKeyBytes,
            out string dataEncryptionKeySecured, out byte[] dataEncryptionKeyBytes)
        {

			//Step 0: Build the distinguished name for the component's certificate
			var x500 = new X500DistinguishedName("CN=" + GetCommonNameForComponentEncryptionCert(componentName) + ", O=DRATAVO RIL, L=Waterloo, S=ON, C=CA");

			//Step 1: Generate the actual certificate object
			
			var result = certificateUtilities.GenerateCACertificate(x500, GetFriendlyNameForComponentEncryptionCert(componentName), numYearsValid, keyStrength: 4096);

            // The KEK is encrypted with this certificate's key. Only the matching private key can
            // recover it later, as GenerateDekByEncryptionCertForComponent does.
            X509Certificate2 certificate = result.Certificate;
            RSA rsa = RSA.Create(result.CertificateKey);

            //Step 2: Generate the key encryption key by generating a random byte array
            byte[] kek = EncryptionHelper.CreateEncryptionKeyBytes();

            //Step 3: Encrypt it with RSA using its public key
            byte[] encryptedKek = rsa.Encrypt(kek, ComponentCertificateDataProtector.EncryptionPadding);
            // The caller gets the raw KEK. keyEncryptionKeySecured carries only its RSA-encrypted
            // base64 form.
            keyEncryptionKeyBytes = kek;

            //Step 4: Encode to base64
            var encodedEncryptedKek = Convert.ToBase64String(encryptedKek);

            //Step 5: Get a password for the certificate (that can be written as a byte array)
            string pass = BuildEncryptionCertPassword(encodedEncryptedKek);

            //Step 6: return the key encryption key for the in memory storage.
            keyEncryptionKeySecured = encodedEncryptedKek;

            //Step 7: Generate the data encryption key by generating a random byte array
            byte[] dek = EncryptionHelper.CreateEncryptionKeyBytes();
			dataEncryptionKeyBytes = dek;

			//Step 8: Encrypt it using the KEK
			IDataProtector dataProtector = new NgAESDataProtector("secure data encryption key", kek, Log.Wrap());
            byte[] encryptedDek = dataProtector.Encrypt(dek);

            //Step 9: Encode to base64
            string encodedEncryptedDek = Convert.ToBase64String(encryptedDek);

            //Step 10: return the data encryption key for the in memory storage.
            dataEncryptionKeySecured = encodedEncryptedDek;

            return (certificate, pass);
        }

        /// <summary>
        /// Recovers the KEK from base64KekEncrypted with cert's private key, then issues a fresh
        /// random DEK encrypted under it. cert must carry an RSA private key; GetRSAPrivateKey
        /// returns null otherwise.
        /// </summary>
        public void GenerateDekByEncryptionCertForComponent(X509Certificate2 cert, string base64KekEncrypted,out string dataEncryptionKeySecured, out byte[] dataEncryptionKeyBytes)
        {
            //Step 0: Retrieve the certificates' private key
            RSA privateKey = cert.GetRSAPrivateKey();

            byte[] kekEncrypted = Convert.FromBase64String(base64KekEncrypted);

            //Step 6: Decrypt the key encryption key
            byte[] kek = privateKey.Decrypt(kekEncrypted, ComponentCertificateDataProtector.EncryptionPadding);

            //Step 7: Generate the data encryption key by generating a random byte array
            byte[] dek = EncryptionHelper.CreateEncryptionKeyBytes();
            dataEncryptionKeyBytes = dek;
            //Step 8: Encrypt it using the KEK
            IDataProtector dataProtector = new NgAESDataProtector("secure data encryption key", kek, Log.Wrap());
            byte[] encryptedDek = dataProtector.Encrypt(dek);

            //Step 9: Encode to base64
            dataEncryptionKeySecured = Convert.ToBase64String(encryptedDek);


        }



        /// <summary>
        /// Returns the SHA-512 hash of baseString, so the same input always yields the same
        /// password.
        /// </summary>
        public string BuildEncryptionCertPassword(string baseString)
        {
            return HashHelper.ComputeSha512Hash(baseString);
        }
 

        private string GetCommonNameForComponentEncryptionCert(string componentName)
        {
            return ComponentEncryptionCertCommonNamePrefix + "_" + componentName;
        }

        private string GetFriendlyNameForComponentEncryptionCert(string componentName)
        {
            return ComponentEncryptionCertFriendlyNamePrefix + " - " + componentName;
        }
    }
}
