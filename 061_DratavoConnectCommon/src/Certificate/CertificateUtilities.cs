/*
 * Creates, checks, parses, stores and exports X.509 certificates using the .NET cryptography,
 * ASN.1 and zip APIs. Static helpers test raw bytes or streams for loadable certificates, read
 * alternative names from a certificate extension's ASN.1 data, and escape, join and split
 * comma-separated name lists. Instance methods issue RSA-signed child certificates from a root's
 * private key and self-signed CA certificates; each generator makes up to five attempts and
 * returns null results if all of them fail. Encryption-key work is forwarded to the injected
 * ICertificateEncryptionUtilities, which the parameterless constructor leaves null. The remaining
 * members read from the local machine certificate stores and write certificates as PFX files,
 * Base64 text or in-memory zip archives.
 */
namespace Dratavo.Connect.Common.Certificate
{
    using System;
    using System.Collections.Generic;
    using System.Formats.Asn1;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Runtime.Versioning;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using Extensions;
    using Microsoft.IO;
    using RegularExpressions;
    using Serilog;

    /// <summary>
    /// Utilities for certificate management.
    /// </summary>
    public class CertificateUtilities : ICertificateUtilities
    {

        /// <summary>
        /// Logger instance.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// A single static generator shared by every instance; GetRandomBytes draws the 20-byte
        /// serial numbers for child certificates from it.
        /// </summary>
        private static readonly RNGCryptoServiceProvider Rand = new();
        /// <summary>
        /// The maximum number of attempts to generate a certificate.
        /// </summary>
        private const int MaxCertificateGenerationRetryAttempt = 5;
        /// <summary>
        /// ConcatDistinguishedNames puts a backslash before each of these characters, and
        /// SplitDistinguishedNames keeps any character that follows a backslash as a literal.
        /// </summary>
        private static readonly HashSet<char> SpecialCharsInSan = new() { ',', ';', '"' };

        /// <summary>
        /// Named key sizes in bits. The RSA generation methods below take keyStrength as a plain
        /// int with a default of 4096, the same value as KeyStrengthRsa4K.
        /// </summary>
        public const int KeyStrengthEcdsa256 = 256;
        public const int KeyStrengthEcdsa384 = 384;
        public const int KeyStrengthRsa4K = 4096;
        public const int KeyStrengthRsa3K = 3072;

