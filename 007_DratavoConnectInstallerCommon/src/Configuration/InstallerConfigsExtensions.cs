using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Installer.Common.Services;
using Dratavo.Connect.Installer.Common.Services.Clusterization;
using LocalSettings = Dratavo.Connect.Common.LocalSettings;

namespace Dratavo.Connect.Installer.Common.Configuration
{
    /// <summary>
    /// Extension methods for <see cref="InstallerConfigs" />.
    /// </summary>
    public static class InstallerConfigsExtensions
    {
        /// <summary>
        /// The SQL connection string to a database from the installer's SQL settings, and its form
        /// with the password hidden.
        /// </summary>
        public static (string connStr, string connStrSafe) GetConnectionStringFromConfig(this InstallerConfigs configs, string databaseName) =>
            InstallerExtras.GetConnectionStringFromConfig(configs, databaseName);

        private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Loads configs with default values and prefilling these values with the actually deployed installation.
        /// </summary>
        /// <remarks>This method is asynchronous and has a side effect of updating <see cref="InstallerConfigsProvider.IsLoadedFromDb" /> flag.</remarks>
        /// <param name="configsProvider">configuration provider object into which the configuration will be loaded</param>
        /// <param name="dbConnResult">MS DB connection info helps prefill values for installer-common DB stored components (MS, FS)</param>
        /// <param name="installedServices">list of installed services info helps prefill the corresponding installation checkboxes in the UI</param>
        public static async Task LoadFromDbAndServices(this InstallerConfigsProvider configsProvider,
            SqlTestResult dbConnResult, ICollection<ServiceDescription> installedServices)
        {
            var configs = configsProvider.Configs;

            // Matching is by the enum's ToString, so service names must equal the enum member
            // names exactly.
            var installedServicesNames = installedServices.Select(x => x.ServiceName).ToHashSet();
            foreach (var (svcName, svcConfig) in configs.ServiceConfigs)
            {
                svcConfig.Install = installedServicesNames.Contains(svcName.ToString());
            }

            configs.SQLServerHost = dbConnResult.Server;
            // fill username, password only if provided
            configs.SQLUsername = dbConnResult.Username ?? string.Empty;
            configs.SQLPassword = dbConnResult.Password ?? string.Empty;
            configs.SQLIntegratedSecurity = dbConnResult.IsIntegratedSecurity;

            // cluster-wide parameters
            await PrefillMsAsync(
                configs,
                configsProvider.ExistingInstallation,
                configsProvider.Encryptor).ConfigureAwait(false);

            await PrefillFsAsync(
                configs,
                configsProvider.ExistingInstallation,
                configsProvider.Encryptor).ConfigureAwait(false);

            // The flag is set only after both prefills finish; an exception in either leaves it
            // false.
            configsProvider.IsLoadedFromDb = true;
        }

        /// <summary>
        /// Configures MS to use settings from DB.
        /// </summary>
        /// <param name="configs">current configuration</param>
        /// <param name="existingInstallation">current.</param>
        /// <param name="installerEncryptor">current.</param>
        private static async Task PrefillMsAsync(
            InstallerConfigs configs,
            ExistingInstallation existingInstallation,
            InstallerEncryptor installerEncryptor)
        {
            var connStr = InstallerExtras.GetConnectionStringFromConfig(
                configs, "DratavoConnectManagementServer").Item1;

            // The cluster host name is queried even when MS is not selected for install, because
            // the connection string still comes from the configs.
            configs.ClusterHostName = await SQLHelper.QueryProductInformationFqdnAsync(connStr);

            if (configs.ServiceConfigs.TryGetValue(ServiceNamesEnum.SOTICONNECTMS, out var conf) && conf.Install)
            {
                InstallerExtras.UseEncryptionKeysFromInstalledMs(configs, installerEncryptor);

                var msComponentId = MsClusterizationHelpers.GetMsComponentId(configs);
                configs.InstanceHostName = await SQLHelper.GetHostNameForComponentAsync(connStr, msComponentId);

                // read settings from DB
                conf.ConfigInDbOverrides["ms_listenTo_cluster_port"] =
                    await SQLHelper.GetApplicationConfigFromDbAsync(connStr, "ms_listenTo_cluster_port");

                // we do not rely on the whole list of existing certs, since
                // we use existing ms server cert to re-create it again + ms root is always preset
                var (cert, pwd) = await CertificateHelper.GetExistingCertificateFileFromDbAsync(
                    ServiceNamesEnum.SOTICONNECTMS, connStr, true, installerEncryptor);
                // The MS root is always switched to importing the existing certificate, whatever
                // was chosen before, so the installed root is reused rather than regenerated.
                configs.RootCertMode = RootCertificateMode.ImportExisting;
                configs.ImportedRootCertificatePfx = cert;
                configs.RootCertificatePassword = pwd;

                // read list of MS cluster certificates for existing MS
                var msCertificates = await CertificateHelper.GetConnectCertificatesForComponentAsync(
                    connStr, ComponentType.MS, installerEncryptor);
                // The full MS list is stored on the installation record, but only the HTTPS server
                // certificate is used to prefill the UI.
                existingInstallation.ComponentCertificates[ComponentType.MS] = msCertificates;

                var msServerCert = msCertificates.FirstOrDefault(
                    x => x.Protocol == Protocol.Http &&
                         x.CertificateType == CertificateType.server);

                if (msServerCert != null)
                    PrefillCertInfo(conf.CertificatesToImport.FirstOrDefault(), msServerCert);
            }
        }

