/*
 * Install and update steps on the partial Installer class move data and settings between this
 * machine, per-service configuration overrides and the product databases. Most steps first check
 * the shared `configurations` object (which services are marked Install, the setup method, the
 * update scenario) and return without doing anything when their service is not being installed.
 * Progress is reported through StatusUpdate. Most failures are logged and rethrown so the install
 * stops, but the log-level move and the user logout only log and let the install continue.
 * RunFileStoreMigrationAsync keeps state in `fileStoreMigration`, which RevertFileStoreMigration
 * or CleanUpAfterFileStoreMigration later use.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Threading.Tasks;
using Microsoft.Win32;
using Newtonsoft.Json;
using Serilog;
using Serilog.Context;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Archival;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common.Certificate.Validation;
using Dratavo.IoT.Common.Databases;
using Dratavo.IoT.Common.DataContracts;
using Dratavo.IoT.Common.DeviceTypeDefinition;
using Dratavo.IoT.Common.Encryption;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Common.HostAccess;
using Dratavo.IoT.Common.Installer;
using Dratavo.IoT.Common.LocalSettings;
using Dratavo.IoT.Common.Models;
using Dratavo.IoT.Common.ProcessInvocation;
using Dratavo.IoT.Common.Security;
using Dratavo.IoT.Common.Windows.FileAccess;
using Dratavo.IoT.Common.Windows.Services;
using Dratavo.IoT.Installer.Common.Actions;
using Dratavo.IoT.Installer.Common.Configuration;
using Dratavo.IoT.Installer.Common.Models;
using Dratavo.IoT.Installer.Common.Services;
using Dratavo.IoT.Installer.Common.Services.Cloning;
using Dratavo.IoT.Installer.Common.Services.Clusterization;
using Dratavo.IoT.Installer.Common.Services.Products;
using Dratavo.IoT.Installer.Common.Utils;
using Dratavo.IoT.LoggingService.Models;
using WindowsFirewallHelper;
using File = System.IO.File;

namespace Dratavo.IoT.Installer.Common
{
    public partial class Installer
    {
        public static readonly int FILEEXISTS = 0x0000142a;

        private static readonly ILogger Log = Serilog.Log.ForContext<Installer>();

        /// <summary>
        /// Set of the five enrollment agent service variants; as a HashSet it answers membership
        /// checks directly and collapses duplicates.
        /// </summary>
        public static readonly HashSet<ServiceNamesEnum> PAsList = new HashSet<ServiceNamesEnum>
        {
            ServiceNamesEnum.ENROLLMENT_AGENT_SERVICE,
            ServiceNamesEnum.ENROLLMENT_AGENT_SERVICE_MQTT,
            ServiceNamesEnum.ENROLLMENT_AGENT_SERVICE_MQTT_RPC,
            ServiceNamesEnum.ENROLLMENT_AGENT_SERVICE_SNMP,
            ServiceNamesEnum.ENROLLMENT_AGENT_SERVICE_ONVIF
        };

        /// <summary>
        /// Starts empty; `static readonly` fixes only the reference, so its contents can still
        /// change and are shared by every Installer instance.
        /// </summary>
        public static readonly HashSet<string> oldFrameworkBasedServices = new HashSet<string>();

        /// <summary>
        /// Callers that omit the notification type get Information.
        /// </summary>
        public delegate void InstallStatusUpdate(string status, NotificationTypeId notificationTypeId = NotificationTypeId.Information);

        private async Task DownloadDtdPackageFromDatabaseAsync()
        {
            // TryGetValue means a missing Management Server entry skips the step instead of
            // throwing KeyNotFoundException.
            if (configurations.ServiceConfigs.TryGetValue(ServiceNamesEnum.MANAGEMENT_SERVER, out var config) &&
                config.Install)
            {
                StatusUpdate("Downloading latest Device Type Definitions from database...", NotificationTypeId.Information);

                // A GUID in "N" format (32 hex digits, no hyphens) gives each run its own temp
                // folder, so runs cannot overwrite each other's zip.
                var tempFolder = Path.Combine(
                    Path.GetTempPath(),
                    Guid.NewGuid().ToString("N"));

                try
                {
                    var (connectionString, _) = configurations.GetConnectionStringFromConfig("DratavoConnectDeviceTypeDefinition");
                    
                    var (descriptor, zipBytes) =
                        SQLHelperSync.DownloadLatestDtdZipFromDb(connectionString);
                    
                    // A null payload means the database has no package, so the install fails here
                    // instead of continuing without Device Type Definitions.
                    if (zipBytes == null)
                    {
                        Log.Error("DB does not have any Device Type Definitions uploaded.");
                        throw new InvalidOperationException("DB does not have any Device Type Definitions uploaded.");
                    }

                    StatusUpdate($"Installing Device Type Definitions...", NotificationTypeId.Information);

                    // The folder is created only at this point, so if an earlier step throws, the
                    // Delete in finally fails on a missing folder and only a warning is logged.
                    Directory.CreateDirectory(tempFolder);
                    var zipFilePath = Path.Combine(tempFolder, "DeviceTypeDefinitions.zip");
                    
                    // Write zipBytes to zip file and extract to install folder
                    using (var fileStream = new FileStream(zipFilePath, FileMode.Create))
                    {
                        await fileStream.WriteAsync(zipBytes, 0, zipBytes.Length).ConfigureAwait(false);
                    }
                    
                    var installDir = Paths.BuildProgramFilePathConnectService(
                        configurations.InstallDir,
                        config.RelativePath);

                    // InstallDtdZip reports failure by returning false rather than throwing, so
                    // the result is turned into an exception here.
                    var success = DtdPackageUtilities.InstallDtdZip(zipFilePath, installDir);
                    if (!success)
                    {
                        throw new Exception($"Cannot install DTD to directory {installDir}");
                    }

                    // The descriptor is saved only after a successful install, so the stored
                    // import time and version describe the package actually on disk.
                    var descriptorStore = new DtdPackageDescriptorStore(config.AppSettingsDestinationPath);

                    await descriptorStore.SaveDescriptorAsync(descriptor).ConfigureAwait(false);

                    Log.Debug(
                        "Set DTD descriptor import time to {DescriptorImportAt}, version {DescriptorVersion}",
                        descriptor.ImportAt,
                        descriptor.Version);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Fail to download latest Device Type Definitions from database {Database}", "DratavoConnectDeviceTypeDefinition");
                    // A bare throw keeps the original stack trace for the caller.
                    throw;
                }
                finally
                {
                    // Cleanup failures are logged as warnings only, so they never replace the
                    // exception from the try block.
                    try
                    {
                        Directory.Delete(tempFolder, true);
                    }
                    catch (Exception e)
                    {
                        Log.Warning(e, "Fail to delete temp folder: {TempFolder}", tempFolder);
                    }
                }
            }
        }

        private void DecryptAndVerifyRootCertificateForMsFailoverInstance()
        {
           // The indexer throws KeyNotFoundException if Management Server has no entry. The body
           // runs only when Management Server is installed during a cluster failover update.
           if(configurations.ServiceConfigs[ServiceNamesEnum.MANAGEMENT_SERVER].Install && configurations.MsUpdateScenario == MsUpdateScenario.ClusterFailoverMsUpdate)
           {
                var (connectionString, _) = configurations.GetConnectionStringFromConfig("DratavoConnectManagementServer");
                // Passing the installer's database data protector lets the call return the
                // certificate bytes together with their password in clear text.
                var (cert, clearPassword) = SQLHelperSync.FetchActiveCertificateContent(connectionString,false, ComponentType.ManagementServer, CertificateType.Server, Protocol.Tls1_2, installerEncryptor.DatabaseDataProtector);
                if (cert == null)
                {
                    throw new InvalidOperationException("Invalid root certificate in database");
                }

                // The validation requires a private key and treats the certificate as a custom
                // root. Exportable and PersistKeySet let the key be exported later and keep it
                // after the X509Certificate2 object is disposed.
                var rootCertValidation = CertificateHelper.ValidateCertificateBytes(new CertificateValidationRequest
                {
                    CertificateBytes = cert,
                    IsCustomRoot = true,
                    Password = clearPassword,
                    MustHavePrivateKey = true,
                    StorageFlags = System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.Exportable | System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.PersistKeySet
                });

                if (!rootCertValidation.IsSuccess)
                {
                    throw new Exception($"Certificate Validation Failed. Error: {rootCertValidation.Error}");
                }

                // Both values are set only after validation succeeds, so a bad certificate never
                // reaches the configuration.
                configurations.RootCertMode = RootCertificateMode.ImportExisting;
                configurations.ImportedRootCertificatePfx = rootCertValidation.X509Certificate2;
            }            
        }

        private async Task MoveLoggingServiceLogLevelIntoDbAsync()
        {
            if (configurations.ServiceConfigs[ServiceNamesEnum.LOGGING_SERVICE].Install)
            {
                var logLevelStorePath = Path.Combine(
                    Paths.GetPathSettingsForConnectService("LoggingService.SelfHost"),
                    LEGACY_LOG_LEVEL_FILENAME);

                // No legacy log-level file means there is nothing to migrate.
                if (!File.Exists(logLevelStorePath))
                {
                    return;
                }

                // In debug start mode the stored level is dropped without being copied, and the
                // file is removed so it is not read on a later run.
                if (configurations.IsLoggingServiceStartInDebugMode)
                {
                    File.Delete(logLevelStorePath);
                    return;
                }

                try
                {
                    Log.Debug("Reading LS log level at {LogLevelStorePath}...", logLevelStorePath);
                    // Trim('"') strips surrounding quotes, so file content "\"Warning\"" becomes
                    // Warning.
                    var level = File.ReadAllText(logLevelStorePath).Trim('"');
                    if (!string.IsNullOrWhiteSpace(level))
                    {
                        var (connectionString, _) = configurations.GetConnectionStringFromConfig("DratavoConnectLoggingService");
                        await SQLHelper
                              .SetLoggingServiceLogLevelAsync(connectionString, level)
                              .ConfigureAwait(false);

                        Log.Information("Set log level \"{Level}\" in LS database.", level);
                    }
                }
                catch (Exception e)
                {
                    // The exception is swallowed, so the install continues and the Logging Service
                    // falls back to its default level.
                    Log.Error(e, "Fail to move existing log level to LS database. LS will use default level.");
                }
                finally
                {
                    // The file is deleted whether or not the copy succeeded, so the migration is
                    // attempted only once.
                    try
                    {
                        File.Delete(logLevelStorePath);
                    }
                    catch (Exception e)
                    {
                        Log.Warning(e, "Fail to delete obsolete Log level setting file");
                    }
                }
            }
        }

        private async Task RunFileStoreMigrationAsync()
        {
            var fsConfig = configurations.ServiceConfigs[ServiceNamesEnum.FILE_STORE_SERVICE];

            // Either condition skips the migration: File Store not installed, or the migration
            // object reports nothing to do.
            if (!fsConfig.Install || !fileStoreMigration.PerformMigration)
            {
                StatusUpdate($"FileStore Data Migration is not required. Skipping...", NotificationTypeId.Information);
                return;
            }

            StatusUpdate($"FileStore Data Migration Started...", NotificationTypeId.Information);

            var connectionString = configurations.GetConnectionStringFromConfig("DratavoConnectFileStoreService").ConnectionString;
            // The indexer throws if the File Store root key is missing from the in-database
            // overrides.
            await fileStoreMigration.MigrateAsync(connectionString, fsConfig.ConfigInDbOverrides[FileStoreRootSettingKey]);

            // A migrated ComponentId is used only when no non-empty override already exists, so an
            // explicit override always wins.
            if (string.IsNullOrEmpty(
                    fsConfig.ConfigOverrides.GetOrDefault(ComponentIdSettingKey)) &&
                !string.IsNullOrEmpty(fileStoreMigration.ComponentId))
            {
                fsConfig.ConfigOverrides[ComponentIdSettingKey] = fileStoreMigration.ComponentId;
            }

            StatusUpdate($"FileStore Data Migration Finished...", NotificationTypeId.Information);
        }

        /// <summary>
        /// Undoes the work of RunFileStoreMigrationAsync through the shared migration object.
        /// </summary>
        private void RevertFileStoreMigration()
        {
            fileStoreMigration.Revert();
        }

        private void CleanUpAfterFileStoreMigration()
        {
            // DeleteDirectory is passed as a delegate, so the migration object removes folders
            // through the installer's own delete routine.
            fileStoreMigration.CleanUp(DeleteDirectory);
        }

        private bool IsFailoverInstallOrUpdate(InstallMode installMode)
        {
            // The update scenario is checked regardless of mode. For example,
            // InstallMode.UpdateVersion with MsUpdateScenario.ClusterFailoverMsUpdate returns
            // true.
            return installMode == InstallMode.FailoverInstall || installMode == InstallMode.FailoverSynchronize ||
                   configurations.MsUpdateScenario == MsUpdateScenario.ClusterFailoverMsUpdate;
        }

        private void StoreCertInAppConfigs(X509Certificate2 cert, string connectionString, string configKey, bool includePrivatePart, string certPass)
        {
            try
            {
                // includePrivatePart decides whether the private key goes into the Base64 export
                // protected by certPass.
                var certBase64 = certificateHelper.ExportToBase64(cert, certPass, includePrivatePart);
                // The certificate is written as a single key/value pair, added if new and replaced
                // if the key already exists.
                SQLHelperSync.AddOrUpdateApplicationConfigs(
                    connectionString,
                    new Dictionary<string, string>
                    {
                        [configKey] = certBase64
                    });
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to store certificate by the key {ConfigKey}", configKey);
                throw;
            }
        }

        /// <summary>
        /// Reads back what StoreCertInAppConfigs wrote, so the same key and password must be used
        /// for both calls.
        /// </summary>
        private X509Certificate2 FetchCertFromAppConfigs(string connectionString, string configKey, string pass)
        {
            try
            {
                var appConfigs = SQLHelperSync.GetApplicationConfigsFromDb(connectionString, configKey);
                // Returns null for both an absent key and an empty value; a stored value that
                // cannot be imported throws instead.
                if (appConfigs.TryGetValue(configKey, out var certValue))
                {
                    if (string.IsNullOrEmpty(certValue))
                    {
                        return null;
                    }

                    return certificateHelper.ImportCertFromBase64(certValue, pass);
                }

                return null;
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to fetch certificate by the key: {ConfigKey}", configKey);
                throw;
            }
        }

        private async Task ConfigurePartitionsForLoggingServiceDbIfRequiredAsync()
        {
            if (configurations.ServiceConfigs[ServiceNamesEnum.LOGGING_SERVICE].Install)
            {
                var (connectionString, _) = configurations.GetConnectionStringFromConfig("DratavoConnectLoggingService");                

                var connectLoggingServiceLogsTable = new TruncationTableInfo(ConnectLoggingServiceLogsTableName);
                // A table that is already configured is left untouched, so archiving and
                // truncation happen only once.
                var isAlreadyConfigured = await SqlSlidingWindowHelper
                    .CheckIsTableConfiguredAsync(connectionString, connectLoggingServiceLogsTable)
                    .ConfigureAwait(false);

                if (!isAlreadyConfigured)
                {
                    StatusUpdate("Archiving logs before database update (it could take significant amount of time)...", NotificationTypeId.Information);

                    var utilities = new ArchivalUtilities();
                    var logsArchivePath = Paths.GetPathForArchive(ConnectLoggingServiceLogsTableName);

                    try
                    {
                        StatusUpdate("Archiving logs before database update (it could take significant amount of time). Exporting all logs to a file...", NotificationTypeId.Information);

                        var stopWatch = Stopwatch.StartNew();

                        // The archive is written before truncation, so a failed export throws here
                        // and no logs are deleted.
                        await SqlSlidingWindowHelper
                            .ArchiveTableAsync(connectionString, connectLoggingServiceLogsTable, logsArchivePath)
                            .ConfigureAwait(false);

                        Log.Debug(
                            "Export of all logs to a file is completed in {StopWatchElapsedMilliseconds} ms",
                            stopWatch.ElapsedMilliseconds);
                    }
                    catch (Exception e)
                    {
                        const string msg = "Failed to export logs from Logs table";
                        Log.Error(e, msg);
                        // The rethrown exception carries only the message. Details of the original
                        // error are available in the log entry above.
                        throw new Exception(msg);
                    }

                    try
                    {
                        // Runs only after the export succeeded; truncation removes every row from
                        // the Logs table.
                        await utilities.TruncateWholeLogsTableAsync(connectionString).ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        const string msg = "Failed to truncate Logs table";
                        Log.Error(e, msg);
                        throw new Exception(msg);
                    }
                }
            }
        }

        private void OverrideAppSettingsForRestore(ProductVersion version)
        {
            if (configurations.ServiceConfigs.TryGetValue(ServiceNamesEnum.MANAGEMENT_SERVER, out var mc) &&
                mc.Install)
            {
                // webServerRoot is set before filtering so that it passes the whitelist below and
                // the restored Management Server points at this install directory.
                mc.ConfigOverrides["webServerRoot"] =
                    Paths.BuildPathWebServerRoot(configurations.InstallDir);
            }

            // Only these override keys are written to a service's appsettings during restore. Any
            // other override in ConfigOverrides is left out of the file.
            var configWhitelist = new HashSet<string>
            {
                "webServerRoot",
                "dbServerName",
                "dbName",
                "dbUserId",
                "dbPasswordSecured",
                "useWindowsIntegratedSecurity",
                "loggingServiceAddress",
                "pa_connectTo_ms_ip",
                "pa_connectTo_ms_port",
                "oneTimeInitSettings.overridePaName",
                "tenantId",
                "hostaddress",
                "ls_listen_port",
                CertSettingKey,
                CertPasswordSecuredKey,
                CaCertSettingKey,
                CaCertPasswordSecured,
                "whr_url",
                "whrCert",
                "whrCertPasswordSecured"
            };

            // Every installed service gets its own appsettings update using only its whitelisted
            // overrides.
            foreach (var serviceConf in configurations.ServiceConfigs.Values.Where(x => x.Install))
            {
                var appSettingsPath = Paths.GetPathForAppConfigJson(
                    serviceConf.AppSettingsDestinationPath);

                var overridesWhitelist = serviceConf.ConfigOverrides
                    .Where(x => configWhitelist.Contains(x.Key)).ToDictionary(x => x.Key, x => x.Value);

                AppConfigHelper.UpdateAppSettingsConfig(
                    appSettingsPath,
                    overridesWhitelist,
                    null);

                // The Logging Service address is rewritten only when the service does not ignore
                // logger configuration and both IP and port are set.
                if (!serviceConf.IgnoreLoggerConfiguration && serviceConf.LogServiceIp != null &&
                    serviceConf.LogServicePort != null)
                {
                    actionFactory
                        .GetLsClientConfigAction()
                        .UpdateLogggingServiceAddressInConfigFile(
                            configurations,
                            serviceConf,
                            PassthroughFileContainer.Instance);
                }
            }
        }

        private void ReuseEncryptionKeysForRestore(
            List<ServiceDescription> installedServices,
            CloneContext context)
        {
            // Called before the loop, which reads RSAKeySecured from each service config.
            GetAndStoreFromPreviousAppSettings(installedServices);

            foreach (var (serviceNamesEnum, serviceConfig) in configurations.ServiceConfigs.Where(
                         x => x.Value.Install))
            {
                if (serviceConfig.UsesCertificateEncryption)
                {
                    // File Store takes its key from the backup manifest instead of from a
                    // certificate file in its settings folder.
                    if (serviceNamesEnum == ServiceNamesEnum.FILE_STORE_SERVICE)
                    {
                        serviceConfig.ConfigOverrides[EncryptionKeySettingKey] =
                            context.Manifest.EncryptionInfo.FsKekSecured;
                        serviceConfig.ConfigOverrides[EncryptionCertificateSettingKey] =
                            ComponentCertEncryptionFileName;
                        InstallerExtras.UseEncryptionKeysFromInstalledFs(
                            configurations,
                            installerEncryptor);
                    }
                    else
                    {
                        var encryptionCertificatePath = Paths.GetCertificateFilePath(
                            serviceConfig.AppSettingsDestinationPath,
                            ComponentCertEncryptionFileName);

                        // A missing secured RSA key or a missing certificate file means the backup
                        // cannot supply the existing encryption material, so the restore stops.
                        if (string.IsNullOrWhiteSpace(serviceConfig.RSAKeySecured) ||
                            !File.Exists(encryptionCertificatePath))
                        {
                            throw new InvalidOperationException(
                                "Cannot load encryption certificate. Backup is invalid");
                        }

                        Log.Information(
                            "Using existing component certificate encryption for {ServiceNamesEnum}",
                            serviceNamesEnum);
                        // The existing key and certificate path are reused so data encrypted
                        // before the backup can still be decrypted.
                        serviceConfig.ConfigOverrides[EncryptionKeySettingKey] =
                            serviceConfig.RSAKeySecured;
                        serviceConfig.ConfigOverrides[EncryptionCertificateSettingKey] =
                            encryptionCertificatePath;
                        // Management Server needs an extra step after its overrides are set, so
                        // its installed encryption keys are also applied.
                        if (serviceNamesEnum == ServiceNamesEnum.MANAGEMENT_SERVER)
                        {
                            InstallerExtras.UseEncryptionKeysFromInstalledMs(
                                configurations,
                                installerEncryptor);
                        }
                    }
                }
            }
        }

        private async Task LogoutAllUsersAsync()
        {
            // Runs only for version updates where Management Server is installed.
            if (configurations.SetupMethod == InstallMode.UpdateVersion &&
                configurations.ServiceConfigs.TryGetValue(
                    ServiceNamesEnum.MANAGEMENT_SERVER,
                    out var mc) &&
                mc.Install)
            {
                try
                {
                    // Clearing the API refresh tokens forces every user to sign in again after the
                    // update.
                    await SQLHelper.ClearApiRefreshTokensAsync(
                        configurations.GetConnectionStringFromConfig("DratavoConnectManagementServer")
                            .ConnectionString);
                }
                catch (Exception e)
                {
                    // A failed logout is only logged, so the update continues.
                    Log.Error(e, "Failed to log out all users");
                }
            }
        }
    }
}