        /// <summary>
        /// Use this constructor when the encryption-certificate methods are needed, because they
        /// only forward to this dependency.
        /// </summary>
        public CertificateUtilities(ICertificateEncryptionUtilities certificateEncryptionUtilities)
        {
            CertificateEncryptionUtilities = certificateEncryptionUtilities;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CertificateUtilities"/> class.
        /// </summary>
        public CertificateUtilities()
        {
        }

        /// <summary>
        /// Set only by the injecting constructor. After the parameterless constructor it is null,
        /// so GenerateEncryptionCertForComponent, GenerateDekByEncryptionCertForComponent and
        /// BuildEncryptionCertPassword throw NullReferenceException.
        /// </summary>
        private ICertificateEncryptionUtilities CertificateEncryptionUtilities { get; }

        /// <summary>
        /// Loads the PFX bytes with the password and compares thumbprints with exact,
        /// case-sensitive string equality. The Thumbprint property is uppercase hex, so an expected
        /// value written in lowercase gives false; AreEqualThumbprints is the tolerant comparison.
        /// A load failure, such as a wrong password or corrupt bytes, is logged at debug level and
        /// returns false.
        /// </summary>
        public static bool IsValidCertificateData(byte[] certificateData, string passw, string thumbprint)
        {
            try
            {
                var cert = new X509Certificate2(certificateData, passw, X509KeyStorageFlags.DefaultKeySet);
                return cert.Thumbprint == thumbprint;
            }
            catch (Exception exception)
            {
                Log.Debug("cert validation failed {ExMessage}", exception.Message);
                return false;
            }
        }

        /// <summary>
        /// Copies the stream from its current position into memory, which leaves the source stream
        /// positioned at its end. The data is accepted if the platform loader takes it as a
        /// certificate or if PemHelper can build a PEM certificate from it.
        /// </summary>
        public static bool IsValidCertificateData(Stream certificateStream, long sizeBytes)
        {
            using var ms = new MemoryStream();
            certificateStream.CopyTo(ms);
            var data = ms.ToArray();

            return IsCertificateFileBytes(data) ||
                   PemHelper.TryConstructPemCertificate(data, out _);
        }

        /// <summary>
        /// Any exception from the constructor gives false. A true result only means the platform
        /// loader accepted the bytes; it says nothing about expiry or trust.
        /// </summary>
        public static bool IsCertificateFileBytes(byte[] certificateBytes)
        {
            try
            {
                new X509Certificate2(certificateBytes);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Accepts the client certificate only if a chain can be built using the supplied roots,
        /// the chain has at least two elements, its last element is one of the supplied roots, and
        /// every status on that root element is in the accepted set. Revocation is not checked and
        /// unknown authorities are allowed, so a self-signed root that exists only in the supplied
        /// collection can pass. Every exception is logged and returns false.
        /// </summary>
        public bool ValidateClientCertificateWithRoot(X509Certificate2 clientCertificate,
            X509Certificate2Collection rootCertificates)
        {
            try
            {
                Log.Debug(
                    "client certificate for validation with thumbprint {ClientCertificateThumbprint}, issuer name {IssuerNameName} and subject name {SubjectNameName}",
                    clientCertificate.Thumbprint, clientCertificate.IssuerName.Name, clientCertificate.SubjectName.Name);

                foreach (var rootCertificate in rootCertificates)
                {
                    Log.Debug(
                        "root certificate for validation with thumbprint {RootCertificateThumbprint}, issuer name {IssuerNameName} and subject name {SubjectNameName}",
                        rootCertificate.Thumbprint, rootCertificate.IssuerName.Name, rootCertificate.SubjectName.Name);
                }

                // NoCheck turns off revocation lookups. AllowUnknownCertificateAuthority lets
                // Build succeed when the anchor comes only from ExtraStore and not from a system
                // trust store. VerificationTime is the local current time.
                var chain = new X509Chain
                {
                    ChainPolicy =
                    {
                        RevocationFlag = X509RevocationFlag.ExcludeRoot,
                        RevocationMode = X509RevocationMode.NoCheck,
                        VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority,
                        VerificationTime = DateTime.Now,
                        UrlRetrievalTimeout = TimeSpan.Zero
                    }
                };

                // Placing the roots in ExtraStore makes them candidates for path building without
                // installing them in any store.
                chain.ChainPolicy.ExtraStore.AddRange(rootCertificates);

                /* build chain */
                if (!chain.Build(clientCertificate))
                {
                    // Build still returns false for errors that the flags do not cover, such as a
                    // certificate outside its validity period.
                    Log.Debug("Could not build certificate chain!");
                    return false;
                }

                /* chain count should be higher than 1 */
                if (chain.ChainElements is not { Count: > 1 })
                {
                    Log.Debug("Chain is too short, count = {ChainElementsCount}", chain.ChainElements?.Count);
                    return false;
                }

                // The last element is the anchor that Build chose. If that anchor came from a
                // system store and not from the supplied collection, the Contains check below
                // rejects it.
                var root = chain.ChainElements[^1];
                if (rootCertificates.Contains(root.Certificate) == false)
                {
                    Log.Debug(
                        "Supplied root certificate collection does not contain target certificate's root from the built chain");
                    Log.Debug("Supplied certificates: {ToCommaSeparated}",
                        rootCertificates.Select(x => $"{x.Thumbprint}:{x.SubjectName}").ToCommaSeparated());
                    Log.Debug(
                        "Root according to the chain. Thumbprint: {CertificateThumbprint}; Subject Name: {CertificateSubjectName}",
                        root.Certificate.Thumbprint, root.Certificate.SubjectName);
                    return false;
                }

                /* check error status for the chain */
                var acceptableStatusCodes = new[]
                {
                    X509ChainStatusFlags.NoError, /* got a chain without any error */
                    X509ChainStatusFlags.UntrustedRoot, /* self-signed root is expected */
                    X509ChainStatusFlags.RevocationStatusUnknown,
                    X509ChainStatusFlags.OfflineRevocation,
                };

                // Only the root element's statuses are read here. For example, UntrustedRoot on a
                // self-signed root is accepted, while NotTimeValid on the root returns false.
                foreach (var status in root.ChainElementStatus)
                {
                    if (!acceptableStatusCodes.Contains(status.Status))
                    {
                        Log.Debug("Chain element has not acceptable error status {X509ChainStatusFlags}; {ElementStatusStatusInformation}", status.Status, status.StatusInformation);
                        return false;
                    }
                }

                return true;
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Exception in validating client certificate with root");
                return false;
            }
        }

        /// <summary>
        /// Creates the directory if it is missing, reads the certificate stream into bytes, then
        /// writes the certificate file and the password file. FileMode.Create overwrites existing
        /// files. The password string is stored as UTF-8 exactly as given. If the second write
        /// fails after the first has succeeded, the certificate file stays on disk and false is
        /// returned.
        /// </summary>
        public async Task<bool> TryCopyCertificateByteDataToFile(string directoryName, string fileNameCertificate,
            string fileNamePassword, Stream certificateDataStream, string certificatePasswordSecured)
        {
            try
            {
                CreatePathForCertificateDirectory(directoryName);
                // GetCertificateBytes rewinds the stream to position 0 after copying. A
                // non-seekable stream therefore throws, and that exception ends in the catch
                // below.
                var certificateBytes = GetCertificateBytes(certificateDataStream);
                var encryptedPasswordBytes = Encoding.UTF8.GetBytes(certificatePasswordSecured);

                Log.Debug("Certificate file name and password to be stored on disk path {FileNameCertificate} {FileNamePassword}", fileNameCertificate, fileNamePassword);
                await using (var fileStream = new FileStream(fileNameCertificate, FileMode.Create, FileAccess.Write))
                    await fileStream.WriteAsync(certificateBytes, 0, certificateBytes.Length).ConfigureAwait(false);

                await using (var fileStream = new FileStream(fileNamePassword, FileMode.Create, FileAccess.Write))
                    await fileStream.WriteAsync(encryptedPasswordBytes, 0, encryptedPasswordBytes.Length).ConfigureAwait(false);

                return true;
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Exception in copying certificate data to disk");
                return false;
            }
        }

        /// <summary>
        /// Unlike IsCertificateFileBytes, this throws when the bytes cannot be loaded.
        /// </summary>
        public string GetThumbprintFromCertificateData(byte[] certificateData)
        {
#pragma warning disable SYSLIB0057
            var cert = new X509Certificate2(certificateData);
#pragma warning restore SYSLIB0057
            return cert.Thumbprint;
        }

        /// <summary>
        /// Returns null for null input. An object that is already an X509Certificate2 is returned
        /// as the same instance; any other X509Certificate is wrapped in a new X509Certificate2.
        /// </summary>
        public static X509Certificate2 ToCertificate2(X509Certificate cert) =>
            cert == null ? null : cert as X509Certificate2 ?? new X509Certificate2(cert);

        private static void CreatePathForCertificateDirectory(string directoryName)
        {
            Log.Information("Certificate directory path {DirectoryName}", directoryName);
            if (!Directory.Exists(directoryName))
            {
                Log.Debug("Certificate path for {DirectoryName} does not exist and needs to be created", directoryName);
                Directory.CreateDirectory(directoryName);
            }
        }

        /// <summary>
        /// Returns an empty list when the certificate has no extension under this OID. Otherwise it
        /// walks the top-level sequence and collects, in certificate order, the entries whose
        /// context-specific tag number is among the requested values. Passing no tag values
        /// therefore yields an empty list. Entries that fail to decode are logged and skipped. A
        /// CryptographicException during parsing is logged, and the entries gathered so far are
        /// returned.
        /// </summary>
        public static List<string> GetSubjectAlternativeNames(X509Certificate2 cert, params Asn1TagValue[] tagValues)
        {
            var san = cert.Extensions["2.5.29.17"];
            if (san == null)
                return new List<string>();

            // Duplicate requested values are dropped first. For example, asking for DnsName twice
            // builds one tag, so each matching entry is added only once.
            var tags = tagValues.Distinct().Select(x => new Asn1Tag(TagClass.ContextSpecific, (int)x)).ToList();
            var result = new List<string>();
            try
            {
                var sanReader = new AsnReader(san.RawData, AsnEncodingRules.BER);
                var sequenceReader = sanReader.ReadSequence(Asn1Tag.Sequence);
                while (sequenceReader.HasData)
                {
                    var tag = sequenceReader.PeekTag();
                    if (!tags.Contains(tag))
                    {
                        // Reading the whole encoded value advances past an entry that was not
                        // requested without decoding it.
                        sequenceReader.ReadEncodedValue();
                        continue;
                    }

                    // The entry is taken off first, so a failed read skips only that entry.
                    var entryReader = new AsnReader(sequenceReader.ReadEncodedValue(), AsnEncodingRules.BER);
                    try
                    {
                        var value = ReadAsnSequenceValue(entryReader, tag);
                        result.Add(value);
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex, "Could not read ASN1 tag {TagTagValue}", tag.TagValue);
                    }
                }
            }
            catch (CryptographicException e)
            {
                Log.Error("An error occurred while parsing the certificate data: {EMessage}", e.Message);
            }

            return result;
        }

        private static string ReadAsnSequenceValue(AsnReader sequenceReader, Asn1Tag tag) =>
            (Asn1TagValue)tag.TagValue switch
            {
                Asn1TagValue.DnsName => sequenceReader.ReadCharacterString(UniversalTagNumber.IA5String, tag),
                Asn1TagValue.IPAddress => new IPAddress(sequenceReader.ReadOctetString(tag)).ToString(),
                Asn1TagValue.Uri => sequenceReader.ReadCharacterString(UniversalTagNumber.IA5String, tag),
                Asn1TagValue.Rfc822Name => sequenceReader.ReadCharacterString(UniversalTagNumber.IA5String, tag),
                Asn1TagValue.RegisteredId => sequenceReader.ReadObjectIdentifier(tag),
                _ => throw new NotSupportedException("ASN1 Tag Type not supported!"),
            };

        /// <summary>
        /// Splits the subject on commas and returns the text after the first '=' in the first part
        /// that starts with "CN=", ignoring case. For example, "CN=host.local, O=Org" gives
        /// "host.local". Parts after the first keep their leading space, so in "O=Org, CN=x" the
        /// part " CN=x" does not match and the result is empty.
        /// </summary>
        public static ReadOnlySpan<char> ExtractSubjectCommonName(string subjectName)
        {
            if (string.IsNullOrEmpty(subjectName))
                return ReadOnlySpan<char>.Empty;

            var commonNameSequence =
                subjectName.Split(',', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault(x =>
                    x.StartsWith("CN=", StringComparison.OrdinalIgnoreCase));
            if (commonNameSequence is null)
            {
                return ReadOnlySpan<char>.Empty;
            }
            ReadOnlySpan<char> contents = commonNameSequence.AsSpan();
            return contents[(contents.IndexOf('=') + 1)..];
        }

        /// <summary>
        /// Looks for any key followed directly by "=". For example, keys ["DNS"] match the text
        /// "DNS=host".
        /// </summary>
        public static bool SubjectAlternativeNameContains(string san, string[] keys) => SubjectAlternativeNameContains(san, string.Empty, "=", keys);

        /// <summary>
        /// Builds key + separator + value for each non-empty key and returns true if any of them
        /// occurs anywhere in san as a substring, ignoring case. For example, san "DNS
        /// Name=host.example", key "Name", separator "=" and value "host" produce "Name=host",
        /// which is found, so the result is true. An empty or null san or separator returns false.
        /// </summary>
        public static bool SubjectAlternativeNameContains(string san, string value, string separator, string[] keys) =>
            !string.IsNullOrEmpty(san) && !string.IsNullOrEmpty(separator) &&
            keys.Where(x => !string.IsNullOrEmpty(x)).Select(key => key + separator + value)
                .Any(x => san.IndexOf(x, 0, StringComparison.OrdinalIgnoreCase) >= 0);

        /// <summary>
        /// Issues a certificate with a new RSA key pair, signed with the root's private key. The
        /// subject is the given CN plus fixed organization attributes. The DNS alternative names
        /// are subjectCN (unless already listed) followed by every alternate name. Server
        /// certificates get both extended key usages and client certificates get one; any extra
        /// extensions are appended. Validity runs from the start of the current UTC day to the
        /// expiry date, with a random 20-byte serial. Each failure is logged and retried, and null
        /// is returned after five failed attempts.
        /// </summary>
        public X509Certificate2 GenerateCertificateFromRoot(X509Certificate2 rootCertificate, string subjectCN,
            X500DistinguishedName issuerName,
            DateTimeOffset certificateExpiryDate,
            List<string> alternateNames, string friendlyName,
            bool isClientCert = false, IList<X509Extension> extensions = null,
            int keyStrength = 4096)
        {
            // This runs outside the retry loop, so a root without an exportable RSA private key
            // throws straight to the caller and is not retried.
            var privateKey = GetPrivateKey(rootCertificate);
            // Only the CN varies between child certificates; the other subject attributes are the
            // same for all of them.
            var subjectName = "CN=" + subjectCN + ", O=DRATAVO RIL, L=Waterloo, S=ON, C=CA";

            for (var i = 1; i <= MaxCertificateGenerationRetryAttempt; i++)
            {
                try
                {
                    Log.Debug(
                        "Generating signed child with subjectName {SubjectName} issued by {IssuerNameName}, friendly name {FriendlyName} and valid till {CertificateExpiryDate}",
                        subjectName, issuerName.Name, friendlyName, certificateExpiryDate);

                    var builder = new SubjectAlternativeNameBuilder();
                    // Stops the CN from being added twice when alternateNames already contains it.
                    // A null alternateNames throws here on every attempt, so the method ends by
                    // returning null.
                    if (!string.IsNullOrEmpty(subjectCN) && alternateNames.Contains(subjectCN) == false)
                    {
                        builder.AddDnsName(subjectCN);
                    }

                    /* these are alternate Names for which client can use one of these names for connecting to a server */
                    foreach (var tempAlternateName in alternateNames)
                    {
                        builder.AddDnsName(tempAlternateName);
                    }

                    var sanBuilder = builder.Build();

                    // This new key pair belongs to the child certificate. The issuer key created
                    // below is used only to sign.
                    var rsa = RSA.Create(keyStrength);
                    var request = new CertificateRequest(subjectName, rsa, HashAlgorithmName.SHA256,
                        RSASignaturePadding.Pkcs1);
                    request.CertificateExtensions.Add(sanBuilder);

                    if (!isClientCert)
                    {
                        /* client authorization, server authorization */
                        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(
                            new OidCollection {new Oid("1.3.6.1.5.5.7.3.2"), new Oid("1.3.6.1.5.5.7.3.1")},
                            false));
                    }
                    else
                    {
                        request.CertificateExtensions.Add(
                            new X509EnhancedKeyUsageExtension(new OidCollection {new Oid("1.3.6.1.5.5.7.3.2")}, false));
                    }

                    if (extensions is not null)
                    {
                        foreach (var extension in extensions)
                        {
                            request.CertificateExtensions.Add(extension);
                        }
                    }

                    var issuerPrivateKey = RSA.Create(privateKey);

                    // NotBefore is midnight UTC of the current day, so the certificate is already
                    // valid for the hours of today that have passed. The certificate returned by
                    // Create has no private key attached.
                    X509Certificate2 certificate =
                        request.Create(issuerName,
                            X509SignatureGenerator.CreateForRSA(issuerPrivateKey, RSASignaturePadding.Pkcs1),
                            DateTime.UtcNow.Date, certificateExpiryDate, GetRandomBytes());

                    // On Windows, the private parameters are exported and loaded into a persisted
                    // machine-store key container before the key is attached. The friendly name is
                    // set only on this path.
                    if (OperatingSystem.IsWindows())
                    {
                        var privateKeyParamters = rsa.ExportParameters(true);
                        var certificateWithPrivateKey = GetCertificateWithPrivateKey(privateKeyParamters, certificate);
                        certificateWithPrivateKey.FriendlyName = friendlyName;
                        return certificateWithPrivateKey;
                    }

                    // On other platforms the in-memory key is attached directly, and no friendly
                    // name is set.
                    certificate = certificate.CopyWithPrivateKey(rsa);

                    return certificate;
                }
                catch (Exception ex)
                {
                    /* Retrying as this code is throwing CryptoExceptions where we haven't had much luck with re-producing error */
                    Log.Error(ex, "Exception while trying to generate component certificates");
                }
            }

            return null;
        }

        /// <summary>
        /// Creates a self-signed CA with a subject key identifier, a non-critical basic constraint
        /// marking it as a CA with no path-length limit, and critical key usages. It is valid from
        /// now for numYearsValid years. When includeKey is false, the returned parameters hold only
        /// the public modulus and exponent, and the certificate carries no private key. If all five
        /// attempts fail, the result is null with default parameters.
        /// </summary>
        public (X509Certificate2, RSAParameters) GenerateCACertificate(X500DistinguishedName subjectName,
            string friendlyName,
            int numYearsValid, string? password = null, bool includeKey = false,
            int keyStrength = 4096)
        {
            for (var i = 1; i <= MaxCertificateGenerationRetryAttempt; i++)
            {
                try
                {
                    Log.Debug("Generating Root with SubjectName {SubjectNameName}, friendlyName {FriendlyName}, years valid {NumYearsValid}", subjectName.Name, friendlyName, numYearsValid);

                    var rsa = RSA.Create(keyStrength);
                    var request = new CertificateRequest(subjectName, rsa, HashAlgorithmName.SHA256,
                        RSASignaturePadding.Pkcs1);

                    request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));

                    request.CertificateExtensions.Add(
                        new X509BasicConstraintsExtension(true, false, 0, false));

                    request.CertificateExtensions.Add(
                        new X509KeyUsageExtension(
                            X509KeyUsageFlags.KeyCertSign |
                            X509KeyUsageFlags.KeyAgreement |
                            X509KeyUsageFlags.DataEncipherment |
                            X509KeyUsageFlags.KeyEncipherment |
                            X509KeyUsageFlags.DigitalSignature, true));

                    var now = DateTimeOffset.UtcNow;
                    var expirationDate = now.AddYears(numYearsValid);

                    // The request's own key signs the certificate, so issuer and subject are the
                    // same name.
                    var certificate = request.CreateSelfSigned(now, expirationDate);

                    if (OperatingSystem.IsWindows())
                        certificate.FriendlyName = friendlyName;

                    // ExportParameters(false) leaves out the private parts. That is why the
                    // certificate is rebuilt below, so that neither returned value exposes the
                    // key.
                    var privateKey = rsa.ExportParameters(includeKey);
                    if (!includeKey)
                    {
                        // Round-tripping through the public-only export produces a certificate
                        // object without the private key that CreateSelfSigned attached.
                        var bytes = certificate.Export(X509ContentType.Cert);
                        certificate = new X509Certificate2(bytes);
                    }

                    return (certificate, privateKey);
                }
                catch (Exception ex)
                {
                    /* Retrying as this code is throwing CryptoExceptions where we haven't had much luck with re-producing error */
                    Log.Error(ex, "Exception while trying to generate CA certificate");
                }
            }

            return (null, default(RSAParameters));
        }