        private static async Task PrefillFsAsync(InstallerConfigs configs,
            ExistingInstallation existingInstallation, InstallerEncryptor installerEncryptor)
        {
            // pre-triage FS
            if (configs.ServiceConfigs.TryGetValue(ServiceNamesEnum.SOTICONNECTFSS, out var conf) && conf.Install)
            {
                InstallerExtras.UseEncryptionKeysFromInstalledFs(configs, installerEncryptor);

                var connStr = InstallerExtras.GetConnectionStringFromConfig(
                    configs, "DratavoConnectFileStoreService").Item1;

                var appsettingsPath =
                    LocalSettings.Paths.GetPathForAppConfigJson(conf.AppSettingsDestinationPath);
                // componentId comes from the installed JSON appsettings, so a reinstall keeps the
                // same component identity. A missing key stores null.
                conf.ConfigOverrides["componentId"] =
                    AppConfigHelper.ExtractSettingFromConfigFile(
                        appsettingsPath, "componentId");

                // parameters from DB
                var dbResults = await SQLHelper.GetApplicationConfigsFromDbAsync(connStr, new[]
                {
                    "HostName",
                    "PortHttps",
                    "PortHttp",
                    "RootFolderName",
                });
                foreach (var result in dbResults)
                    conf.ConfigInDbOverrides[result.Key] = result.Value;

                // fs address
                try
                {
                    //FS needs address of LS, get that from appsettings
                    var lsAddress = new Uri(CustomAppConfigurator.GetLoggingServiceBaseAddress(appsettingsPath));
                    conf.LogServiceIp = lsAddress.Host;
                    conf.LogServicePort = lsAddress.Port.ToString();
                }
                catch (Exception e)
                {
                    Log.Warning(e, "Could not pre-populate LS address for FS");
                }

                // certs
                var fsCertificates = await CertificateHelper.GetConnectCertificatesForComponentAsync(
                    connStr, ComponentType.FS, installerEncryptor);
                existingInstallation.ComponentCertificates[ComponentType.FS] = fsCertificates;

                var fsRootCert = fsCertificates.FirstOrDefault(
                    x => x.Protocol == Protocol.Http &&
                         x.CertificateType == CertificateType.root);
                if (fsRootCert != null)
                    PrefillCertInfo(conf.CertificatesToImport.FirstOrDefault(x => x.IsCustomRoot) , fsRootCert);

                var fsServerCert = fsCertificates.FirstOrDefault(
                    x => x.Protocol == Protocol.Http &&
                         x.CertificateType == CertificateType.server);
                // also operate on fs server cert, if exists
                if (fsServerCert != null && conf.CertificatesToImport.Count > 1)
                    PrefillCertInfo(conf.CertificatesToImport.FirstOrDefault(x => !x.IsCustomRoot), fsServerCert);
            }
        }

        private static void PrefillCertInfo(CertificateImportAndBindInfo? certInfo, CertificateInstallerDto certFromDb)
        {
            if (certInfo == null) return;

            // Other certificate sources leave certInfo unchanged.
            switch (certFromDb.CertificateSource)
            {
                case CertificateSource.File:
                    certInfo.Mode = ServerCertificateMode.LoadFromFileUseExistingInDb;
                    certInfo.FilePath = certFromDb.FileName;
                    // The stored password is not read back. The placeholder marks that the file
                    // and password already in the DB should be reused, and a null hash keeps the
                    // file mode from being mistaken for a store lookup.
                    certInfo.Password = "PASSWORD PLACEHOLDER";
                    certInfo.CertHash = null;
                    break;
                case CertificateSource.TrustStore:
                    certInfo.Mode = ServerCertificateMode.UsePreInstalled;
                    // Store certificates are matched by thumbprint. FilePath and Password are left
                    // as they were.
                    certInfo.CertHash = certFromDb.Thumbprint;
                    break;
            }
        }
    }
}
