/*
 * Collects certificate records into a clone manifest during backup, then writes the protected
 * certificates out as files. AssembleCertAsync adds one manifest entry per component, certificate
 * type and protocol. It fills the entry through FetchCertificateInfoAsync, which for some
 * combinations first asks the application config in the database whether a trust-store thumbprint
 * is set, and otherwise reads the encrypted certificate from the database.
 * DecryptAndExportCertsToBackupAsync later walks one component's entries, decrypts password and
 * content with a data protector, and writes a .pfx and a .txt file named by thumbprint into the
 * context's temporary Certs folder. Missing certificates and export failures are recorded in the
 * context's Warnings list instead of stopping the run.
 */
using System.Reflection;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Cloning;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Common.Logging;
using Convert = System.Convert;

namespace Dratavo.Connect.Installer.Common.Services.Cloning;

internal static class CloneCertificateHelpers
{
    /// <summary>
    /// Logger tagged with the declaring type, which is found at run time from the static
    /// initializer.
    /// </summary>
    private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    /// Adds at most one manifest entry per (component, certificate type, protocol) triple; a triple
    /// already present returns at once without any database query. connStr is used both for the
    /// application config lookup and for the certificate query.
    /// </summary>
    public static async Task AssembleCertAsync(
        CloneContext context,
        CertificateType certificateType,
        Protocol protocol,
        ComponentType componentType,
        string connStr)
    {
        var certInfo = context.Manifest.Certificates.FirstOrDefault(x =>
                           x.ComponentType == componentType &&
                           x.CertificateType == certificateType &&
                           x.Protocol == protocol);
        if (certInfo != null)
        {
            return;
        }

        certInfo = new ManifestCertificateInfo(certificateType, protocol, componentType);

        // Null means no configured trust-store thumbprint and no database certificate were found,
        // or the component type is not handled; the entry is then not added, so a later call for
        // the same triple queries again.
        var certInfoFromDb = await FetchCertificateInfoAsync(certInfo, connStr);
        if (certInfoFromDb == null)
        {
            Log.Warning("Cert {ManifestCertificateInfo} is not found in db nor TrustStore", certInfo);
            context.Warnings.Add($"Cert {certInfo} is not found in db nor TrustStore");
            return;
        }

        // Trust-store results carry no bytes, so only the thumbprint and InTrustStore flag are
        // stored for them. Database bytes are kept still encrypted, as Base64 text in
        // EncryptedContent; the export step decodes and decrypts them.
        if (certInfoFromDb.CertBytes != null)
        {
            certInfo.EncryptedContent = Convert.ToBase64String(certInfoFromDb.CertBytes);
            certInfo.EncryptedPassword = certInfoFromDb.CertPass;
        }

        certInfo.Thumbprint = certInfoFromDb.Thumbprint;
        certInfo.InTrustStore = certInfoFromDb.InTrustStore;

        // The entry is added only once fully filled, so the duplicate check at the top of this
        // method only ever sees complete entries.
        context.Manifest.Certificates.Add(certInfo);
        Log.Information("{CertificateInfo}", certInfo);
    }

    /// <summary>
    /// Picks the lookup by component type. For MS only the server/Http certificate consults the
    /// trust-store settings; for FS, server/Http and root/Http consult UseCertificateFromTrustStore
    /// with their own thumbprint key. Without a trust-store thumbprint both fall back to the
    /// matching database query, and any other component type yields null.
    /// </summary>
    private static async Task<CertificateResult?> FetchCertificateInfoAsync(
        ManifestCertificateInfo info,
        string connStr)
    {
        byte[]? certRaw;
        string certPass;
        string thumbprint;
        string? configKeyThumbprint;

        switch (info.ComponentType)
        {
            case ComponentType.MS:
                // ICF/Zone sync cert - check TrustStore first (always available for MS)
                if (info.CertificateType == CertificateType.server && info.Protocol == Protocol.Http)
                {
                    var thumbprintFromTrustStore = await FetchThumbprintFromTrustStoreAsync(
                        connStr,
                        "useHttpCertificateFromTrustStore",
                        "httpCertificateThumbprint");

                    // An empty or missing thumbprint falls through to the database query below.
                    if (!string.IsNullOrEmpty(thumbprintFromTrustStore))
                    {
                        return CertificateResult.FromTrustStore(thumbprintFromTrustStore);
                    }
                }

                // Fallback to database
                (certRaw, certPass, thumbprint) =
                    await SQLHelper.FetchActiveCertificateEncryptedAsync(connStr, false,
                        info.ComponentType, info.CertificateType, info.Protocol);
                break;

            case ComponentType.FS:
                // An empty key means this type/protocol pair has no trust-store setting, which
                // skips the trust-store check. Example: root with Http picks
                // HttpRootCertificateThumbprint; any other pair besides server/Http keeps the
                // empty key.
                configKeyThumbprint = string.Empty;
                if (info.CertificateType == CertificateType.server && info.Protocol == Protocol.Http)
                {
                    configKeyThumbprint = "HttpCertificateThumbprint";
                }
                else if (info.CertificateType == CertificateType.root && info.Protocol == Protocol.Http)
                {
                    configKeyThumbprint = "HttpRootCertificateThumbprint";
                }

                // Already handled, only check TrustStore if they are from config
                if (!string.IsNullOrEmpty(configKeyThumbprint))
                {
                    // Check TrustStore first (uses FS-specific config keys)
                    thumbprint = await FetchThumbprintFromTrustStoreAsync(
                        connStr,
                        "UseCertificateFromTrustStore",
                        configKeyThumbprint);
                    if (!string.IsNullOrEmpty(thumbprint))
                    {
                        return CertificateResult.FromTrustStore(thumbprint);
                    }
                }

                // Fallback to database
                (certRaw, certPass, thumbprint) =
                    await SQLHelper.FetchActiveFsCertificateEncryptedAsync(connStr,
                        info.CertificateType.ToString(), info.Protocol.ToString());
                break;

            default:
                return null;
        }

        // When the query returns no certificate bytes the result is null, reported the same way as
        // no match.
        if (certRaw == null)
        {
            return null;
        }

        return CertificateResult.FromDb(thumbprint, certRaw, certPass);
    }

