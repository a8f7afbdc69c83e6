/*
 * Builds the certificate entries of a clone manifest and later writes the certificates out as
 * files for the backup. AssembleCertAsync adds at most one entry per component, certificate type
 * and protocol. For each entry it first checks whether application config says to use a
 * certificate from the trust store; if not, it reads the encrypted certificate from the database.
 * Trust-store entries carry only a thumbprint, while database entries carry base64 content and the
 * password as read. DecryptAndExportCertsToBackupAsync runs after the manifest is filled. It
 * decrypts each database entry with the given data protector and writes a .pfx file and a matching
 * .txt file under the context's certificate temp folder. A certificate that cannot be found or
 * exported is added to context.Warnings, and processing continues with the other certificates.
 */
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common.Cloning;
using Dratavo.IoT.Common.Encryption;
using Dratavo.IoT.Common.Logging;

namespace Dratavo.IoT.Installer.Common.Services.Cloning
{
    internal static class CloneCertificateHelpers
    {
        /// <summary>
        /// Logger bound to the declaring class and created lazily through LazyLogger.
        /// </summary>
        private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Holds either database bytes plus password, or only a trust-store thumbprint. The two
        /// factories keep InTrustStore consistent with whether CertBytes is set.
        /// </summary>
        public class CertificateResult
        {
            public static CertificateResult FromDb(string thumbprint, byte[] certBytes, string certPass) => new CertificateResult
            {
                Thumbprint = thumbprint,
                CertBytes = certBytes,
                CertPass = certPass,
                InTrustStore = false
            };

            public static CertificateResult FromTrustStore(string thumbprint) => new CertificateResult
            {
                Thumbprint = thumbprint,
                CertBytes = null,
                CertPass = null,
                InTrustStore = true
            };

            public string Thumbprint { get; set; }
            public byte[] CertBytes { get; set; }
            public string CertPass { get; set; }
            public bool InTrustStore { get; set; }
        }

        public static async Task AssembleCertAsync(
            CloneContext context,
            CertificateType certificateType,
            Protocol protocol,
            ComponentType componentType,
            string connStr)
        {
            // An entry is matched on all three keys. If one already exists, the method returns
            // before any database query, so calling it again neither duplicates nor overwrites
            // that entry.
            ManifestCertificateInfo certInfo = context.Manifest.Certificates.FirstOrDefault(x => x.ComponentType == componentType
                                                                                && x.CertificateType == certificateType
                                                                                && x.Protocol == protocol);

            if (certInfo != null)
            {
                return;
            }

            certInfo = new ManifestCertificateInfo(certificateType, protocol, componentType);

            var certResult = await FetchCertificateInfoAsync(certInfo, connStr);
            // Null means neither source had the certificate. This is recorded as a warning instead
            // of an exception, so the clone goes on without this entry.
            if (certResult == null)
            {
                Log.Warning("Cert {ManifestCertificateInfo} is not found in db nor TrustStore", certInfo);
                context.Warnings.Add($"Cert {certInfo} is not found in db nor TrustStore");
                return;
            }

            // CertBytes is null for trust-store results, so the content and password fields stay
            // unset. Database bytes are stored as base64, which the export step decodes again.
            if (certResult.CertBytes != null)
            {
                certInfo.EncryptedContent = Convert.ToBase64String(certResult.CertBytes);
                certInfo.EncryptedPassword = certResult.CertPass;
            }
            certInfo.Thumbprint = certResult.Thumbprint;
            certInfo.InTrustStore = certResult.InTrustStore;

            // Only a fully populated entry reaches the manifest; the not-found path returned
            // earlier.
            context.Manifest.Certificates.Add(certInfo);

            Log.Information("{CertificateInfo}", certInfo);
        }