        /// <summary>
        /// Exposes the attempt limit, currently 5, that both generation loops use.
        /// </summary>
        public int GetMAxCertificateGenerationAttempt()
        {
            return MaxCertificateGenerationRetryAttempt;
        }

        /// <summary>
        /// Loads the key into a new machine-store key container with a random GUID name.
        /// PersistKeyInCsp keeps that container after the provider object is released. The
        /// certificate returned by CopyWithPrivateKey refers to this container.
        /// </summary>
        [SupportedOSPlatform("windows")]
        private X509Certificate2 GetCertificateWithPrivateKey(RSAParameters rsaParameters, X509Certificate2 certificate)
        {
            var rsaCryptoServiceProvider = new RSACryptoServiceProvider(new CspParameters
            {
                KeyContainerName = Guid.NewGuid().ToString(),
                KeyNumber = 1,
                Flags = CspProviderFlags.UseMachineKeyStore
            })
            {
                PersistKeyInCsp = true
            };
            rsaCryptoServiceProvider.ImportParameters(rsaParameters);

            return certificate.CopyWithPrivateKey(rsaCryptoServiceProvider);
        }

        /// <summary>
        /// Get private keys from X509Certificate.
        /// </summary>
        /// <param name="cert">certificate for which to get private key.</param>
        /// <returns>private key.</returns>
        public RSAParameters GetPrivateKey(X509Certificate2 cert)
        {
            // Round-trips the key through encrypted PKCS#8, using a fixed password and one
            // iteration, and then exports it in plain form. This returns full private parameters
            // even when the loaded key allows only encrypted export. A certificate without an RSA
            // private key makes this throw.
            var privateKey = cert.GetRSAPrivateKey();
            using var privateKeyExporter = RSA.Create();
            privateKeyExporter.ImportEncryptedPkcs8PrivateKey("password".AsSpan(), privateKey.ExportEncryptedPkcs8PrivateKey(
                "password".AsSpan(), new PbeParameters(PbeEncryptionAlgorithm.Aes128Cbc,
                    HashAlgorithmName.SHA256, 1)), out _);
            var key = privateKeyExporter.ExportParameters(true);

            return key;
        }

