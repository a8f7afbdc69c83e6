/*
 * Builds a snapshot of the server's system configuration. GetSystemConfigurationAsync combines
 * four parts: the cluster hostname from the URL service, four database entries built from
 * MSParameterInfo settings, three certificate entries and the credentials-storage encryption key.
 * Only the certificate step is asynchronous and uses the database context, which the certificate
 * service reads to extract the root and HTTPS certificates. Certificates are returned as Base64
 * PFX bytes together with their passwords.
 */
using Microsoft.AspNetCore.StaticFiles;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.WebEntities;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Dratavo.IoT.ManagementServer.Services.Certificate;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.IoT.ManagementServer.Services
{
    public class SystemConfigurationService : ISystemConfigurationService
    {
        private ICertificateService CertificateService { get; }
        private IMsUrlService MsUrlService { get; }

        public SystemConfigurationService(ICertificateService certificateService, IMsUrlService msUrlService)
        {
            this.CertificateService = certificateService;
            this.MsUrlService = msUrlService;
        }

        public IEnumerable<ConfigEncryptionKeyView> GetEncryptionKeys()
        {
            // A one-item collection expression: the secured encryption key labelled for
            // credentials storage.
            return [new ConfigEncryptionKeyView { Purpose = ConfigEncryptionKeyPurposes.CredentialsStorage, Key = MSParameterInfo.EncryptionKeySecured }];
        }

        public async Task<IEnumerable<ConfigCertificateView>> GetCertificatesAsync(ApplicationDbContext context)
        {
            List<ConfigCertificateView> result = [];

            (byte[] rootCertificateBytes, string rootCertificatePassword) = await CertificateService.ExtractRootCertificateBytesAndPassAsync(context).ConfigureAwait(false);

            // The certificate is loaded only to read its thumbprint, and a password that doesn't
            // match the PFX bytes makes this constructor throw, ending the whole method. The view
            // gets the original bytes, not a re-export.
            X509Certificate2 rootCertificate = new(rootCertificateBytes, rootCertificatePassword);
            // This is the Certificate Root certificate // contains private
            string rootCertificateBase64 = Convert.ToBase64String(rootCertificateBytes);

            result.Add(new ConfigCertificateView
            {
                Purpose = ConfigCertificatePurposes.DeviceCommunication,
                FormatTypeId = ConfigCertificateFormats.Pfx,
                Value = rootCertificateBase64,
                Thumbprint = rootCertificate.Thumbprint,
                Password = rootCertificatePassword
            });


            // The HTTPS extraction also reports whether the certificate came from a certificate
            // store, and that flag is copied into the view.
            ExtractedHttpCertificateInfo extractedCert = await CertificateService.ExtractHttpsCertificateAsync(context).ConfigureAwait(false);

            X509Certificate2 msCert = new(extractedCert.CertificateBytes, extractedCert.Password);
            // This is TARGET certificate (aka ConnectServer certificate (certName - computer name))  // contains private
            string msCertBase64 = Convert.ToBase64String(extractedCert.CertificateBytes);

            result.Add(new ConfigCertificateView
            {
                Purpose = ConfigCertificatePurposes.Https,
                FormatTypeId = ConfigCertificateFormats.Pfx,
                Value = msCertBase64,
                Thumbprint = msCert.Thumbprint,
                Password = extractedCert.Password,
                LoadedFromStore = extractedCert.LoadedFromStore
            });

            // This is EncryptionCertificate
            string socEncryptionCertBase64 = Convert.ToBase64String(await System.IO.File.ReadAllBytesAsync(MSParameterInfo.EncryptionCertificateFileName).ConfigureAwait(false));

            // The encryption certificate is taken as raw file bytes from the configured file name
            // and never loaded, so its thumbprint and password stay empty strings. A missing file
            // makes the read throw and fails the whole method.
            result.Add(new ConfigCertificateView
            {
                Purpose = ConfigCertificatePurposes.CredentialsEncryption,
                FormatTypeId = ConfigCertificateFormats.Pfx,
                Value = socEncryptionCertBase64,
                Thumbprint = "",
                Password = ""
            });

            // The list order is fixed: device communication, then HTTPS, then credentials
            // encryption.
            return result;
        }

        public IEnumerable<ConfigDatabaseView> GetDatabaseConfiguration()
        {
            // Settings are read once, so all four entries share one server host and one set of
            // credentials.
            var useWindowsIntegratedSecurity = MSParameterInfo.SqlUseWindowsIntegratedSecurity;
            var sqlServerName = MSParameterInfo.SqlServerName;
            var sqlUserId = MSParameterInfo.SqlUserId;
            var sqlPassword = MSParameterInfo.SqlPassword;
            var sqlDbMsName = MSParameterInfo.SqlDbMsName;
            var sqlDbHistoryName = MSParameterInfo.SqlDbHistoryName;
            var sqlDbLoggingName = MSParameterInfo.SqlDbLoggingName;

            return [
                new()
                {
                    // Entries differ only in database name and purpose; the Logging and
                    // ActivityLogging entries both use sqlDbLoggingName.
                    DbName = sqlDbMsName, Purpose = ConfigDatabasePurposes.Main, ServerHost = sqlServerName,
                    UseWindowsIntegratedSecurity = useWindowsIntegratedSecurity, UserId = sqlUserId, UserPassword = sqlPassword
                },
                new()
                {
                    DbName = sqlDbHistoryName, Purpose = ConfigDatabasePurposes.History, ServerHost = sqlServerName,
                    UseWindowsIntegratedSecurity = useWindowsIntegratedSecurity, UserId = sqlUserId, UserPassword = sqlPassword
                },
                new()
                {
                    DbName = sqlDbLoggingName, Purpose = ConfigDatabasePurposes.Logging, ServerHost = sqlServerName,
                    UseWindowsIntegratedSecurity = useWindowsIntegratedSecurity, UserId = sqlUserId, UserPassword = sqlPassword
                },
                new()
                {
                    DbName = sqlDbLoggingName, Purpose = ConfigDatabasePurposes.ActivityLogging, ServerHost = sqlServerName,
                    UseWindowsIntegratedSecurity = useWindowsIntegratedSecurity, UserId = sqlUserId, UserPassword = sqlPassword
                }
            ];
        }

        public async Task<ConfigSystemView> GetSystemConfigurationAsync(ApplicationDbContext context)
        {
            // Initializers run in order, so the cluster info and databases are built before the
            // certificate await, and any exception from the certificate step propagates to the
            // caller.
            return new ConfigSystemView()
            {
                MsClusterInfo = GetConfigMsClusterInfo(context),
                Databases = GetDatabaseConfiguration(),
                Certificates = await GetCertificatesAsync(context).ConfigureAwait(false),
                EncryptionKeys = GetEncryptionKeys()
            };
        }

        private ConfigMsClusterView GetConfigMsClusterInfo(ApplicationDbContext context)
        {
            // Only the hostname, taken as a fully qualified domain name from the URL service, is
            // filled in.
            return new ConfigMsClusterView { ClusterHostname = this.MsUrlService.GetFqdn() };
        }

        /// <summary>
        /// A Serilog logger whose source context is this class, found through reflection.
        /// </summary>
        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
