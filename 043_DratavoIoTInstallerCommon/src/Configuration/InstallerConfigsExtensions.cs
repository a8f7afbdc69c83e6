/*
 * Rebuilds an InstallerConfigs from an existing installation. Install flags come from the
 * installed services list, and SQL settings come from the connection test result. For MS and then
 * FS, when installed, keys, host names, config values and certificate choices are read from the
 * database and local app settings. The flags are set before the prefill steps, which skip any
 * service not marked for install. Certificates found in the database are mapped onto the service's
 * import entries by PrefillCertInfo.
 */
#nullable enable
using System;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common.Installer;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Installer.Common.Services;
using Dratavo.IoT.Installer.Common.Services.Clusterization;

namespace Dratavo.IoT.Installer.Common.Configuration
{
    public static class InstallerConfigsExtensions
    {
        private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);

        /// <summary>
        /// Every configured service's Install flag is overwritten, so a service missing from
        /// installedServices becomes false even if it was true before.
        /// </summary>
        public static async Task LoadFromDbAndServices(this InstallerConfigs configs, InstallerEncryptor installerEncryptor,SqlTestResult dbConnResult, ICollection<ServiceDescription> installedServices)
        {
            HashSet<string> installedServicesUnordered = installedServices.Select(x => x.ServiceName).ToHashSet();
            foreach (var keyValuePair in configs.ServiceConfigs)
            {
                // Matching compares the enum key's name against ServiceName with the default
                // case-sensitive comparer; for example, key MS matches only a service named
                // exactly MS.
                keyValuePair.Value.Install = installedServicesUnordered.Contains(keyValuePair.Key.ToString());
            }

            configs.SQLServerHost = dbConnResult.Server;
            // A null user name or password becomes an empty string, while the server value is
            // taken as is.
            configs.SQLUsername = dbConnResult.Username ?? string.Empty;
            configs.SQLPassword = dbConnResult.Password ?? string.Empty;
            configs.SQLIntegratedSecurity = dbConnResult.IsIntegratedSecurity;

            await PrefillMsAsync(configs, installerEncryptor).ConfigureAwait(false);
            await PrefillFsAsync(configs, installerEncryptor).ConfigureAwait(false);
        }

        private static async Task PrefillMsAsync(
            InstallerConfigs configs,
            InstallerEncryptor installerEncryptor)
        {
            if (configs.ServiceConfigs.TryGetValue(ServiceNamesEnum.MS, out var conf) && conf.Install)
            {
                // Keys from the installed MS are adopted first, and the same installerEncryptor is
                // passed to the certificate lookup below.
                InstallerExtras.UseEncryptionKeysFromInstalledMs(configs, installerEncryptor);

                // Only the connection string is used from the returned tuple.
                string connStr = InstallerExtras.GetConnectionStringFromConfig(configs, "DratavoConnectManagementServer").Item1;
                // The component id is the key for the host name query that follows.
                string componentId = MsClusterizationHelpers.GetMsComponentId(configs, false);

                configs.InstanceHostName = await SQLHelper.GetHostNameForComponentAsync(connStr, componentId);
                configs.ClusterHostName = await SQLHelper.QueryProductInformationFqdnAsync(connStr);
                // The cluster port read from the database is kept under ConfigInDbOverrides with
                // the same key name.
                conf.ConfigInDbOverrides["ms_listenTo_cluster_port"] = await SQLHelper.GetApplicationConfigFromDbAsync(connStr, "ms_listenTo_cluster_port");

                var (db, dpw) = CertificateHelper.GetExistingCertificateFileFromDb(
                    ServiceNamesEnum.MS,
                    connStr,
                    true, installerEncryptor);

                // The root certificate mode switches to importing the PFX and password read from
                // the database, replacing any earlier choice.
                configs.RootCertMode = RootCertificateMode.ImportExisting;
                configs.ImportedRootCertificatePfx = db;
                configs.RootCertificatePassword = dpw;

                // Only the first HTTP instance server certificate counts; if there is none, the
                // import entries are left unchanged.
                var msServerCert = (await CertificateHelper
                        .GetConnectCertificatesForComponentAsync(connStr, ComponentType.MS))
                        .FirstOrDefault(x =>
                            x.Protocol == Protocol.Http
                            && x.CertificateType == CertificateType.InstanceServerCertificate);

                if (msServerCert != null)
                {
                    // Fills the first import entry, whatever kind it is; with an empty list the
                    // entry is null and PrefillCertInfo returns without changes.
                    PrefillCertInfo(conf.CertificatesToImport.FirstOrDefault(), msServerCert);
                }
            }
        }