        public (X509Certificate2, string) GenerateEncryptionCertForComponent(string componentName, int numYearsValid,
            out string keyEncryptionKeySecured, out byte[] keyEncryptionKeyBytes, out string dataEncryptionKeySecured,
            out byte[] dataEncryptionKeyBytes)
        {
            // Passes this instance to the helper together with the caller's arguments; every out
            // value comes from the helper.
            return CertificateEncryptionUtilities.GenerateEncryptionCertForComponent(componentName, numYearsValid, this,
                out keyEncryptionKeySecured, out keyEncryptionKeyBytes, out dataEncryptionKeySecured,
                out dataEncryptionKeyBytes);
        }

        public void GenerateDekByEncryptionCertForComponent(X509Certificate2? cert, string base64KekEncrypted,
            out string dataEncryptionKeySecured, out byte[] dataEncryptionKeyBytes)
        {
            CertificateEncryptionUtilities.GenerateDekByEncryptionCertForComponent(cert, base64KekEncrypted,
                out dataEncryptionKeySecured, out dataEncryptionKeyBytes);
        }

        public string BuildEncryptionCertPassword(string baseString)
        {
            return CertificateEncryptionUtilities.BuildEncryptionCertPassword(baseString);
        }

        /// <summary>
        /// Export the passed cert to a pfx file.
        /// </summary>
        public static void ExportCertPfx(X509Certificate2 cert, string outputFileName, string password)
        {
            Log.Debug("Exporting cert {CertSubject} to {OutputFileName}...", cert.Subject, outputFileName);

            // Creates the parent directory when it is missing. File.WriteAllBytes then replaces
            // any existing file at that path.
            var directoryName = Path.GetDirectoryName(outputFileName);
            if (Directory.Exists(directoryName) == false)
            {
                Log.Information(" Directory does not exist! Creating {OutputFileName}...", outputFileName);
                Directory.CreateDirectory(directoryName);
            }

            File.WriteAllBytes(outputFileName, cert.Export(X509ContentType.Pfx, password));
        }