        /// <summary>
        /// Chooses the lookup by component type. The trust store is consulted only for specific
        /// type and protocol combinations. Any component type other than the two handled here
        /// yields null, which the caller reports as not found.
        /// </summary>
        private static async Task<CertificateResult> FetchCertificateInfoAsync(ManifestCertificateInfo info, string connStr)
        {
            switch (info.ComponentType)
            {
                case ComponentType.ManagementServer:
                    // For the management server, only Web over Http can come from the trust store.
                    // If the setting is off or the thumbprint is empty, execution falls through to
                    // the database lookup.
                    if (info.CertificateType == CertificateType.Web && info.Protocol == Protocol.Http)
                    {
                        var msHttpThumbprint = await FetchThumbprintFromTrustStoreAsync(connStr,
                            "useHttpCertificateFromTrustStore",
                            "httpCertificateThumbprint");
                        if (!string.IsNullOrEmpty(msHttpThumbprint))
                        {
                            return CertificateResult.FromTrustStore(msHttpThumbprint);
                        }
                    }

                    // The component, certificate type and protocol are passed as their enum names.
                    // A null encrypted payload is treated as not found.
                    var msCert = await SQLHelper.FetchActiveCertificateEncryptedAsync(connStr, false,
                        info.ComponentType.ToString(), info.CertificateType.ToString(), info.Protocol.ToString());
                    if (msCert.encrypted == null)
                    {
                        return null;
                    }
                    return CertificateResult.FromDb(msCert.thumbprint, msCert.encrypted, msCert.password);
                case ComponentType.FileServer:
                    // An empty key means this combination has no trust-store setting. Only
                    // Web/Http and Root/Http map to a key; every other combination goes straight
                    // to the database query.
                    string fsConfigKey = string.Empty;

                    if (info.CertificateType == CertificateType.Web && info.Protocol == Protocol.Http)
                    {
                        fsConfigKey = "HttpCertificateThumbprint";
                    }
                    else if (info.CertificateType == CertificateType.Root && info.Protocol == Protocol.Http)
                    {
                        fsConfigKey = "HttpRootCertificateThumbprint";
                    }

                    if (!string.IsNullOrEmpty(fsConfigKey))
                    {
                        var fsHttpThumbprint = await FetchThumbprintFromTrustStoreAsync(connStr,
                            "UseCertificateFromTrustStore",
                            fsConfigKey);
                        if (!string.IsNullOrEmpty(fsHttpThumbprint))
                        {
                            return CertificateResult.FromTrustStore(fsHttpThumbprint);
                        }
                    }

                    var fsCert = await SQLHelper.FetchActiveFsCertificateEncryptedAsync(connStr,
                        info.CertificateType.ToString(), info.Protocol.ToString());
                    if (fsCert.encrypted == null)
                    {
                        return null;
                    }
                    return CertificateResult.FromDb(fsCert.thumbprint, fsCert.encrypted, fsCert.password);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Both settings are read in one query. The thumbprint is returned only when the flag
        /// parses as a boolean true and the thumbprint is non-empty. For example, "True" or "true"
        /// passes, while "yes" or a missing key gives null, and callers then fall back to the
        /// database.
        /// </summary>
        public static async Task<string> FetchThumbprintFromTrustStoreAsync(string connStr, string configKeyUseTrustStore, string configKeyThumbprint)
        {
            var configs = await SQLHelper.GetApplicationConfigsFromDbAsync(connStr, [configKeyUseTrustStore, configKeyThumbprint]);

            if (configs.TryGetValue(configKeyUseTrustStore, out var enableStr)
                && bool.TryParse(enableStr, out var useTrustStore)
                && useTrustStore
                && configs.TryGetValue(configKeyThumbprint, out var thumb)
                && !string.IsNullOrEmpty(thumb))
            {
                return thumb;
            }

            return null;
        }

        /// <summary>
        /// Expects the manifest to have been filled by AssembleCertAsync, so database entries hold
        /// base64 content and an encrypted password.
        /// </summary>
        public static async Task DecryptAndExportCertsToBackupAsync(CloneContext context,
            ComponentType componentType,
            BaseDataProtector dataProtector)
        {
            foreach (var certInfo in context.Manifest.Certificates.Where(x => x.ComponentType == componentType))
            {
                // Trust-store entries carry no content to export.
                if (certInfo.InTrustStore)
                {
                    continue;
                }

                // Each certificate has its own try block, so one failure does not stop the rest. A
                // decryption failure is only logged and skipped; it does not add a warning.
                try
                {
                    if (!dataProtector.TryDecrypt(certInfo.EncryptedPassword, out string certPass))
                    {
                        Log.Error("Cannot decrypt certificate password using {DataProtectorPurpose}", dataProtector.Purpose);
                        continue;
                    }

                    // Reverses the Convert.ToBase64String done in AssembleCertAsync before
                    // decrypting.
                    byte[] encryptedContent = Convert.FromBase64String(certInfo.EncryptedContent);
                    if (!dataProtector.TryDecrypt(encryptedContent, out byte[] bytes))
                    {
                        Log.Error("Cannot decrypt certificate content using {DataProtectorPurpose}", dataProtector.Purpose);
                        continue;
                    }

                    // The certificate is loaded with its password here, which is how the
                    // HasPrivateKey check below is obtained.
                    var cert = new X509Certificate2(bytes, certPass, X509KeyStorageFlags.Exportable);
                    var certDir = context.GetTempPathCerts();
                    Directory.CreateDirectory(certDir);

                    // File names use the upper-cased thumbprint, with the .pfx and .txt extensions
                    // matching the pair built by CloneContext.GetTempPathForCert.
                    var fileName = certInfo.Thumbprint.ToUpper();
                    var certFile = Path.Combine(certDir, $"{fileName}.pfx");

                    if (File.Exists(certFile) && !cert.HasPrivateKey)
                    {
                        // don't overwrite existing cert files, unless they don't have private keys and we've been able to find one
                        continue;
                    }

                    // The decrypted bytes are written as they are, not re-exported from the loaded
                    // X509Certificate2.
                    await File.WriteAllBytesAsync(certFile, bytes);

                    var certPassFile = Path.Combine(certDir, $"{fileName}.txt");
                    await File.WriteAllTextAsync(certPassFile, certPass);

                    certPass = null;
                }
                catch (Exception e)
                {
                    Log.Error(e, "Failed to export certificate {ManifestCertificateInfo}", certInfo);
                    context.Warnings.Add($"Failed to export certificate {certInfo}");
                }
            }
        }
    }
}
