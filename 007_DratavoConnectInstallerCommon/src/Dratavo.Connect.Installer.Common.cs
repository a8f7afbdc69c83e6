/*
 * Performs the update of installed services, rolls it back on failure, and handles a few related
 * maintenance tasks. PerformUpdateAsync validates the request and stops and uninstalls the
 * selected services. Unless the instance is a cluster failover, it backs up and migrates the
 * databases. It then extracts binaries, reapplies configuration and certificates, and reinstalls
 * and restarts the services. While it runs, a RollbackConfig collects steps, the previous version,
 * the temp folder and backup directories; if a failure is caught, HandleInstallExceptionAsync
 * hands that config to PerformRollback, which replays the steps. Portable installs take a separate
 * branch, and the SQL connection change has a local and a remote path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Polly;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Definitions.FileStoreModels;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Common.HostAccess;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Installer.Common.Configuration;
using Dratavo.Connect.Installer.Common.Services.Clusterization;
using Dratavo.Connect.Installer.Common.UserInteraction;
using Dratavo.Connect.LoggingService.Models;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ProtocolDefinitions.Models;
namespace Dratavo.Connect.Installer.Common
{
    public partial class Installer
    {
        /// <exception cref="System.Exception">Cannot update this Failover instance to a version different from the cluster</exception>
        private async Task PerformUpdateAsync()
        {
            // The service user is checked before any rollback data exists, so a failure here needs
            // nothing undone.
            userInteractor.RunLogicInteractWithUserIfRequired("Validating service user", delegate
            {
                InstallerHelper.EnsureServiceUserExists(configurations.ServiceUserConfig);
                return;
            });
            // Each run gets its own extraction folder: the GUID "N" format gives 32 hex digits
            // with no hyphens.
            RollbackConfig rollback = new RollbackConfig
            {
                TempFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))
            };
            Log.Debug("Starting Update of Connect Services");
            // An Invalid scenario is rejected before any service is touched, so nothing has to be
            // rolled back.
            if (configurations.MsUpdateScenario == MsUpdateScenario.Invalid)
            {
                throw new Exception("Cannot update this Failover instance to a version different from the cluster");
            }
            // The previous version is kept so that the InstallServicesBack rollback step can
            // reinstall services at that version.
            string existingVersionString = VersionHelper.GetExistingVersionString(null);
            Log.Debug("Existing Version of Connect = {ExistingVersion}", existingVersionString);
            rollback.ServiceInstallVersion = new ProductVersion(existingVersionString);
            await MsClusterizationHelpers.DefineClusterMaintenanceTimeIfRequiredAsync(configurations).ConfigureAwait(continueOnCapturedContext: false);
            // Only services whose config has Install set take part in the update.
            Dictionary<ServiceNamesEnum, ServiceConfig> servicesToUpdateConfigs = configurations.ServiceConfigs.Where((KeyValuePair<ServiceNamesEnum, ServiceConfig> kvp) => kvp.Value.Install).ToDictionary((KeyValuePair<ServiceNamesEnum, ServiceConfig> kvp) => kvp.Key, (KeyValuePair<ServiceNamesEnum, ServiceConfig> kvp) => kvp.Value);
            // Enum names are compared with installed ServiceName values below, so each enum member
            // name must equal its service name to be matched.
            List<string> servicesToUpdateNames = servicesToUpdateConfigs.Keys.Select((ServiceNamesEnum x) => x.ToString()).ToList();
            List<string> list = (from x in servicesToUpdateConfigs
                                 where x.Value.InstallAsService
                                 select x.Value.ServiceName).ToList();
            List<ServiceDescription> installedServices = serviceInstaller.GetServiceInfo("SOTICONNECT");
            List<ServiceDescription> servicesToUpdateServiceDescriptions = installedServices.Where((ServiceDescription service) => servicesToUpdateNames.Contains(service.ServiceName)).ToList();
            // These are the selected names that have an installed service with the same name.
            HashSet<string> enumerable = servicesToUpdateNames.Where((string name) => installedServices.Any((ServiceDescription service) => service.ServiceName == name)).ToHashSet();
            // Selected Windows services that are not installed cause an abort before anything
            // stops. For example, with selected services {A, B} and only A installed, list2 is {B}
            // and the exception names B.
            List<string> list2 = list.Except(enumerable).ToList();
            if (list2.Count > 0)
            {
                throw new Exception("Some services are selected for UPDATE but are not currently installed: " + string.Join(", ", list2));
            }
            // Non-portable path; portable installs go to UpdateSinglePAAsync further down.
            if (!configurations.IsPortableInstall)
            {
                // Selected services that are also found in the "SOTICONNECTSIM" listing are
                // uninstalled too, and they are left out of the set to reinstall.
                List<ServiceDescription> serviceInfo = serviceInstaller.GetServiceInfo("SOTICONNECTSIM").Where((ServiceDescription s) => servicesToUpdateNames.Contains(s.ServiceName)).ToList();
                IEnumerable<ServiceNamesEnum> t = serviceInfo.Select((ServiceDescription s) => Enum.Parse<ServiceNamesEnum>(s.ServiceName));
                // servicesToKeep drives both the program file extraction and the later reinstall.
                HashSet<ServiceNamesEnum> servicesToKeep = previouslyInstalledComponents.Except(t).ToHashSet();
                // If the admin utility is selected but not yet present, it is added so that it
                // gets extracted and installed.
                if (servicesToUpdateConfigs.ContainsKey(ServiceNamesEnum.SOTICONNECTADMINUTILITY) && !AdminUtilityHelper.IsAdminUtilityInstalled(configurations, serviceInstaller))
                {
                    servicesToKeep.Add(ServiceNamesEnum.SOTICONNECTADMINUTILITY);
                }
                try
                {
                    // The restart step is registered before services are stopped, so a failure
                    // while stopping still leads to a restart attempt.
                    rollback.AddStep(RollbackSteps.StartServicesBack);
                    userInteractor.RunLogicInteractWithUserIfRequired("Stop services", delegate
                    {
                        Log.Debug("Stopping service");
                        StopAllServices(DeprecatedComponentsNames);
                        ForceKillMisbehavingServices(null, DeprecatedComponentsNames);
                    });
                    // The previous component set is stored before uninstalling, so
                    // InstallServicesBack knows what to reinstall.
                    rollback.InstalledServicesInfo = previouslyInstalledComponents;
                    rollback.AddStep(RollbackSteps.InstallServicesBack);
                    UninstallServices_ExternalInstallUtil(serviceInstaller, servicesToUpdateServiceDescriptions, StatusUpdate);
                    UninstallServices_ExternalInstallUtil(serviceInstaller, serviceInfo, StatusUpdate);
                    // A cluster failover instance skips backup, migrations and the package upload,
                    // and only downloads the package from the database.
                    if (configurations.MsUpdateScenario != MsUpdateScenario.ClusterFailoverMsUpdate)
                    {
                        ExecuteSQLDBBackup();
                        // RestoreDatabase is registered only after the backup has run, so a
                        // restore is never attempted without a backup.
                        rollback.AddStep(RollbackSteps.RestoreDatabase);
                        await DisableMsFailoverInstancesIfNeededAsync().ConfigureAwait(continueOnCapturedContext: false);
                        // Temp-folder cleanup is registered before extraction, so partial
                        // extraction output is removed on rollback.
                        rollback.AddStep(RollbackSteps.CleanTmpFolder);
                        userInteractor.RunLogicInteractWithUserIfRequired("Extract binaries into temporary folder", delegate
                         {
                             InstallerHelper.ExtractFilesTo(rollback.TempFolder, configurations.EmbeddedResources, Log);
                         });
                        VerifyAppSettingsCopyPathsInTempProgramFiles(rollback.TempFolder);
                        UpdateDBProjectConfigForTemporaryRollbackLocation(rollback.TempFolder);
                        await ConfigurePartitionsForLoggingServiceDbIfRequiredAsync().ConfigureAwait(continueOnCapturedContext: false);
                        // A failed migration is only recorded in the status; the update continues.
                        if (!ExecuteSQLDBMigrations(rollback.TempFolder, true))
                        {
                            installerStatus.UpdateProperties(EnumInstallationStatus.DtdMigrationFailed, "Dtd Migration Failed");
                        }
                        SetDBProperties();
                        await ApplyMsCustomMigrationsIfRequiredAsync(CustomMigrationsManagement.ApplyingMode.Update);
                        await UploadDtdPackageToDatabaseAsync(rollback.TempFolder).ConfigureAwait(continueOnCapturedContext: false);
                    }
                    else
                    {
                        await DownloadDtdPackageFromDatabaseAsync().ConfigureAwait(continueOnCapturedContext: false);
                    }
                    await MoveLoggingServiceLogLevelIntoDbAsync().ConfigureAwait(continueOnCapturedContext: false);
                    userInteractor.RunLogicInteractWithUserIfRequired("Migrate certificates to ProgramData", delegate
                    {
                        MoveOldToNewProgramDataLocationAndDeleteOldFolder();
                    });
                    GetAndStoreFromPreviousAppSettings(installedServices);
                    GetAndUpdateRetainedDataConfigFromPreviousAppSettingsSimulators();
                    DecryptAndVerifyRootCertificateForMsFailoverInstance();
                    // The temp folder is no longer needed once the migrations and the package
                    // upload are done.
                    DeleteDirectory(rollback.TempFolder);
                    // UpdateVersion pre-cleans everything except the deprecated components in
                    // servicesToKeep, while UpdateConfig spares all of servicesToKeep. Any other
                    // mode throws inside the try, which triggers a rollback.
                    IEnumerable<ServiceNamesEnum> servicesToKeepOnPreCleanup = configurations.SetupMethod switch
                    {
                        InstallMode.UpdateVersion => servicesToKeep.Intersect(DeprecatedComponents),
                        InstallMode.UpdateConfig => servicesToKeep,
                        _ => throw new Exception($"Not supported setup mode for the update flow: {configurations.SetupMethod}"),
                    };
                    userInteractor.RunLogicInteractWithUserIfRequired("Extract binaries", delegate
                    {
                        ExtractProgramFiles(configurations.InstallDir, servicesToKeep, rollback, true, servicesToKeepOnPreCleanup);
                    });
                }
                catch (Exception ex)
                {
                    // The return stops the post-update steps after a rollback.
                    await HandleInstallExceptionAsync(ex, rollback).ConfigureAwait(continueOnCapturedContext: false);
                    return;
                }
                // From here on, the calls are outside the try block, so their exceptions go to the
                // caller with no rollback, and the backup directories are deleted first.
                CleanUpRollback(rollback);
                await ExecuteCommonCodeForUpdateFlow(servicesToUpdateConfigs.Keys);
                await AddLatestPortableInstallerToDbAsync();
                StoreProductInformationLocally();
                await AddCertificatesToDbAsync();
                AddOrFetchFrontEndClientID();
                await LogoutAllUsersAsync();
                // Reinstalls the kept services, not the full selected set.
                InstallSelectedServices_ExternalInstallUtil(configurations, serviceInstaller, servicesToKeep, true, StatusUpdate);
                DeleteSimulatorProgramData();
                InstallerHelper.EnsureCorrectUnixFilePermission(configurations.InstallDir, configurations.ServiceUserConfig);
                userInteractor.RunLogicInteractWithUserIfRequired("Start services", delegate
                {
                    StartInstalledServices(DeprecatedComponentsNames);
                    return;
                });
                Log.Debug("Finished Update of Connect Services");
                return;
            }
            // Portable path: failures get the same rollback handling as the service path.
            try
            {
                Log.Debug("Portable installation is triggered");
                await UpdateSinglePAAsync(servicesToUpdateConfigs, rollback);
            }
            catch (Exception ex2)
            {
                await HandleInstallExceptionAsync(ex2, rollback).ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        /// <summary>
        /// Records the exception on the rollback config so that PerformRollback can report its
        /// message. It marks the status as Rollback, reverts the cluster maintenance setting and
        /// then replays the rollback steps. PerformRollback catches its own errors, so a failing
        /// step ends as a RollbackFailed status rather than an exception here.
        /// </summary>
        private async Task HandleInstallExceptionAsync(Exception ex, RollbackConfig rollback)
        {
            rollback.Exception = ex;
            Log.Error(ex, "Update failed");
            installerStatus.UpdateProperties(EnumInstallationStatus.Rollback, ex.Message);
            await RollbackClusterMaintenanceModeIfRequiredAsync().ConfigureAwait(false);
            PerformRollback(rollback);
            StatusUpdate("Rollback complete", NotificationTypeId.Information);
        }

        /// <summary>
        /// Copies selected settings of three services from their config files into their primary
        /// databases. Services that are not selected are skipped, and cluster failover updates skip
        /// the whole migration.
        /// </summary>
        private void MigrateAppSettingsFromJsonFileToDb()
        {
            if (configurations.MsUpdateScenario == MsUpdateScenario.ClusterFailoverMsUpdate)
            {
                return;
            }
            foreach (var (serviceName, settingKeys) in new Dictionary<ServiceNamesEnum, string[]>
            {
                {
                    ServiceNamesEnum.SOTICONNECTMS,
                    MsAppConfigConstants.MigratedFromJsonFileToDb
                },
                {
                    ServiceNamesEnum.SOTICONNECTFSS,
                    FileStoreCommonConstants.MigratedFromJsonFileToDb
                },
                {
                    ServiceNamesEnum.SOTICONNECTLS,
                    LsCommonConstants.MigratedFromJsonFileToDb
                }
            })
            {
                if (!configurations.ServiceConfigs.TryGetValue(serviceName, out var value) || !value.Install)
                {
                    continue;
                }
                Log.Debug("Migrating {ServiceNamesEnum} application settings from JSON file to DB", serviceName);
                string path = value.AppSettingsDestinationPath;
                // If the copy source is a .json file, the destination config path is read with its
                // extension changed to ".json".
                string appSettingsPath = Paths.GetPathForAppConfig(path);
                if (string.Equals(Path.GetExtension(value.AppSettingsCopyPath), ".json", StringComparison.OrdinalIgnoreCase))
                {
                    appSettingsPath = Path.ChangeExtension(appSettingsPath, ".json");
                }
                string connectionStringName = ConnectDbs.ServicePrimaryDbMap[serviceName];
                // Item1 of the returned tuple is the connection string for the service's primary
                // database.
                string dbConnectionString = InstallerExtras.GetConnectionStringFromConfig(configurations, connectionStringName).Item1;
                JsonConfig jsonConfig = JsonConfig.Create();
                // Each key is read from the "AppSettings" section as JSON text, then outer quotes
                // are trimmed, then spaces. For example, a string node holding " abc " becomes
                // "abc", and a missing node gives null.
                var source = from settingKey in settingKeys
                             select (settingKey: settingKey, value: jsonConfig.ExtractSettingJsonNode(appSettingsPath, settingKey, "AppSettings")?.ToJsonString().Trim('"').Trim(' '));
                // Null or blank values are dropped, so missing settings never overwrite database
                // values.
                Dictionary<string, string?> settingsToMigrate = (from x in source
                                                                 where !string.IsNullOrWhiteSpace(x.value)
                                                                 select x).ToDictionary();
                // The logging service keeps its settings in a separate store; the other services
                // use the application configs table.
                switch (serviceName)
                {
                    case ServiceNamesEnum.SOTICONNECTLS:
                        SQLHelperSync.AddOrUpdateLoggingServiceSettings(dbConnectionString, settingsToMigrate);
                        break;
                    default:
                        SQLHelperSync.AddOrUpdateApplicationConfigs(dbConnectionString, settingsToMigrate);
                        break;
                }
                Log.Debug("Finished migrating {ServiceNamesEnum} application settings to DB", serviceName);
            }
        }

        /// <summary>
        /// Runs the configuration steps shared by update flows, in a fixed order. Certificates are
        /// set up before certificate and port configuration. The JSON-to-DB migration reads keys
        /// from the config files, so it runs after ModifyAppConfigs and before
        /// RemoveKeysFromAppConfigs.
        /// </summary>
        private async Task ExecuteCommonCodeForUpdateFlow(IEnumerable<ServiceNamesEnum> availableServices)
        {
            UpdateFireWall(availableServices);
            // The second argument marks a cluster failover update.
            SetupComponentEncryptionCertificates(false, configurations.MsUpdateScenario == MsUpdateScenario.ClusterFailoverMsUpdate);
            SetupFileStoreCertificateEncryption(false);
            ConfigureSharedCertificates();
            try
            {
                await RunFileStoreMigrationAsync().ConfigureAwait(continueOnCapturedContext: false);
            }
            catch
            {
                RevertFileStoreMigration();
            }
            CleanUpAfterFileStoreMigration();
            InstallerExtras.GenerateTenantIdIfNull(configurations);
            SetValuesInAppConfigs();
            SetSensitiveConfigInServiceConfigs();
            SetMessageQueueTaskCountsForMqttPa();
            RemoveCertsFromStoreAndBindings();
            ConfigureCertificatesAndPorts();
            if (configurations.MsUpdateScenario != MsUpdateScenario.ClusterFailoverMsUpdate)
            {
                // The JWT token certificate is configured only on instances that are not a cluster
                // failover.
                ConfigureMsJwtTokenCertificate();
            }
            ModifyAppConfigs();
            MigrateAppSettingsFromJsonFileToDb();
            RemoveKeysFromAppConfigs();
            FinalizeConfigMigrationAfterModifyingAppConfigs();
            AddOrUpdateDataEncryptionKeyInDb();
            await ApplyPerformanceProfileIfRequiredAsync().ConfigureAwait(continueOnCapturedContext: false);
            AddOrUpdateApplicationConfigsInDb();
            UpdateProductInformation();
            UpdateExistingCertificateData();
        }

        /// <summary>
        /// Rolls back a fresh install by running a full uninstall. deleteDatabases decides whether
        /// the uninstall also drops the databases. A failure is logged and recorded as
        /// RollbackFailed, not rethrown.
        /// </summary>
        private void PerformFreshInstallRollback(bool deleteDatabases)
        {
            StatusUpdate("Installation failed. Starting rollback...", NotificationTypeId.Information);
            isRollbackActivated = true;
            try
            {
                configurations.SQLDeleteOnUninstall = deleteDatabases;
                PerformUninstall();
            }
            catch (Exception ex)
            {
                installerStatus.UpdateProperties(EnumInstallationStatus.RollbackFailed, ex.Message);
                Log.Error(ex, "Exception when cleaning up failed installation");
            }
        }

        /// <summary>
        /// Replays the collected steps in the order rollback.Steps yields them. Steps without a
        /// case, such as NothingToRollback, are ignored. The first step that throws stops the
        /// remaining steps, and that step is logged. On success the status carries the original
        /// update exception message.
        /// </summary>
        private void PerformRollback(RollbackConfig rollback)
        {
            StatusUpdate("Installation failed. Starting rollback...", NotificationTypeId.Information);
            isRollbackActivated = true;
            // Holds the current step so that the catch block can log where the rollback stopped.
            RollbackSteps step = RollbackSteps.NothingToRollback;
            try
            {
                foreach (RollbackSteps step2 in rollback.Steps)
                {
                    step = step2;
                    switch (step)
                    {
                        case RollbackSteps.CleanTmpFolder:
                            if (rollback.TempFolder != null)
                            {
                                DeleteDirectory(rollback.TempFolder);
                            }

                            break;
                        case RollbackSteps.RestoreProgramFiles:
                            RestoreFiles(rollback, BackupFilesType.ProgramFiles);
                            break;
                        case RollbackSteps.RestoreProgramData:
                            RestoreFiles(rollback, BackupFilesType.ProgramData);
                            break;
                        case RollbackSteps.RestoreDatabase:
                            ExecuteSQLDBRestore();
                            break;
                        case RollbackSteps.StartServicesBack:
                            StartInstalledServices();
                            break;
                        case RollbackSteps.InstallServicesBack:
                            // Reinstalls the previously installed components at the version
                            // recorded before the update.
                            InstallSelectedServices_ExternalInstallUtil(configurations, serviceInstaller, rollback.InstalledServicesInfo, true, StatusUpdate, rollback.ServiceInstallVersion);
                            break;
                    }
                }

                installerStatus.UpdateProperties(EnumInstallationStatus.Rollback, rollback.Exception?.Message);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Rollback failed at step {RollbackSteps}", step);
                installerStatus.UpdateProperties(EnumInstallationStatus.RollbackFailed, ex.Message);
                StatusUpdate(ex.Message, NotificationTypeId.RollbackFailed);
            }
        }

        /// <summary>
        /// Backs up each top-level directory under the Connect program data folder, except the
        /// default file store and log folders. Each backup is recorded as (type, original path,
        /// backup path). If the folder does not exist, nothing is recorded and no restore step is
        /// added.
        /// </summary>
        private void BackupProgramData(RollbackConfig rollback)
        {
            string text = Paths.GetPathConnect();
            if (!Directory.Exists(text))
            {
                return;
            }
            // The skip list is compared by exact string with Directory.GetDirectories results, so
            // these paths must match that form to be excluded.
            rollback.DirectoriesToSkipBackup.AddRange(new string[2]
            {
                Paths.GetPathFileStoreFilesDefault(),
                Paths.GetPathLog()
            });
            (from x in Directory.GetDirectories(text)
                where !rollback.DirectoriesToSkipBackup.Contains(x)
                select x).ToList().ForEach(delegate (string x)
                {
                    string item2 = FileSystem.BackupDirectory(x, "_BACKUP");
                    rollback.DirectoriesToRestore.Add((BackupFilesType.ProgramData, x, item2));
                });
            // The restore step is added only after all backups are done.
            rollback.AddStep(RollbackSteps.RestoreProgramData);
        }

        /// <summary>
        /// Restores every recorded backup of the given type over its original directory and then
        /// deletes the backup copy. For program data it also removes any top-level directory that
        /// was neither restored nor skipped. For example, with backup A and skipped Files and Log,
        /// a folder C created during the failed update is deleted.
        /// </summary>
        private void RestoreFiles(RollbackConfig rollback, BackupFilesType filesType)
        {
            Log.Information("Restoring {BackupFilesType}", filesType);
            StatusUpdate($"Restoring {filesType}...", NotificationTypeId.Information);
            List<(BackupFilesType, string, string)> backups = (from x in rollback.DirectoriesToRestore
                                                               where x.Item1 == filesType
                                                               select x).ToList();
            backups.ForEach(delegate ((BackupFilesType, string, string) x)
            {
                FileSystem.RestoreDirectoryFromBackup(x.Item3, x.Item2);
                DeleteDirectory(x.Item3);
            });
            if (filesType == BackupFilesType.ProgramData)
            {
                List<string> programDataDirectoriesToKeep = (from x in backups.Select(((BackupFilesType, string, string) x) => x.Item2).Concat(rollback.DirectoriesToSkipBackup)
                                                             select x).ToList();
                (from x in Directory.GetDirectories(Paths.GetPathConnect())
                    where !programDataDirectoriesToKeep.Contains(x)
                    select x).ToList().ForEach(DeleteDirectory);
            }
            Log.Information("{BackupFilesType} restored", filesType);
            StatusUpdate($"{filesType} restored", NotificationTypeId.Information);
        }

        /// <summary>
        /// Deletes the backup copies after a successful update. A null config or empty list does
        /// nothing. Delete errors are logged as warnings so that the remaining backups are still
        /// removed.
        /// </summary>
        private void CleanUpRollback(RollbackConfig rollback)
        {
            if (rollback == null || !rollback.DirectoriesToRestore.Any())
            {
                return;
            }
            string[] array = (from x in rollback.DirectoriesToRestore
                              select x.Item3).ToArray();
            foreach (string text in array)
            {
                try
                {
                    if (Directory.Exists(text))
                    {
                        DeleteDirectory(text);
                    }
                }
                catch (Exception exception)
                {
                    Log.Warning(exception, "Failed to delete {BackupDir} during cleaning up", text);
                }
            }
        }

        /// <summary>
        /// Changes the SQL connection settings. First it marks only the management server as
        /// selected, so later steps act on that service alone. A flag on the configuration then
        /// picks the local or the remote procedure.
        /// </summary>
        private async Task PerformSqlConnectionInfoChangingAsync()
        {
            Log.Debug("Starting a change sql connection info process. Is local offline MS instance only: {ConfigurationsSqlChangeConnInfoIsLocalInstanceOnly}", configurations.SQLChangeConnInfoIsLocalInstanceOnly);
            foreach (KeyValuePair<ServiceNamesEnum, ServiceConfig> serviceConfig in configurations.ServiceConfigs)
            {
                serviceConfig.Value.Install = serviceConfig.Key == ServiceNamesEnum.SOTICONNECTMS;
            }
            if (configurations.SQLChangeConnInfoIsLocalInstanceOnly)
            {
                PerformSqlConnectionInfoChangingLocal();
            }
            else
            {
                await PerformSqlConnectionInfoChangingRemoteAsync().ConfigureAwait(continueOnCapturedContext: false);
            }
            Log.Debug("Finished a change sql connection info process");
        }

        /// <summary>
        /// Updates the management server's local config with the new SQL connection data. The
        /// password is encrypted with a protector built from the config's encryptionKeySecured
        /// value and the encryption-certificate.pfx beside the config. Exceptions are logged and
        /// rethrown. A false update result throws after the catch block, so that case is not logged
        /// there.
        /// </summary>
        private void PerformSqlConnectionInfoChangingLocal()
        {
            bool flag;
            try
            {
                VerifyExistingVersionMatchesInstallerVersion();
                string appSettingsDestinationPath = configurations.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].AppSettingsDestinationPath;
                string text = AppConfigHelper.ExtractSettingFromConfigFile(Paths.GetPathForAppConfig(appSettingsDestinationPath), "encryptionKeySecured");
                string signingCertificateFullPath = Paths.GetCertificateFilePath(appSettingsDestinationPath, "encryption-certificate.pfx");
                // Only the encrypted password is written; the plain password stays in
                // configurations.
                string value = new NgAESDataProtector("encrypt sql password", text, signingCertificateFullPath, Log.Wrap()).Encrypt(configurations.SQLPassword);
                var appSettings = new Dictionary<string, string>
                {
                    { "dbServerName", configurations.SQLServerHost },
                    { "dbUserId", configurations.SQLUsername },
                    { "dbPasswordSecured", value },
                    {
                        "useWindowsIntegratedSecurity",
                        configurations.SQLIntegratedSecurity.ToString()
                    }
                };
                flag = AppSettingsUtilities.TryUpdateCustomAppConfigData(appSettings, appSettingsDestinationPath);
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Changing SQL connection settings in a local config failed");
                throw;
            }
            if (!flag)
            {
                throw new Exception("Unsuccessful result of a local config file modification");
            }
        }
    }
}