        /// <summary>
        /// Exports the certificate as a PFX protected by plainPassword, then zips the PFX together
        /// with that same password as readable text.
        /// </summary>
        public async Task<MemoryStream> ExportCertPfxInMemoryZipAsync(
            X509Certificate2 cert,
            string outputFileName,             // e.g. "cert.pfx" (used as entry name hint)
            string plainPassword)
        {
            var pfxBytes = cert.Export(X509ContentType.Pfx, plainPassword);
            return await ExportToZipStreamAsync(pfxBytes, outputFileName, plainPassword);
        }

        /// <summary>
        /// Builds a zip in a MemoryStream with two entries: the certificate bytes under
        /// certificateFileName and the password text under passwordFileName. The returned stream is
        /// left positioned at its end, so callers must seek to 0 before reading it.
        /// </summary>
        public async Task<MemoryStream> ExportToZipStreamAsync(
            byte[] plainCertificateBytes,
            string certificateFileName,
            string plainPassword,
            string passwordFileName = "password.txt")
        {
            // Create ZIP in memory
            var outStream = new MemoryStream();

            // leaveOpen keeps outStream usable after the archive is disposed. That disposal
            // happens when this block ends and writes the zip's central directory, so the stream
            // is complete only after this block.
            using (var archive = new System.IO.Compression.ZipArchive(outStream, System.IO.Compression.ZipArchiveMode.Create, leaveOpen: true))
            {
                // Add file 1 (e.g., certificate.pfx)
                var entry1 = archive.CreateEntry(certificateFileName, CompressionLevel.Optimal);
                await using (var entryStream1 = entry1.Open())
                await using (var fileToCompressStream1 = new MemoryStream(plainCertificateBytes))
                {
                    await fileToCompressStream1.CopyToAsync(entryStream1);
                }

                // Add file 2 (e.g., password.txt)
                var entry2 = archive.CreateEntry(passwordFileName, CompressionLevel.Optimal);
                // The writer is disposed before the entry stream, so its buffered text is flushed
                // into the entry. StreamWriter's default encoding is UTF-8 without a byte order
                // mark.
                await using (var entryStream2 = entry2.Open())
                await using (var writer = new StreamWriter(entryStream2))
                {
                    writer.Write(plainPassword);
                }
            }
            return outStream;
        }