    /// <summary>
    /// Reads both config keys in one query and returns the thumbprint only when the flag parses as
    /// boolean true and the thumbprint is present and non-empty. Example: flag "True" with a
    /// thumbprint returns that thumbprint; flag "false", a value such as "yes" that bool.TryParse
    /// rejects, a missing key or an empty thumbprint all return null.
    /// </summary>
    public static async Task<string?> FetchThumbprintFromTrustStoreAsync(
        string connStr,
        string configKeyUseTrustStore,
        string configKeyThumbprint)
    {
        var configs = await SQLHelper.GetApplicationConfigsFromDbAsync(connStr,
            new[] { configKeyUseTrustStore, configKeyThumbprint });

        if (configs.TryGetValue(configKeyUseTrustStore, out var useTrustStoreStr) &&
            bool.TryParse(useTrustStoreStr, out var useTrustStore) &&
            useTrustStore &&
            configs.TryGetValue(configKeyThumbprint, out var thumbprint) &&
            !string.IsNullOrEmpty(thumbprint))
        {
            return thumbprint;
        }

        return null;
    }

    /// <summary>
    /// Handles only the given component's entries that hold database content. When the protector
    /// cannot decrypt the password or the content, the entry is skipped with an error log only and
    /// no warning is added.
    /// </summary>
    public static async Task DecryptAndExportCertsToBackupAsync(
        CloneContext context,
        ComponentType componentType,
        BaseDataProtector dataProtector)
    {
        foreach (var certInfo in context.Manifest.Certificates.Where(x => x.ComponentType == componentType))
        {
            // Skip if cert is from TrustStore (no content to decrypt/export)
            if (certInfo.InTrustStore)
            {
                continue;
            }

            // Failures after the decrypt checks, such as a pfx that cannot be loaded with its
            // password or a failed file write, are caught per entry; the remaining certificates
            // still get exported and the failure becomes a warning.
            try
            {
                // Decrypt the certificate password and content
                if (!dataProtector.TryDecrypt(certInfo.EncryptedPassword, out var certPass))
                {
                    Log.Error("Cannot decrypt certificate password using {DataProtectorPurpose}",
                        dataProtector.Purpose);
                    continue;
                }

                // EncryptedContent holds the Base64 text written by AssembleCertAsync; a malformed
                // string throws here and lands in the catch below.
                var encryptedContent = Convert.FromBase64String(certInfo.EncryptedContent);
                if (!dataProtector.TryDecrypt(encryptedContent, out var certRaw))
                {
                    Log.Error("Cannot decrypt certificate content using {DataProtectorPurpose}",
                        dataProtector.Purpose);
                    continue;
                }

                // Write them back to Temp folder
                var cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(certRaw, certPass,
                    System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.Exportable);

                var certDir = context.GetTempPathCerts();
                Directory.CreateDirectory(certDir);

                // Several entries can share a thumbprint, for example across components exported
                // into the same temp folder, and they then write to the same file pair.
                var fileName = certInfo.Thumbprint.ToUpper(); // To help searching on windows
                var certOutputPath = Path.Combine(certDir, fileName + ".pfx");
                // Example: if a keyless certificate comes after an entry with the same thumbprint
                // that already wrote its file, the existing files are kept; a certificate that has
                // a private key always overwrites.
                if (File.Exists(certOutputPath) && !cert.HasPrivateKey)
                {
                    // If overlapping with private key, don't overwrite
                    continue;
                }

                await File.WriteAllBytesAsync(certOutputPath, certRaw);
                // The password goes into a text file beside the pfx with the same base name, the
                // pair of paths CloneContext.GetTempPathForCert builds from a thumbprint.
                await File.WriteAllTextAsync(Path.Combine(certDir, fileName + ".txt"), certPass);
                certPass = null;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to export certificate {ManifestCertificateInfo}", certInfo);
                context.Warnings.Add($"Failed to export certificate {certInfo}");
            }
        }
    }

    /// <summary>
    /// Outcome of one lookup. FromDb carries bytes and password with InTrustStore false;
    /// FromTrustStore carries only a thumbprint with InTrustStore true. AssembleCertAsync copies
    /// these fields into the manifest entry.
    /// </summary>
    public class CertificateResult
    {
        public static CertificateResult FromDb(string thumbprint, byte[] certBytes, string certPass)
        {
            return new CertificateResult
            {
                Thumbprint = thumbprint,
                CertBytes = certBytes,
                CertPass = certPass,
                InTrustStore = false
            };
        }

        public static CertificateResult FromTrustStore(string thumbprint)
        {
            return new CertificateResult
            {
                Thumbprint = thumbprint,
                CertBytes = null,
                CertPass = null,
                InTrustStore = true
            };
        }
        public string Thumbprint { get; set; }
        public byte[]? CertBytes { get; set; }
        public string? CertPass { get; set; }
        public bool InTrustStore { get; set; }
    }
}
