/*
 * Creates and handles RSA certificates: self-signed CA certificates with a chosen key size and
 * validity, and child certificates signed with a root certificate's private key. Each creation is
 * retried up to five times, and every failure is logged. Child certificates get a fresh key of
 * KeyStrength bits, SAN DNS names and an enhanced key usage list, and their private key is
 * attached through a machine-store CSP container. Other members write raw or PFX certificate bytes
 * to disk, look up a certificate by thumbprint in an OS store, and pass encryption-certificate
 * work to the injected ICertificateEncryptionUtilities together with this instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using log4net;
using Dratavo.IoT.NetStandardCommon.Certificate;

namespace Dratavo.IoT.NGCommon.Certificate
{
    public class CertificateUtilities : CertificateUtilitiesLite, ICertificateUtilities
    {

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private const int KeyStrength = 3072;  // A key of 3K bits is more than sufficient to guarantee the security of certificate
        private const int KeyEncryptionCertStrength = 2048;  // Based on doc, the min necessary value of 2K bits addresses this certificate key strength as adequate for encryption https://docs.microsoft.com/en-us/windows/deployment/windows-autopilot/oem-deploy-csp-3-pip
        /// <summary>
        /// Only exposed through GetMAxCertificateGenerationAttempt; each generation loop below
        /// keeps its own local count of 5.
        /// </summary>
        private const int MaxCertificateGenerationRetryAttempt = 5;
        /// <summary>
        /// Shared source of the random serial numbers from GetRandomBytes.
        /// </summary>
        private static readonly RNGCryptoServiceProvider Rand = new RNGCryptoServiceProvider();


        public CertificateUtilities(ICertificateEncryptionUtilities certificateEncryptionUtilities)
        {
            CertificateEncryptionUtilities = certificateEncryptionUtilities;
        }

        private ICertificateEncryptionUtilities CertificateEncryptionUtilities { get; }

        /// <summary>
        /// The root must carry an exportable RSA private key; that key is read once before the
        /// retry loop, so a root without one throws straight to the caller instead of being
        /// retried. Returns null when all five attempts fail, so callers must check the result.
        /// </summary>
        public X509Certificate2 GenerateCertificateFromRoot(X509Certificate2 rootCertificate, string subjectCN, X500DistinguishedName issuerName, DateTimeOffset certificateExpiryDate, List<string> alternateNames, string friendlyName, bool isClientCert = false)
        {
            var parameters = GetPrivateKey(rootCertificate);

            // For example, "device1" gives "CN=device1, O=DRATAVO Labs, L=Springfield, S=ON,
            // C=CA"; the name is not escaped, so a comma in subjectCN adds RDNs.
            var subjectName = "CN=" + subjectCN + ", O=DRATAVO Labs, L=Springfield, S=ON, C=CA";
            const int numRetryCreate = 5;
            // Each attempt starts over with a new key pair; any exception, including one from a
            // null alternateNames list, is logged and the next attempt runs.
            for (int i = 1; i <= numRetryCreate; ++i)
            {
                try
                {
                    Log.Debug($"Generating signed child with subjectName {subjectName} issued by {issuerName.Name}, friendly name {friendlyName} and valid till {certificateExpiryDate}");
                    RSA rsaForGenerateCert = RSA.Create(KeyStrength);
                    // The signing key is rebuilt from the root's exported private parameters on
                    // every attempt.
                    RSA rsaForSigning = RSA.Create(parameters);
                    var sanBuilder = new SubjectAlternativeNameBuilder();
                    foreach (var name in alternateNames)
                    {
                        sanBuilder.AddDnsName(name);
                    }

                    var sanExtension = sanBuilder.Build();

                    // create certificate request with certificate extensions that we want
                    var request = new CertificateRequest(subjectName, rsaForGenerateCert, HashAlgorithmName.SHA256,
                        RSASignaturePadding.Pkcs1);
                    request.CertificateExtensions.Add(sanExtension);


                    // Server certificates (the default) list both OIDs 1.3.6.1.5.5.7.3.2 and
                    // 1.3.6.1.5.5.7.3.1, while client certificates list only 1.3.6.1.5.5.7.3.2;
                    // the extension is non-critical either way.
                    if (!isClientCert)
                    {
                        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(
                            new OidCollection { new Oid("1.3.6.1.5.5.7.3.2"), new Oid("1.3.6.1.5.5.7.3.1") },
                            false));
                    }
                    else
                    {
                        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(
                            new OidCollection { new Oid("1.3.6.1.5.5.7.3.2") },
                            false));
                    }

                    // Generate certificate which is digitally signed by root CA which we pass as parameter.
                    var certificate = request.Create(issuerName,
                        X509SignatureGenerator.CreateForRSA(
                                                        rsaForSigning,
                                                        RSASignaturePadding.Pkcs1),
                                                        DateTime.UtcNow.Date  , certificateExpiryDate,
                                                        GetRandomBytes());
                    // The certificate built above has no private key; it is valid from midnight
                    // UTC of the current day until certificateExpiryDate and has a 20-byte random
                    // serial number. The new key pair's private parameters are exported here so
                    // they can be attached next.
                    var exportedParameters = rsaForGenerateCert.ExportParameters(true);

                    // Associate private key with generated certificate
                    var result = GetCertificateWithPrivateKey(exportedParameters, certificate);
                    result.FriendlyName = friendlyName;
                    return result;
                }
                catch (Exception e)
                {
                    Log.Error($"Exception while trying to generate component certificates {e}");
                    continue;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds a self-signed CA certificate with a new key of keyStrength bits
        /// (KeyEncryptionCertStrength, 2048, by default). Returns the certificate and the key
        /// parameters, or (null, default RSAParameters) after five failed attempts.
        /// </summary>
        public (X509Certificate2, RSAParameters) GenerateCACertificate(X500DistinguishedName subjectName,
                                                         string friendlyName, int numYearsValid, string password = null, bool includeKey = false, int keyStrength = KeyEncryptionCertStrength)
        {
            const int numRetryCreate = 5;
            for (int i = 1; i <= numRetryCreate; ++i)
            {
                try
                {
                    Log.Debug($"Generating Root with SubjectName {subjectName.Name}, friendlyName {friendlyName}, years valid {numYearsValid}");
                    RSA rsa = RSA.Create(keyStrength);
                    var request = new CertificateRequest(subjectName, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                    request.CertificateExtensions.Add(
                        new X509SubjectKeyIdentifierExtension(request.PublicKey, false));
                    // Marks the certificate as a CA with no path length limit; the 0 is ignored
                    // because hasPathLengthConstraint is false.
                    request.CertificateExtensions.Add(
                        new X509BasicConstraintsExtension(true, false, 0, false));
                    // Key usage is marked critical, unlike the other extensions.
                    request.CertificateExtensions.Add(
                        new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.KeyAgreement |
                                                  X509KeyUsageFlags.DataEncipherment | X509KeyUsageFlags.KeyEncipherment |
                                                  X509KeyUsageFlags.DigitalSignature, true));
                    
                    // For example, numYearsValid 10 gives validity from this instant to the same
                    // instant ten years later; a value too large for AddYears throws, is logged,
                    // and uses up an attempt.
                    var notBefore = DateTimeOffset.UtcNow;
                    var notAfter = notBefore.AddYears(numYearsValid);
                    var rootCert = request.CreateSelfSigned(notBefore, notAfter);
                    rootCert.FriendlyName = friendlyName;

                    // With includeKey false, only the public modulus and exponent are exported.
                    var rsaParameters = rsa.ExportParameters(includeKey);

                    // strip the key
                    if (!includeKey)
                    {
                        // Re-importing the DER export drops the private key from the returned
                        // certificate, and with it the FriendlyName set above.
                        rootCert = new X509Certificate2(rootCert.Export(X509ContentType.Cert));
                    }

                    return (rootCert, rsaParameters);
                }
                catch (Exception e1)
                {
                    Log.Error($"Exception while trying to generate CA certificate {e1}");
                    continue;
                }
            }

            return (null, new RSAParameters());
        }

        public int GetMAxCertificateGenerationAttempt()
        {
            return MaxCertificateGenerationRetryAttempt;
        }

        private byte[] GetRandomBytes()
        {
            var bytes = new byte[20];
            Rand.GetBytes(bytes);
            return bytes;
        }

        // This function is only necessary on Windows
        private X509Certificate2 GetCertificateWithPrivateKey(RSAParameters rsaParameters, X509Certificate2 certificate)
        {
            // Every call creates a new key container in the machine key store, named by a fresh
            // GUID; PersistKeyInCsp keeps that container after the RSA object is gone, so each
            // generated certificate leaves its own persisted container.
            var cspParams = new CspParameters
            {
                KeyContainerName = Guid.NewGuid().ToString(),
                KeyNumber = 1,
                Flags = CspProviderFlags.UseMachineKeyStore
            };
            var rsa = new RSACryptoServiceProvider(cspParams) { PersistKeyInCsp = true };
            rsa.ImportParameters(rsaParameters);

            // CopyWithPrivateKey returns a new certificate instance bound to the CSP key; the
            // input certificate stays public-only.
            var resultCert = certificate.CopyWithPrivateKey(rsa);
         
            return resultCert;
        }

        /// <summary>
        /// Requires an RSA private key that can be exported: GetRSAPrivateKey gives null when the
        /// certificate has none, and the export throws CryptographicException when the key is not
        /// exportable.
        /// </summary>
        public RSAParameters GetPrivateKey(X509Certificate2 cert)
        {
            var rsa = cert.GetRSAPrivateKey();
            return rsa.ExportParameters(true);
        }

        /// <summary>
        /// Parses rawData first, only to check that it is a certificate; invalid data is logged and
        /// rethrown before anything is written. The directory is then created if needed and the
        /// bytes are written unchanged, overwriting any existing file; write failures are logged
        /// and rethrown.
        /// </summary>
        public void AddCertificateToDisk(byte[] rawData, string certPath)
        {
            try
            {
                var certificate = new X509Certificate2(rawData);
            }
            catch (Exception)
            {
                Log.Info("Invalid certificate file data.");
                throw;
            }

            Log.Info("Adding certificate to disk.");

            try
            {
                
                Directory.CreateDirectory(Path.GetDirectoryName(certPath) ?? throw new InvalidOperationException());
                File.WriteAllBytes(certPath, rawData);
            }
            catch (Exception e)
            {
                Log.Error("Failed to write cert to path " + certPath, e);
                throw;
            }

            Log.Info("Added certificate to disk.");
        }

        /// <summary>
        /// Delegates to the injected encryption utilities, passing this instance along with the
        /// arguments; the two methods below pass through in the same way.
        /// </summary>
        public (X509Certificate2, string) GenerateEncryptionCertForComponent(string componentName, int numYearsValid, out string keyEncryptionKeySecured, out byte[] keyEncryptionKeyBytes, out string dataEncryptionKeySecured, out byte[] dataEncryptionKeyBytes)
        {
            return CertificateEncryptionUtilities.GenerateEncryptionCertForComponent(componentName, numYearsValid, this, out keyEncryptionKeySecured, out keyEncryptionKeyBytes, out dataEncryptionKeySecured, out dataEncryptionKeyBytes);
        }

        public void GenerateDekByEncryptionCertForComponent(X509Certificate2 cert, string base64KekEncrypted, out string dataEncryptionKeySecured, out byte[] dataEncryptionKeyBytes)
        {
            CertificateEncryptionUtilities.GenerateDekByEncryptionCertForComponent(cert, base64KekEncrypted, out dataEncryptionKeySecured, out dataEncryptionKeyBytes);
        }

        public string BuildEncryptionCertPassword(string baseString)
        {
            return CertificateEncryptionUtilities.BuildEncryptionCertPassword(baseString);
        }

        /// <summary>
        /// Creates the output directory when it is missing, then writes the certificate, with its
        /// private key if it has one, as a PFX protected by password, overwriting any existing
        /// file.
        /// </summary>
        public static void ExportCertPfx(X509Certificate2 cert, string outputFileName, string password)
        {
            Log.Debug($"Exporting cert {cert.Subject} to {outputFileName}...");

            var path = Path.GetDirectoryName(outputFileName);
            if (!Directory.Exists(path))
            {
                Log.Info($" Directory does not exist! Creating {outputFileName}...");
                Directory.CreateDirectory(path);
            }
            File.WriteAllBytes(outputFileName, cert.Export(X509ContentType.Pfx, password));

        }

        /// <summary>
        /// Searches the store (LocalMachine My by default) read-only; passing true as validOnly
        /// keeps only certificates that pass chain validation. When none match, First throws
        /// InvalidOperationException, which is logged with the thumbprint and rethrown.
        /// </summary>
        public static X509Certificate2 GetCertificateFromTrustStore(string thumbprint, StoreName storeName = StoreName.My, StoreLocation storeLocation = StoreLocation.LocalMachine)
        {
            try
            {
                using var store = new X509Store(storeName, storeLocation);
                store.Open(OpenFlags.ReadOnly);
                var certificates = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, true);
                return certificates.First();
            }
            catch (Exception e)
            {
                Log.Error("Failed to fetch https server certificate from trust store, thumbprint = " + thumbprint, e);
                throw;
            }
        }
    }
}