        public X509Certificate2 GetCertificateFromLocalTrustStore(string thumbprint, bool isRoot = false)
        {
            return GetCertificateFromLocalTrustStoreStatic(thumbprint, isRoot);
        }

        /// <summary>
        /// isRoot selects the Root store instead of My. The location is always LocalMachine.
        /// </summary>
        public static X509Certificate2 GetCertificateFromLocalTrustStoreStatic(string thumbprint, bool isRoot = false)
        {
            var storeName = isRoot ? StoreName.Root : StoreName.My;
            return GetCertificateFromTrustStore(thumbprint, storeName, StoreLocation.LocalMachine);
        }

        /// <summary>
        /// Opens the store read-only and searches by thumbprint with validOnly set to true, so
        /// certificates that fail platform validation are not returned. Returns null when nothing
        /// matches. Open or search failures are logged and rethrown.
        /// </summary>
        public static X509Certificate2 GetCertificateFromTrustStore(string thumbprint, StoreName storeName = StoreName.My, StoreLocation storeLocation = StoreLocation.LocalMachine)
        {
            try
            {
                using var store = new X509Store(storeName, storeLocation);
                store.Open(OpenFlags.ReadOnly);
                return store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, true)
                    .FirstOrDefault();
            }
            catch (Exception ex)
            {
                Log.Error(ex,
                    "Failed to fetch a certificate from the trust store, store name = {StoreName}, store location = {StoreLocation}, thumbprint = {Thumbprint}",
                    storeName, storeLocation, thumbprint);
                throw;
            }
        }