        private static async Task PrefillFsAsync(
          InstallerConfigs configs,
          InstallerEncryptor installerEncryptor)
        {
            if (configs.ServiceConfigs.TryGetValue(ServiceNamesEnum.FS, out var conf) && conf.Install)
            {
                InstallerExtras.UseEncryptionKeysFromInstalledFs(configs, installerEncryptor);

                string connStr = InstallerExtras.GetConnectionStringFromConfig(configs, "DratavoConnectFileStoreService").Item1;
                var appsettingsPath = Dratavo.IoT.Common.LocalSettings.Paths.GetPathForAppConfigJson(conf.AppSettingsDestinationPath);
                // componentId is copied from the existing app settings file into ConfigOverrides;
                // that path is used as given, without a container.
                conf.ConfigOverrides["componentId"] = AppConfigHelper.ExtractSettingFromConfigFile(appsettingsPath, "componentId");

                var fsFqdnValues = new[]
                    {
                        "HostName",
                        "PortHttps",
                        "PortHttp",
                        "RootFolderName"
                    };
                // Each returned pair overwrites the same key in ConfigInDbOverrides, and keys not
                // returned keep their earlier value.
                var fqdnValuesFromDb = await SQLHelper.GetApplicationConfigsFromDbAsync(connStr, fsFqdnValues);
                foreach (var keyValuePair in fqdnValuesFromDb)
                {
                    conf.ConfigInDbOverrides[keyValuePair.Key] = keyValuePair.Value;
                }

                try
                {
                    var loggingServiceBaseAddress = new Uri(CustomAppConfigurator.GetLoggingServiceBaseAddress(appsettingsPath));
                    conf.LogServiceIp = loggingServiceBaseAddress.Host;
                    conf.LogServicePort = loggingServiceBaseAddress.Port.ToString();
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "Could not pre-populate LS address for FS");
                }

                var certificatesToImport = await CertificateHelper.GetConnectCertificatesForComponentAsync(connStr, ComponentType.FS);
                // The HTTP root certificate goes to the first entry flagged IsCustomRoot, if any.
                var fsCaCert = certificatesToImport.FirstOrDefault(x => x.Protocol == Protocol.Http && x.CertificateType == CertificateType.RootCertificate);

                if (fsCaCert != null)
                {
                    PrefillCertInfo(conf.CertificatesToImport.FirstOrDefault(x => x.IsCustomRoot), fsCaCert);
                }

                var fsServerCert = certificatesToImport.FirstOrDefault(x => x.Protocol == Protocol.Http && x.CertificateType == CertificateType.InstanceServerCertificate);

                // The server certificate is applied only when there are at least two import
                // entries, and it goes to the first entry not flagged IsCustomRoot; with a single
                // entry nothing is applied here.
                if (fsServerCert != null && conf.CertificatesToImport.Count > 1)
                {
                    PrefillCertInfo(conf.CertificatesToImport.FirstOrDefault(x => !x.IsCustomRoot), fsServerCert);
                }
            }
        }

        /// <summary>
        /// Copies how a database certificate should be reused into an import entry. A null entry,
        /// or a source other than the three handled, leaves everything untouched.
        /// </summary>
        private static void PrefillCertInfo(CertificateImportAndBindInfo? certInfo,
                                            CertificateInstallerDto certFromDb)
        {
            if(certInfo == null)
            {
                return;
            }

            switch(certFromDb.CertificateSource)
            {
                case CertificateSource.FileSystem:
                case CertificateSource.Database:
                    // FileSystem and Database sources both reuse the file named in the database
                    // record.
                    certInfo.Mode = ServerCertificateMode.LoadFromFileUseExistingInDb;
                    certInfo.FilePath = certFromDb.FileName;
                    // A fixed placeholder string is set rather than the real password.
                    certInfo.Password = "PASSWORD PLACEHOLDER";
                    // it is loaded from the PFX and may or may not be present in the store itself
                    certInfo.CertHash = null;
                    break;

                case CertificateSource.DirectoryService:
                    certInfo.Mode = ServerCertificateMode.UsePreInstalled;
                    // Directory service certificates are referenced by thumbprint alone, and
                    // FilePath and Password are not changed.
                    certInfo.CertHash = certFromDb.Thumbprint;

                    // we may assume it's in the store, right? hopefully, we are in an already Connect environment

                    break;
            }
        }
    }
}
