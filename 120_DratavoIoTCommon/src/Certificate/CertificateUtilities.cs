/*
 * Builds X.509 certificates: self-signed CA certificates, and child certificates signed with a
 * root's private key. Both generators make up to five attempts, log and swallow each exception,
 * and return null results if every attempt fails. When a key is attached, it is imported into a
 * newly named, persisted machine-store CSP container. The encryption-key methods forward to the
 * injected ICertificateEncryptionUtilities and pass this object in, so component encryption
 * certificates come from GenerateCACertificate here. The class also writes certificates to disk,
 * as raw bytes or as password-protected PFX.
 */
using log4net;
using Dratavo.IoT.NetStandardCommon.Certificate;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.IoT.Common.Certificate
{
    public class CertificateUtilities : CertificateUtilitiesLite, ICertificateUtilities
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private const int KeyStrength = 3072;
        /// <summary>
        /// Shared source of the 20-byte random serial numbers used for child certificates.
        /// </summary>
        private static readonly RNGCryptoServiceProvider Rand = new RNGCryptoServiceProvider();
        /// <summary>
        /// Both loops start attempt at 1 and test it before incrementing, so the checks see 1
        /// through 5: five tries in all.
        /// </summary>
        private const int MaxCertificateGenerationRetryAttempt = 5;

        public CertificateUtilities(ICertificateEncryptionUtilities certificateEncryptionUtilities)
        {
            CertificateEncryptionUtilities = certificateEncryptionUtilities;
        }

        private ICertificateEncryptionUtilities CertificateEncryptionUtilities { get; }

        public X509Certificate2 GenerateCertificateFromRoot(X509Certificate2 rootCertificate, string subjectCN,
            X500DistinguishedName issuerName, DateTimeOffset certificateExpiryDate,
            List<string> alternateNames, string friendlyName, bool isClientCert = false)
        {
            // This runs outside the retry loop. If the root lacks an exportable RSA private key,
            // the exception reaches the caller instead of being retried.
            var parameters = GetPrivateKey(rootCertificate);
            var subjectName = $"CN={subjectCN}, O=DRATAVO Labs, L=Exampleville, S=ON, C=CA";
            int attempt = 1;
            while (attempt <= MaxCertificateGenerationRetryAttempt)
            {
                attempt++;
                try
                {
                    Log.Debug($"Generating signed child with subjectName {subjectName} issued by {issuerName.Name}, friendly name {friendlyName} and valid till {certificateExpiryDate}");
                    // Each attempt makes a new 3072-bit key pair for the child. The root key is
                    // used only to sign.
                    RSA rsa = RSA.Create(KeyStrength);

                    var loadedRsaParameters = RSA.Create(parameters);
                    var builder = new SubjectAlternativeNameBuilder();
                    // alternateNames must not be null. Every entry is added as a DNS subject
                    // alternative name.
                    foreach (var alternateName in alternateNames)
                    {
                        builder.AddDnsName(alternateName);
                    }

                    var extension = builder.Build(false);

                    CertificateRequest request = new CertificateRequest(
                            subjectName, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);

                    request.CertificateExtensions.Add(extension);
                    // Non-client certificates may act as both TLS client and server. Client
                    // certificates are limited to client authentication.
                    if (!isClientCert)
                    {
                        request.CertificateExtensions.Add(
                        new X509EnhancedKeyUsageExtension(
                            new OidCollection
                            {
                            new Oid("1.3.6.1.5.5.7.3.2"), // use clientAuth
                            new Oid("1.3.6.1.5.5.7.3.1"), // use serverAuth
                            }, false));
                    }
                    else
                    {
                        request.CertificateExtensions.Add(
                        new X509EnhancedKeyUsageExtension(
                            new OidCollection
                            {
                                new Oid("1.3.6.1.5.5.7.3.2"), // use clientAuth
                            }, false));
                    }

                    // Issued under issuerName and signed with the root's key. Validity runs from
                    // midnight UTC today until certificateExpiryDate.
                    var generatedCertificate = request.Create(
                                issuerName,
                                X509SignatureGenerator.CreateForRSA(loadedRsaParameters, RSASignaturePadding.Pkcs1),
                                DateTime.UtcNow.Date,
                                certificateExpiryDate,
                                GetRandomBytes());
                    generatedCertificate.FriendlyName = friendlyName;

                    // The child's private key is exported with its private parts and bound to the
                    // certificate through a persisted CSP container.
                    var rsaParameters = rsa.ExportParameters(true);
                    generatedCertificate = GetCertificateWithPrivateKey(rsaParameters, generatedCertificate);
                    return generatedCertificate;
                }
                catch (Exception e)
                {
                    Log.Error($"Exception while trying to generate component certificates {e}");
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the certificate and its full private RSA parameters. Callers such as
        /// CertificateEncryptionUtilities use the parameters to work with the key directly.
        /// </summary>
        public (X509Certificate2 certificate, RSAParameters privateKeyParameters) GenerateCACertificate(X500DistinguishedName subjectName,
            string friendlyName,
            int numYearsValid, string password = null, bool includeKey = false, int keyStrength = 2048)
        {
            int attempt = 1;
            while (attempt <= MaxCertificateGenerationRetryAttempt)
            {
                attempt++;
                try
                {
                    Log.Debug($"Generating Root with SubjectName {subjectName.Name}, friendlyName {friendlyName}, years valid {numYearsValid}");
                    RSA rsa = RSA.Create(keyStrength);

                    var request = new CertificateRequest(subjectName, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);

                    request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));

                    // Marks the certificate as a CA with no path length limit. The key usage below
                    // is critical, so verifiers must honour it.
                    request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, false));
                    request.CertificateExtensions.Add(new X509KeyUsageExtension(
                        X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.KeyAgreement | X509KeyUsageFlags.DataEncipherment
                        | X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.DigitalSignature,
                        true));

                    var now = DateTimeOffset.UtcNow;
                    // For example, numYearsValid 10 makes the certificate valid from now until the
                    // same instant ten years later.
                    var expiry = now.AddYears(numYearsValid);

                    X509Certificate2 certificate = request.CreateSelfSigned(now, expiry);
                    certificate.FriendlyName = friendlyName;

                    var rsaParameters = rsa.ExportParameters(true);

                    // The key parameters are returned either way. includeKey only decides whether
                    // the certificate is rebound to a persisted CSP key and optionally reloaded
                    // from PFX.
                    if (!includeKey)
                    {
                        return (certificate, rsaParameters);
                    }

                    certificate = GetCertificateWithPrivateKey(rsaParameters, certificate);

                    // Round-trips through a password-protected PFX, reloading it with Exportable
                    // and PersistKeySet so the key can be exported again and survives in the key
                    // store.
                    if (!string.IsNullOrEmpty(password))
                    {
                        byte[] exportedPfx = certificate.Export(X509ContentType.Pfx, password);
                        certificate = new X509Certificate2(exportedPfx, password,
                            X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
                    }

                    return (certificate, rsaParameters);
                }
                catch (Exception e)
                {
                    Log.Error($"Exception while trying to generate CA certificate {e}");
                }
            }
            // Reached after five failed attempts. The parameters are then the default, empty
            // struct.
            return (null, default);
        }

        /// <summary>
        /// Exposes the retry limit of 5 so callers can report how many attempts were made.
        /// </summary>
        public int GetMAxCertificateGenerationAttempt()
        {
            return MaxCertificateGenerationRetryAttempt;
        }
        /// <summary>
        /// Each call creates a container under a new GUID name in the machine key store. KeyNumber
        /// 1 selects the exchange key slot, and PersistKeyInCsp keeps the key after the provider is
        /// released. The same certificate instance is changed and returned.
        /// </summary>
        private X509Certificate2 GetCertificateWithPrivateKey(RSAParameters rsaParameters, X509Certificate2 certificate)
        {
            var provider = new RSACryptoServiceProvider(
                new CspParameters
                {
                    KeyContainerName = Guid.NewGuid().ToString(),
                    KeyNumber = 1,
                    Flags = CspProviderFlags.UseMachineKeyStore
                }
                )
            {
                PersistKeyInCsp = true
            };

            provider.ImportParameters(rsaParameters);

            certificate.PrivateKey = provider;

            return certificate;
        }

        /// <summary>
        /// Throws if the certificate has no RSA private key or if the key cannot be exported.
        /// </summary>
        public RSAParameters GetPrivateKey(X509Certificate2 cert)
        {
            return cert.GetRSAPrivateKey().ExportParameters(true);
        }

        /// <summary>
        /// Parses rawData only to reject invalid certificate bytes before anything is written.
        /// Parse errors and write errors are logged and rethrown.
        /// </summary>
        public void AddCertificateToDisk(byte[] rawData, string certPath)
        {
            try
            {
                var cert = new X509Certificate2(rawData);
            }
            catch (Exception)
            {
                Log.Info($"Invalid certificate file data.");
                throw;
            }

            Log.Info("Adding certificate to disk.");

            try
            {
                // A path with no directory part, such as a root path, gets a null directory and
                // throws InvalidOperationException. WriteAllBytes overwrites any existing file.
                Directory.CreateDirectory(Path.GetDirectoryName(certPath) ?? throw new InvalidOperationException());
                File.WriteAllBytes(certPath, rawData);
            }
            catch (Exception e)
            {
                Log.Error($"Failed to write cert to path {certPath}", e);
                throw;
            }
            Log.Info("Added certificate to disk.");
        }

        /// <summary>
        /// Passes this object as the certificate generator, so the encryption certificate is built
        /// by GenerateCACertificate with its retry behaviour.
        /// </summary>
        public (X509Certificate2 encryptionCert, string secureKeyEncryption) GenerateEncryptionCertForComponent( string componentName, int numYearsValid ,
            out string keyEncryptionKeySecured, out byte[] keyEncryptionKeyBytes, out string dataEncryptionKeySecured,
            out byte[] dataEncryptionKeyBytes )
        {
            return CertificateEncryptionUtilities.GenerateEncryptionCertForComponent( componentName, numYearsValid, this, out keyEncryptionKeySecured,
                out keyEncryptionKeyBytes, out dataEncryptionKeySecured, out dataEncryptionKeyBytes );
        }

        public void GenerateDekByEncryptionCertForComponent( X509Certificate2 cert, string base64KekEncrypted, out string dataEncryptionKeySecured,
            out byte[] dataEncryptionKeyBytes )
        {
            CertificateEncryptionUtilities.GenerateDekByEncryptionCertForComponent( cert, base64KekEncrypted, out dataEncryptionKeySecured,
                out dataEncryptionKeyBytes );
        }

        public string BuildEncryptionCertPassword( string baseString )
        {
            return CertificateEncryptionUtilities.BuildEncryptionCertPassword( baseString );
        }

        /// <summary>
        /// Creates the target directory only when the path names one that is missing. A bare file
        /// name is written to the current directory.
        /// </summary>
        public static void ExportCertPfx( X509Certificate2 cert, string outputFileName, string password)
        {
            Log.Debug($"Exporting cert {cert.Subject} to {outputFileName}...");

            string path = Path.GetDirectoryName(outputFileName);
            if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
            {
                Log.Info($" Directory does not exist! Creating {outputFileName}...");
                Directory.CreateDirectory(path);
            }

            File.WriteAllBytes(outputFileName, cert.Export(X509ContentType.Pfx, password));
        }
        /// <summary>
        /// True only when content is present and is MIME multipart.
        /// </summary>
        private bool IsValidUploadRequest(HttpContent requestContent)
        {
            return requestContent != null && requestContent.IsMimeMultipartContent();
        }
        /// <summary>
        /// Twenty random bytes, used as the serial number of each child certificate.
        /// </summary>
        private byte[] GetRandomBytes()
        {
            var randomBytes = new byte[20];
            Rand.GetBytes(randomBytes);
            return randomBytes;
        }
    }
}