        /// <summary>
        /// Converts a certificate into Base64 encoded string.
        /// </summary>
        /// <param name="cert">The certificate to convert.</param>
        /// <param name="contentType">The content type for the exported certificate.</param>
        /// <returns>A Base64 encoded string representing the certificate.</returns>
        public string ConvertToBase64String(X509Certificate2 cert, X509ContentType contentType = X509ContentType.Pfx)
        {
            // With no password argument, the default Pfx export is written without password
            // protection before Base64 encoding.
            return Convert.ToBase64String(cert.Export(contentType));
        }

        /// <summary>
        /// Converts the certificate first; a null certificate stays null and then fails in the
        /// overload below.
        /// </summary>
        public static string GetCertInfoForLog(X509Certificate cert)
            => GetCertInfoForLog(ToCertificate2(cert));

        /// <summary>
        /// Produces one log line with subject, issuer, serial, thumbprint and the validity range as
        /// locale-formatted date strings.
        /// </summary>
        public static string GetCertInfoForLog(X509Certificate2 cert)
        {
            var builder = new StringBuilder();
            builder.Append($"[Subject] {cert.Subject} ");
            builder.Append($"[Issuer] {cert.Issuer} ");
            builder.Append($"[Serial] {cert.SerialNumber} ");
            builder.Append($"[Thumbprint] {cert.Thumbprint} ");
            builder.Append($"[Valid] {cert.GetEffectiveDateString()} - {cert.GetExpirationDateString()}");
            return builder.ToString();
        }

        /// <summary>
        /// Removes every character that is not an ASCII letter, digit or underscore, lowercases the
        /// rest, and uppercases it again when toUpper is set. For example, "ab:CD 12" becomes
        /// "abcd12", or "ABCD12" with toUpper. A null input makes Regex.Replace throw.
        /// </summary>
        public static string SanitizeThumbprint(string input, bool toUpper = false)
        {
            var output = Regex.Replace(input, "[^a-zA-Z0-9_]+", "", RegexOptions.None,
                RegexMatchTimeout.Default).ToLower();
            return toUpper ? output.ToUpper() : output;
        }

