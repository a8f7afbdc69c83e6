/*
 * Partial Installer steps that move data between the local install and the product databases. They
 * cover Device Type Definition zip upload and download, Management Server migrations and
 * performance profiles, and portable installer packaging. They also handle the failover root
 * certificate, legacy Logging Service log level and Logs table archival, FileStore migration,
 * restore-time setting and key reuse, and user logout. Almost every step first checks the Install
 * flag of one service in configurations.ServiceConfigs and returns when it is off. The steps share
 * configurations, installerEncryptor and fileStoreMigration, and some leave results there for
 * later steps (RootCertMode, ImportedRootCertificatePfx, ComponentId and encryption overrides).
 */
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.DeviceTypeDefinition;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.HostAccess;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Installer.Common.Configuration;
using Dratavo.Connect.Installer.Common.CustomMigrationsManagement;
using Dratavo.Connect.Installer.Common.Services;
using Dratavo.Connect.Installer.Common.Services.Clusterization;
using Dratavo.Connect.Installer.Common.Services.FileStore;
using Dratavo.Connect.Installer.Common.UserInteraction;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace Dratavo.Connect.Installer.Common
{
    public partial class Installer
    {
        public static readonly int FILEEXISTS = 5170;
        private static readonly ILogger Log = Serilog.Log.ForContext<Installer>();

        //CLustering related:
        public static readonly HashSet<ServiceNamesEnum> PAsList = new HashSet<ServiceNamesEnum>()
        {
            ServiceNamesEnum.SOTICONNECTPAREST,
            ServiceNamesEnum.SOTICONNECTPAMQTT,
            ServiceNamesEnum.SOTICONNECTPAMQTTRPC,
            ServiceNamesEnum.SOTICONNECTPASNMP,
            ServiceNamesEnum.SOTICONNECTPAONVIF,
        };
        /// <summary>
        /// Currently empty, so anything derived from it is empty too.
        /// </summary>
        public static readonly HashSet<ServiceNamesEnum> DeprecatedComponents = new HashSet<ServiceNamesEnum>() { };
        /// <summary>
        /// Static initializers in one file run in textual order, so DeprecatedComponents is already
        /// built when this runs; moving this line above it would make Select run on null and fail
        /// type initialization.
        /// </summary>
        private static readonly string[] DeprecatedComponentsNames = DeprecatedComponents.Select(x => x.ToString()).ToArray();

        /// <summary>
        /// Zips the DTD folder under the Management Server install path and replaces the latest
        /// package row in the DeviceTypeDefinition database. It also records a local descriptor
        /// with the same import time and product version. Any failure surfaces as one generic
        /// exception.
        /// </summary>
        private async Task UploadDtdPackageToDatabaseAsync(string installDirPath = null)
        {
            // TryGetValue makes a missing Management Server entry a silent no-op, unlike the
            // indexer used by other steps, which would throw KeyNotFoundException.
            if (!configurations.ServiceConfigs.TryGetValue(ServiceNamesEnum.SOTICONNECTMS, out var config) || !config.Install)
            {
                return;
            }

            StatusUpdate($"Preparing to upload Device Type Definitions to database...", NotificationTypeId.Information);

            // Taken once so the local descriptor and the database row carry an identical
            // timestamp.
            DateTimeOffset importAt = DateTimeOffset.UtcNow;
            // A GUID in "N" format (32 hex digits, no hyphens) keeps concurrent or repeated runs
            // from sharing a temp folder.
            string tempFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // A null argument falls back to the configured install directory.
            installDirPath = installDirPath ?? configurations.InstallDir;
            string sourceDtdPath = Dratavo.Connect.Common.LocalSettings.Paths.BuildProgramFilePathConnectService(installDirPath, config.RelativePath);

            try
            {
                // The descriptor is written to the service settings location before the zip is
                // built or uploaded.
                var descriptor = new DtdPackageDescriptor { ImportAt = importAt, Version = productVersion };
                var descriptorStore = new DtdPackageDescriptorStore(config.AppSettingsDestinationPath);
                await descriptorStore.SaveDescriptorAsync(descriptor).ConfigureAwait(false);
                Log.Debug("Set DTD descriptor import time to {DateTimeOffset}", importAt);

                // The zip is created inside tempFolder and then read fully into memory for the
                // upload.
                string zipFile = DtdPackageUtilities.CreateDtdZip(sourceDtdPath, tempFolder);
                var bytes = File.ReadAllBytes(zipFile);

                string connectionString = InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectDeviceTypeDefinition").Item1;
                StatusUpdate($"Uploading Device Type Definitions to database. This operation can take up to four minutes...", NotificationTypeId.Information);
                SQLHelperSync.ReplaceLatestDtdZipInDb(connectionString, bytes, importAt, descriptor.Version);
            }
            catch (System.Exception e)
            {
                Log.Error(e, "Fail to upload Device Type Definitions zip to database {Database}", "DratavoConnectDeviceTypeDefinition");
                // The original exception is only logged above; callers get a message naming the
                // database without the inner exception.
                throw new System.Exception("Fail to upload Device Type Definitions zip to database DratavoConnectDeviceTypeDefinition");
            }
            finally
            {
                // The folder exists only if zip creation got that far; a failed delete is logged
                // as a warning so it cannot replace the real outcome.
                if (Directory.Exists(tempFolder))
                {
                    try
                    {
                        Directory.Delete(tempFolder, true);
                    }
                    catch (System.Exception e)
                    {
                        Log.Warning(e, "Fail to delete temp folder: {TempFolder}", tempFolder);
                    }
                }
            }
        }

        /// <summary>
        /// Indexer access throws if the Management Server entry is absent; when it is present but
        /// not installed, no migrations run.
        /// </summary>
        private async Task ApplyMsCustomMigrationsIfRequiredAsync(ApplyingMode applyingMode)
        {
            if (configurations.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].Install)
            {
                var (sqlConnectionString, _) = InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectManagementServer");
                await customMigrationsManager.ApplyAsync(sqlConnectionString, "DratavoConnectManagementServer", applyingMode);
            }
        }

        /// <summary>
        /// Applies the user-selected performance profile to the Management Server database, only
        /// when that service is being installed.
        /// </summary>
        private async Task ApplyPerformanceProfileIfRequiredAsync()
        {
            if (configurations.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].Install)
            {
                var (sqlConnectionString, _) = InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectManagementServer");
                var performanceProfileAction = actionFactory.GetPerformanceProfileAction(null);    // Using current dir
                await performanceProfileAction
                    .ApplyProfileAsync(sqlConnectionString, configurations.SelectedPerformanceProfile)
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Rebuilds, encrypts and uploads a portable installer package for each runtime whose
        /// stored package version differs from the product version. Errors lower the status to
        /// PartialSuccess instead of stopping the install.
        /// </summary>
        private async Task AddLatestPortableInstallerToDbAsync()
        {
            // Restricted to fresh installs and version updates; other setup modes never touch the
            // installer packages.
            bool install = configurations.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].Install
                && (configurations.SetupMethod == InstallMode.Install || configurations.SetupMethod == InstallMode.UpdateVersion);
            if (!install)
            {
                return;
            }

            try
            {
                var (connectionString, _) = InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectInstaller");
                var packageVersions = await SQLHelper.GetPortableInstallerPackageVersionAsync(connectionString);

                var installerSource = PortableInstallerBuilder.GetAvailableInstallerSourcePaths(configurations.EmbeddedResources);
                foreach (var (runtime, sourcePath) in installerSource)
                {
                    // A runtime is skipped only if a non-empty stored version exactly equals
                    // productVersion (ordinal comparison). For example, a stored value equal to
                    // productVersion skips it, while a missing, empty or different one rebuilds
                    // it.
                    if (packageVersions.TryGetValue(runtime, out string packageVersion) && !string.IsNullOrEmpty(packageVersion) &&
                        string.Equals(packageVersion, productVersion))
                    {
                        Log.Debug("Existing version of {Runtime} portable installer package = {ExistingVersion} is fresh. Replacement is not required", runtime, packageVersion);
                        continue;
                    }

                    StatusUpdate($"Generating Portable Installer Package ({runtime}). This operation can take up to a few minutes...", NotificationTypeId.Information);
                    // The package is built from the existing installer at sourcePath; ToArray
                    // copies the archive stream into a byte array before encryption.
                    var builder = PortableInstallerBuilder.CreateFromExistingInstaller(sourcePath);
                    var installerFileData = builder.BuildArchiveStream().ToArray();
                    var encryptedData = installerEncryptor.EncryptInstallerData(installerFileData);

                    StatusUpdate($"Uploading Portable Installer Package ({runtime}) to database. This operation can take up to 10 minutes...", NotificationTypeId.Information);
                    // The database writes go through userInteractor under the DbRelatedException
                    // case instead of being called directly.
                    userInteractor.RunLogicInteractWithUserIfRequired(KnownInteractionCases.DbRelatedException, "Uploading portable installer package to DB",
                        () =>
                        {
                            SQLHelperSync.ReplaceInstallerFileInDb(connectionString, encryptedData, DateTimeOffset.UtcNow, productVersion, runtime.Value);
                            // The data encryption key is stored right after each package, so the
                            // key in the database is the one installerEncryptor used for the data
                            // just uploaded.
                            AddOrUpdateInstallerDataEncryptionKeyInDb();
                        });
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(ex, "An error occurred while adding portable installer to Installer Db");
                installerStatus.UpdateProperties(EnumInstallationStatus.PartialSuccess, "An error occurred while adding portable installer to Installer Db");
            }
        }

        /// <summary>
        /// Upserts the secured installer data encryption key under a fixed name in the Installer
        /// database.
        /// </summary>
        private void AddOrUpdateInstallerDataEncryptionKeyInDb()
        {
            Log.Information("Adding installer data encryption key to Installer Db");
            const string encryptionKeyName = "I_DEK";

            // Throws when either installerEncryptor or its secured key is null, before any
            // connection is opened.
            var iDEKSecured = installerEncryptor?.InstallerDekSecured ?? throw new System.Exception("Installer Encryption Key is null");
            var (connectionString, _) = InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectInstaller");
            SQLHelperSync.AddOrUpdateEncryptionKey(connectionString, encryptionKeyName, iDEKSecured);
        }

        /// <summary>
        /// Reverse of the upload: fetches the latest DTD zip from the database, extracts it into
        /// the Management Server program folder, then saves the descriptor that came with it.
        /// </summary>
        private async Task DownloadDtdPackageFromDatabaseAsync()
        {
            if(!configurations.ServiceConfigs.TryGetValue(ServiceNamesEnum.SOTICONNECTMS, out var config) || !config.Install)
            {
                return;
            }

            StatusUpdate("Downloading latest Device Type Definitions from database...", NotificationTypeId.Information);

            string tempFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            try
            {
                var (connectionString, _) = InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectDeviceTypeDefinition");
                var (descriptor, bytes) = SQLHelperSync.DownloadLatestDtdZipFromDb(connectionString);
                // A null byte array means no package was ever uploaded; this is treated as an
                // error, not an empty install.
                if (bytes is null)
                {
                    Log.Error("DB does not have any Device Type Definitions uploaded.");
                    throw new InvalidOperationException("DB does not have any Device Type Definitions uploaded.");
                }
                StatusUpdate("Installing Device Type Definitions...", NotificationTypeId.Information);

                Directory.CreateDirectory(tempFolder);
                string zipFilePath = Path.Combine(tempFolder, "DeviceTypeDefinitions.zip");
                // FileMode.Create overwrites any file of that name, and the using block closes the
                // stream before extraction reads it.
                using (var fileStream = new FileStream(zipFilePath, FileMode.Create))
                {
                    await fileStream.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
                }

                string outputDestinationPath = Dratavo.Connect.Common.LocalSettings.Paths.BuildProgramFilePathConnectService(configurations.InstallDir, config.RelativePath);
                // A false return from InstallDtdZip is turned into an exception naming the target
                // directory.
                if(!DtdPackageUtilities.InstallDtdZip(zipFilePath, outputDestinationPath))
                {
                    throw new System.Exception($"Cannot install DTD to directory {outputDestinationPath}");
                }

                // The descriptor is saved only after extraction succeeds, so the local record
                // matches the files actually installed.
                var descriptorStore = new DtdPackageDescriptorStore(config.AppSettingsDestinationPath);
                await descriptorStore.SaveDescriptorAsync(descriptor).ConfigureAwait(false);

                Log.Debug("Set DTD descriptor import time to {DescriptorImportAt}, version {DescriptorVersion}", descriptor.ImportAt, descriptor.Version);
            }
            catch (System.Exception e)
            {
                Log.Error(e, "Fail to download latest Device Type Definitions from database {Database}", "DratavoConnectDeviceTypeDefinition");
                // A bare throw keeps the original exception and stack trace for the caller.
                throw;
            }
            finally
            {
                try
                {
                    // Runs even if the folder was never created; the resulting exception is caught
                    // below and only logged.
                    Directory.Delete(tempFolder, true);
                }
                catch (System.Exception e)
                {
                    Log.Warning(e, "Fail to delete temp folder: {TempFolder}", tempFolder);
                }
            }
        }

        /// <summary>
        /// Only for a Management Server install in the cluster failover update scenario. Loads the
        /// active root SSL certificate from the Management Server database and checks it. It then
        /// switches configuration to import that certificate instead of creating a new one.
        /// </summary>
        private void DecryptAndVerifyRootCertificateForMsFailoverInstance()
        {
            if (configurations.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].Install &&
               configurations.MsUpdateScenario == MsUpdateScenario.ClusterFailoverMsUpdate)
            {
                var sqlConnectionString = InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectManagementServer").Item1;
                // isFsDb false selects the Management Server database; the stored content and
                // password are decrypted with the database data protector.
                var (rootFileContent, rootPassword) = SQLHelperSync.FetchActiveCertificateContent(
                    connStr: sqlConnectionString,
                    isFsDb: false,
                    component: ComponentType.ManagementServer,
                    certificateType: Dratavo.Connect.Common.Certificate.CertificateType.root,
                    protocol: Dratavo.Connect.Common.Certificate.Protocol.Ssl,
                    installerEncryptor.DatabaseDataProtector);

                // A missing root certificate stops the failover update.
                if (rootFileContent is null)
                {
                    throw new InvalidOperationException("Invalid root certificate in database");
                }

                // The certificate must carry a private key; Exportable and PersistKeySet keep that
                // key usable and exportable by later certificate steps.
                var validationResult = CertificateHelper.ValidateCertificateBytes(
                    new CertificateValidationRequest
                    {
                        CertificateBytes = rootFileContent,
                        IsCustomRoot = true,
                        Password = rootPassword,
                        MustHavePrivateKey = true,
                        StorageFlags = X509KeyStorageFlags.Exportable |
                                       X509KeyStorageFlags.PersistKeySet
                    });

                if (!validationResult.IsSuccess)
                {
                    throw new System.Exception($"Certificate Validation Failed. Error: {validationResult.Error}");
                }

                // Later steps read these two values from configurations, so this method must run
                // before any step that sets up the root certificate.
                configurations.RootCertMode = RootCertificateMode.ImportExisting;
                configurations.ImportedRootCertificatePfx = validationResult.X509Certificate2;
            }
        }

        /// <summary>
        /// Moves a legacy log level file of the Logging Service into its database, then deletes the
        /// file.
        /// </summary>
        private async Task MoveLoggingServiceLogLevelIntoDbAsync()
        {
            if (!configurations.ServiceConfigs[ServiceNamesEnum.SOTICONNECTLS].Install)
            {
                return;
            }

            var logLevelStorePath = Path.Combine(Dratavo.Connect.Common.LocalSettings.Paths.GetPathSettingsForConnectService("LoggingService.SelfHost"), LEGACY_LOG_LEVEL_FILENAME);
            // Without the legacy file there is nothing to move.
            if (!File.Exists(logLevelStorePath))
            {
                return;
            }

            // In debug mode the file is deleted without copying its level to the database.
            if (configurations.IsLoggingServiceStartInDebugMode)
            {
                File.Delete(logLevelStorePath);
                return;
            }

            try
            {
                Log.Debug("Reading LS log level at {LogLevelStorePath}...", logLevelStorePath);
                var rawLevel = File.ReadAllText(logLevelStorePath);
                // Surrounding double quotes are stripped, so a file containing "Warning" with
                // quotes yields Warning.
                var level = rawLevel.Trim('"');
                // A blank level writes nothing, leaving the database default in place.
                if (!string.IsNullOrWhiteSpace(level))
                {
                    var lsConnectionString = InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectLoggingService").Item1;
                    await SQLHelper.SetLoggingServiceLogLevelAsync(lsConnectionString, level).ConfigureAwait(false);
                    Log.Information("Set log level \"{Level}\" in LS database.", level);
                }
            }
            catch (System.Exception e)
            {
                // Failures are not rethrown; the install continues and the service uses its
                // default level.
                Log.Error(e, "Fail to move existing log level to LS database. LS will use default level.");
            }
            finally
            {
                // The file is deleted whatever the outcome, so the move is attempted at most once.
                try
                {
                    File.Delete(logLevelStorePath);
                }
                catch (System.Exception e)
                {
                    Log.Warning(e, "Fail to delete obsolete Log level setting file");
                }
            }
        }

        /// <summary>
        /// Runs the FileStore data migration when FileStore is being installed and the migration
        /// object reports it is needed. It then fills in ComponentId from the migration when no
        /// override sets it.
        /// </summary>
        private async Task RunFileStoreMigrationAsync()
        {
            var fsConfig = configurations.ServiceConfigs[ServiceNamesEnum.SOTICONNECTFSS];
            if (!fsConfig.Install || !fileStoreMigration.PerformMigration)
            {
                StatusUpdate("FileStore Data Migration is not required. Skipping...", NotificationTypeId.Information);
                return;
            }
            StatusUpdate("FileStore Data Migration Started...", NotificationTypeId.Information);

            var fsConnectionString = InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectFileStoreService").Item1;
            // The indexer throws if the FileStore root key is missing from the in-database
            // overrides.
            await fileStoreMigration.MigrateAsync(fsConnectionString, fsConfig.ConfigInDbOverrides[FileStoreRootSettingKey]);

            // An existing non-empty ComponentId override always wins; the migrated value is used
            // only when the override is empty and the migration produced one.
            if (string.IsNullOrEmpty(fsConfig.ConfigOverrides.GetOrDefault(ComponentIdSettingKey)) && !string.IsNullOrEmpty(fileStoreMigration.ComponentId))
            {
                fsConfig.ConfigOverrides[ComponentIdSettingKey] = fileStoreMigration.ComponentId;
            }

            StatusUpdate("FileStore Data Migration Finished...", NotificationTypeId.Information);
        }

        private void RevertFileStoreMigration()
        {
            fileStoreMigration.Revert();
        }

        /// <summary>
        /// DeleteDirectory is passed as a delegate, so the migration decides which directories to
        /// remove.
        /// </summary>
        private void CleanUpAfterFileStoreMigration()
        {
            fileStoreMigration.CleanUp(DeleteDirectory);
        }

        /// <summary>
        /// True for failover install or synchronize modes, or whenever the Management Server update
        /// scenario is cluster failover, regardless of installMode.
        /// </summary>
        private bool IsFailoverInstallOrUpdate(InstallMode installMode)
        {
            return installMode == InstallMode.FailoverInstall ||
                installMode == InstallMode.FailoverSynchronize ||
                configurations.MsUpdateScenario == MsUpdateScenario.ClusterFailoverMsUpdate;
        }

        /// <summary>
        /// Exports the certificate to Base64 (with its private key only when includePrivatePart is
        /// set) and upserts it in application configs under configKey. Errors are logged with the
        /// key and rethrown.
        /// </summary>
        private void StoreCertInAppConfigs(X509Certificate2 cert, string connectionString, string configKey, bool includePrivatePart, string certPass)
        {
            try
            {
                string certBase64 = certificateHelper.ExportToBase64(cert, certPass, includePrivatePart);
                var data = new Dictionary<string, string>() { { configKey, certBase64 } };
                SQLHelperSync.AddOrUpdateApplicationConfigs(connectionString, data);
            }
            catch (System.Exception e)
            {
                Log.Error(e, "Failed to store certificate by the key {ConfigKey}", configKey);
                throw;
            }
        }

        /// <summary>
        /// Returns null when the key is absent or its value is empty; otherwise imports the Base64
        /// certificate with pass. Errors are logged with the key and rethrown.
        /// </summary>
        private X509Certificate2 FetchCertFromAppConfigs(string connectionString, string configKey, string pass)
        {
            try
            {
                var existingConfigs = SQLHelperSync.GetApplicationConfigsFromDb(connectionString, new string[] { configKey });
                if (existingConfigs.TryGetValue(configKey, out var cert))
                {
                    if (string.IsNullOrEmpty(cert))
                    {
                        return null;
                    }
                    var certObj = certificateHelper.ImportCertFromBase64(cert, pass);
                    return certObj;
                }
                return null;
            }
            catch (System.Exception e)
            {
                Log.Error(e, "Failed to fetch certificate by the key: {ConfigKey}", configKey);
                throw;
            }
        }

        /// <summary>
        /// When the Logging Service Logs table is not yet set up for the sliding window, archives
        /// the whole table to a file and then truncates it. When it is already set up, nothing
        /// happens.
        /// </summary>
        private async Task ConfigurePartitionsForLoggingServiceDbIfRequiredAsync()
        {
            if (!configurations.ServiceConfigs[ServiceNamesEnum.SOTICONNECTLS].Install)
            {
                return;
            }

            var connectionString = InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectLoggingService").Item1;
            var connectLoggingServiceLogsTable = new Dratavo.Connect.Common.Archival.TruncationTableInfo(ConnectLoggingServiceLogsTableName);

            //if Logs table is not configured, first archive and truncate the whole Logs table
            if (!await Dratavo.Connect.Common.Databases.SqlSlidingWindowHelper.CheckIsTableConfiguredAsync(
                connectionString, connectLoggingServiceLogsTable).ConfigureAwait(false))
            {
                StatusUpdate("Archiving logs before database update (it could take significant amount of time)...", NotificationTypeId.Information);

                // Only used for the truncation step; the export goes through
                // SqlSlidingWindowHelper.
                var archivalUtilities = new Dratavo.Connect.Common.Archival.ArchivalUtilities();
                //Ignore settings from file. We are intentionally ignoring all archival settings from file, and we are running the whole Logs table's archival and
                //the whole Logs table is expected to be truncated.
                string archiverFolderPath = Dratavo.Connect.Common.LocalSettings.Paths.GetPathForArchive(ConnectLoggingServiceLogsTableName);
                try
                {
                    StatusUpdate("Archiving logs before database update (it could take significant amount of time). Exporting all logs to a file...", NotificationTypeId.Information);
                    var stopWatch = System.Diagnostics.Stopwatch.StartNew();
                    // CancellationToken.None means the export cannot be cancelled once started.
                    await Dratavo.Connect.Common.Databases.SqlSlidingWindowHelper.ArchiveTableAsync(connectionString, connectLoggingServiceLogsTable, archiverFolderPath, CancellationToken.None)
                        .ConfigureAwait(false);
                    Log.Debug("Export of all logs to a file is completed in {StopWatchElapsedMilliseconds} ms", stopWatch.ElapsedMilliseconds);
                }
                catch (System.Exception e)
                {
                    var message = "Failed to export logs from Logs table";
                    Log.Error(e, message);
                    // Throwing here stops the method before truncation, so logs are never deleted
                    // without a completed export.
                    throw new System.Exception(message);
                }

                try
                {
                    await archivalUtilities.TruncateWholeLogsTableAsync(connectionString).ConfigureAwait(false);
                }
                catch(System.Exception e)
                {
                    var message = "Failed to truncate Logs table";
                    Log.Error(e, message);
                    // The original exception is logged; callers get only the message.
                    throw new System.Exception(message);
                }
            }

        }

        /// <summary>
        /// For each installed service, writes only whitelisted override keys into its app config
        /// JSON. It then refreshes the Logging Service client address when one is configured.
        /// </summary>
        private void OverrideAppSettingsForRestore(ProductVersion version)
        {
            // Keys outside this set are dropped from the restore overrides and never reach the
            // config file.
            var configWhitelist = new HashSet<string>
            {
                "webServerRoot", "dbServerName", "dbName", "dbUserId", "dbPasswordSecured",
                "useWindowsIntegratedSecurity", "loggingServiceAddress",
                "pa_connectTo_ms_ip", "pa_connectTo_ms_port",
                "oneTimeInitSettings.overridePaName", "tenantId", "hostaddress", "ls_listen_port",
                CertSettingKey, CertPasswordSecuredKey, CaCertSettingKey, CaCertPasswordSecured,
                "whr_url", "whrCert", "whrCertPasswordSecured"
            };

            foreach (var serviceConf in configurations.ServiceConfigs.Values.Where(x => x.Install))
            {
                string configFilePath = Dratavo.Connect.Common.LocalSettings.Paths.GetPathForAppConfigJson(serviceConf.AppSettingsDestinationPath);

                // Filter to only include whitelisted configuration keys
                var filteredConfigs = serviceConf.ConfigOverrides
                    .Where(x => configWhitelist.Contains(x.Key))
                    .ToDictionary(x => x.Key, x => x.Value);

                AppConfigHelper.UpdateAppSettingsConfig(configFilePath, filteredConfigs);

                // The address is rewritten only when logger configuration is not ignored and both
                // IP and port are present.
                if (!serviceConf.IgnoreLoggerConfiguration && serviceConf.LogServiceIp != null && serviceConf.LogServicePort != null)
                {
                    var actionLsclientConfig = actionFactory.GetLsClientConfigAction(null);
                    actionLsclientConfig.UpdateLogggingServiceAddressInConfigFile(configurations, serviceConf, PassthroughFileContainer.Instance);
                }
            }
        }

        /// <summary>
        /// Reuses encryption keys during a restore. The FileStore keys come from the backup
        /// manifest; each other service uses its existing secured RSA key and certificate file, and
        /// any missing piece is rejected.
        /// </summary>
        private void ReuseEncryptionKeysForRestore(List<ServiceDescription> installedServices, Services.Cloning.CloneContext context)
        {
            // Called before the loop that reads each service's RSAKeySecured.
            GetAndStoreFromPreviousAppSettings(installedServices);

            foreach (var kvp in configurations.ServiceConfigs.Where(x => x.Value.Install))
            {
                var (service, serviceConf) = kvp;
                if (serviceConf.UsesCertificateEncryption)
                {
                    // FileStore takes its key from the backup manifest and stores the bare
                    // certificate file name; continue skips the generic path checks below.
                    if (service == ServiceNamesEnum.SOTICONNECTFSS)
                    {
                        serviceConf.ConfigOverrides[EncryptionKeySettingKey] = context.Manifest.EncryptionInfo.FsKekSecured;
                        serviceConf.ConfigOverrides[EncryptionCertificateSettingKey] = ComponentCertEncryptionFileName;
                        InstallerExtras.UseEncryptionKeysFromInstalledFs(configurations, installerEncryptor);
                        continue;
                    }

                    string encCertPath = Dratavo.Connect.Common.LocalSettings.Paths.GetCertificateFilePath(serviceConf.AppSettingsDestinationPath, ComponentCertEncryptionFileName);

                    // A missing secured key or certificate file means the backup cannot be used,
                    // so the restore stops here.
                    if (string.IsNullOrWhiteSpace(serviceConf.RSAKeySecured) || !File.Exists(encCertPath))
                    {
                        throw new InvalidOperationException($"Cannot load encryption certificate. Backup is invalid");
                    }

                    Log.Information("Using existing component certificate encryption for {ServiceNamesEnum}", service);
                    serviceConf.ConfigOverrides[EncryptionKeySettingKey] = serviceConf.RSAKeySecured;
                    serviceConf.ConfigOverrides[EncryptionCertificateSettingKey] = encCertPath;

                    // The Management Server additionally loads its keys into installerEncryptor
                    // through InstallerExtras.
                    if (service == ServiceNamesEnum.SOTICONNECTMS)
                    {
                        InstallerExtras.UseEncryptionKeysFromInstalledMs(configurations, installerEncryptor);
                    }
                }
            }
        }

        /// <summary>
        /// On version updates with the Management Server installed, clears API refresh tokens so
        /// every user must sign in again. Failures are logged and do not stop the update.
        /// </summary>
        private async Task LogoutAllUsersAsync()
        {
            if (configurations.SetupMethod == InstallMode.UpdateVersion &&
                configurations.ServiceConfigs.TryGetValue(ServiceNamesEnum.SOTICONNECTMS, out var serviceConfig) && serviceConfig.Install)
            {
                try
                {
                    string connectionString = InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectManagementServer").Item1;
                    await SQLHelper.ClearApiRefreshTokensAsync(connectionString);
                }
                catch (System.Exception e)
                {
                    Log.Error(e, "Failed to log out all users");
                }
            }
        }

    }
}