        /// <summary>
        /// Slightly sanitise and check if thumbprints are equal.
        /// </summary>
        public static bool AreEqualThumbprints(string t1, string t2)
        {
            // Both sides are sanitized first, so "AB:cd 12" and "abcd12" are equal.
            return SanitizeThumbprint(t1) == SanitizeThumbprint(t2);
        }

        /// <summary>
        /// Takes the server certificate from the local machine My store and the root from the local
        /// machine Root store. Either may be null when no valid match exists.
        /// </summary>
        public (X509Certificate2, X509Certificate2) GetHttpCertificatesFromTrustStore(
            string httServerCertificateThumbprint,
            string httpRootCertificateThumbprint)
        {
            var server = GetCertificateFromTrustStore(httServerCertificateThumbprint);
            var root = GetCertificateFromTrustStore(httpRootCertificateThumbprint, StoreName.Root);
            return (server, root);
        }

        private byte[] GetRandomBytes()
        {
            // Twenty random bytes become the certificate serial number in
            // GenerateCertificateFromRoot.
            var randBytes = new byte[20];
            Rand.GetBytes(randBytes);
            return randBytes;
        }

        /// <summary>
        /// Copies from the stream's current position and then rewinds it to 0, so the caller can
        /// read it again. This throws for streams that cannot seek.
        /// </summary>
        private static byte[] GetCertificateBytes(Stream stream)
        {
            using var memoryStream = new MemoryStream();
            stream.CopyTo(memoryStream);
            stream.Position = 0;
            return memoryStream.ToArray();
        }

        /// <summary>
        /// Joins the names with commas and puts a backslash before each comma, semicolon or double
        /// quote inside a name, so that SplitDistinguishedNames can recover the list. The first
        /// pass counts the exact output length: two for each special character, one for each other
        /// character, one comma per name, minus the trailing comma. For example, ["a,b","c"] gives
        /// 4+1 plus 1+1, minus 1, which is 6, producing "a\,b,c". An empty list returns an empty
        /// string.
        /// </summary>
        public static string ConcatDistinguishedNames(IList<string> distinguishedNames)
        {
            if (distinguishedNames.Count == 0)
            {
                return string.Empty;
            }

            var length = 0;
            foreach (var distinguishedName in distinguishedNames)
            {
                for (int i = 0; i < distinguishedName.Length; i++)
                {
                    var c = distinguishedName[i];
                    length += SpecialCharsInSan.Contains(c) ? 2 : 1;
                }

                length++; // account for ","
            }

            length--; // last comma is not preserved

            // The callback must write exactly length characters. If the counting loop above and
            // this loop ever disagree, the index overruns the span or leaves characters unset.
            return string.Create(length, distinguishedNames, (span, state) =>
            {
                var spanIndex = 0;
                for (var j = 0; j < distinguishedNames.Count; j++)
                {
                    var distinguishedName = distinguishedNames[j].AsSpan();
                    var item = distinguishedName.ToString();
                    for (int i = 0; i < item.Length; i++)
                    {
                        var c = item[i];
                        if (SpecialCharsInSan.Contains(c))
                        {
                            span[spanIndex++] = '\\';
                        }

                        span[spanIndex++] = c;
                    }

                    // No comma is written after the last name, which matches the decrement above.
                    if (j < distinguishedNames.Count - 1)
                    {
                        span[spanIndex++] = ',';
                    }
                }

                return;
            });
        }

        /// <summary>
        /// Splits on commas that are not escaped and drops each escaping backslash, so "a\,b,c"
        /// gives ["a,b","c"]. Empty segments between commas are kept, so "a,,b" gives ["a","","b"].
        /// A trailing empty segment is dropped because the final add below needs a non-empty
        /// buffer, so "a," gives ["a"]. Null or empty input returns an empty array.
        /// </summary>
        public static IEnumerable<string> SplitDistinguishedNames(string distinguishedNames)
        {
            if (string.IsNullOrEmpty(distinguishedNames))
            {
                return Array.Empty<string>();
            }

            // ReSharper disable once InconsistentNaming
            var DNs = new List<string>();
            var buffer = new StringBuilder();
            var isEscapeSequence = false;

            foreach (var t in distinguishedNames)
            {
                switch (t)
                {
                    case ',' when !isEscapeSequence:
                        DNs.Add(buffer.ToString());
                        buffer.Clear();
                        break;
                    // Continuing here skips the reset at the end of the loop, so the next
                    // character, even a comma or another backslash, is appended literally. For
                    // example, "\\" yields a single backslash, and a lone backslash at the very
                    // end is dropped.
                    case '\\' when !isEscapeSequence:
                        isEscapeSequence = true;
                        continue;
                    default:
                        buffer.Append(t);
                        break;
                }
                // Any character other than an escaping backslash ends the escape, whether it was
                // appended or used as a separator.
                isEscapeSequence = false;
            }

            if (buffer.Length > 0)
            {
                DNs.Add(buffer.ToString());
            }

            return DNs;
        }
    }
}
