/*
 * Provides the installer's update, rollback, SQL connection change and Windows service control
 * steps as members of the partial Installer class, most sharing its configurations,
 * installerStatus and isRollbackActivated state. The update flow runs certificate, FileStore
 * migration, app config and database steps in a fixed order. Rollback either reuses the uninstall
 * path for a fresh install or replays the steps recorded in a RollbackConfig, restoring
 * directories that backup methods such as BackupProgramData registered. Changing SQL connection
 * info either edits the local Management Service config directly or drives the cluster through its
 * API and polls until the active instance reports the change. Instance methods report progress
 * through StatusUpdate, and the service helpers stop services with a bounded wait and kill
 * leftover processes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Encryption;
using Dratavo.IoT.Common.Installer;
using Dratavo.IoT.Common.Json;
using Dratavo.IoT.Common.Linq;
using Dratavo.IoT.Common.LocalSettings;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Installer.Common.Configuration;
using Dratavo.IoT.Installer.Common.Models;
using Dratavo.IoT.Installer.Common.Services.Clusterization;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ManagementServer.WebEntities.Cluster;
using Dratavo.IoT.ManagementServer.WebEntities.Utility;

namespace Dratavo.IoT.Installer.Common
{
    public partial class Installer
    {
        /// <summary>
        /// Copies the setting keys listed for each of three services out of that service's
        /// installed app config file into its primary database. Services that are not configured or
        /// not marked for install are skipped. It runs late in ExecuteCommonCodeForUpdateFlow,
        /// after ModifyAppConfigs, so it reads the already modified files.
        /// </summary>
        private void MigrateAppSettingsFromJsonFileToDb()
        {
            // Skipped for the clustered failover update scenario
            if (configurations.MsUpdateScenario == MsUpdateScenario.ClusterFailoverMsUpdate)
            {
                return;
            }

            // Each entry pairs a service with the keys to read from its file. The target database
            // comes from indexing ConnectDbs.ServicePrimaryDbMap by the service, so any service
            // added here also needs an entry there.
            var appSettingFromJsonFileToDbMigrationInfo = new Dictionary<ServiceNamesEnum, string[]>
            {
                { ServiceNamesEnum.ManagementService, MsAppConfigConstants.MigratedFromJsonFileToDb },
                {
                    ServiceNamesEnum.FileStoreService,
                    Dratavo.IoT.Common.Definitions.FileStoreModels.FileStoreCommonConstants.MigratedFromJsonFileToDb
                },
                { ServiceNamesEnum.LoggingService, Dratavo.IoT.LoggingService.Models.LsCommonConstants.MigratedFromJsonFileToDb }
            };

            foreach (var (currentService, settingKeysForMigration) in appSettingFromJsonFileToDbMigrationInfo)
            {
                if (configurations.ServiceConfigs.TryGetValue(currentService, out var serviceConfigs) && serviceConfigs.Install)
                {
                    Log.Debug("Migrating {ServiceNamesEnum} application settings from JSON file to DB", currentService);

                    // The destination path is resolved through Paths.GetPathForAppConfig. When the
                    // copied settings source is a JSON file, the same path with a .json extension
                    // is read instead; for example, a destination ending in .config is read as the
                    // same name ending in .json.
                    var appConfigPath = Paths.GetPathForAppConfig(serviceConfigs.AppSettingsDestinationPath);
                    var appSettingsFileExtension = Path.GetExtension(serviceConfigs.AppSettingsCopyPath);
                    if (appSettingsFileExtension.Equals(".json", StringComparison.OrdinalIgnoreCase))
                    {
                        appConfigPath = Path.ChangeExtension(appConfigPath, ".json");
                    }

                    // Each service is written to its own primary database, and Item1 of the
                    // returned tuple is the connection string used for the write below.
                    var currentDb = ConnectDbs.ServicePrimaryDbMap[currentService];
                    var connectionStr = configurations.GetConnectionStringFromConfig(currentDb).Item1;

                    var jsonFileConfig = JsonConfig.Create();
                    // Pairs every key with its text value and drops pairs whose value is null,
                    // empty or whitespace, so keys not found in the file are never written.
                    var appSettings = settingKeysForMigration
                        .Select(settingKey =>
                        {
                            // The lookup prefers an AppSettings root section. When it returns
                            // null, the null-conditional below makes settingValue null as well.
                            var settingValueJctNode = jsonFileConfig.ExtractSettingJsonNode(appConfigPath, settingKey, preferredRootSectionName: "AppSettings");

                            // Serialising the node and trimming quotes and then spaces turns a
                            // JSON string value " abc " into abc. Numbers and booleans come
                            // through as their JSON text.
                            var settingValue = settingValueJctNode?.ToJsonString().Trim('"').Trim(' ');
                            return (settingKey, settingValue);
                        })
                        .Where(x => !string.IsNullOrWhiteSpace(x.settingValue))
                        .ToDictionary();

                    // Logging service settings go through a different SQL helper than the
                    // application config writes used for the other two services.
                    if (currentService == ServiceNamesEnum.LoggingService)
                    {
                        SQLHelperSync.AddOrUpdateLoggingServiceSettings(connectionStr, appSettings);
                    }
                    else
                    {
                        SQLHelperSync.AddOrUpdateApplicationConfigs(connectionStr, appSettings);
                    }

                    Log.Debug("Finished migrating {ServiceNamesEnum} application settings to DB", currentService);
                }
            }
        }

        #region Update

        // Call into the Install/Update flow of all the steps that are common to install/update in that order
        private async Task ExecuteCommonCodeForUpdateFlow(IEnumerable<ServiceNamesEnum> availableServices)
        {
            // Firewall and certificate setup run first. shouldCreateNew is true for component
            // certificates only in the ClusterFailoverMsUpdate scenario.
            UpdateFireWall(availableServices);

            // Component setup encryption certificate
            SetupComponentEncryptionCertificates(isReInstall: false, shouldCreateNew: configurations.MsUpdateScenario == MsUpdateScenario.ClusterFailoverMsUpdate);
            SetupFileStoreCertificateEncryption(isReInstall:false);

            // Configure certificate sharing in different components
            ConfigureSharedCertificates();

            // Execute FileStore migration
            try
            {
                // A failing FileStore migration is reverted and the exception is swallowed, so the
                // update continues unless the revert itself throws. CleanUpAfterFileStoreMigration
                // runs after either outcome.
                await RunFileStoreMigrationAsync().ConfigureAwait(false);
            }
            catch
            {
                RevertFileStoreMigration();
            }

            CleanUpAfterFileStoreMigration();

            // Generate tenant id if for any reason it's null
            InstallerExtras.GenerateTenantIdIfNull(configurations);

            // Set config values based on the configurations
            SetValuesInAppConfigs();

            // Apply connection string with encrypted password to service configs
            SetDatabasePasswordInServiceConfigs();

            // Set queue task counts in additional.json, that can then be migrated to the AppSettings table and updated.
            SetMessageQueueTaskCountsForMqttPa();

            // clean MS 
            RemoveCertsFromStoreAndBindings();

            // Configure certificates and port
            ConfigureCertificatesAndPorts();

            // Set certificate encryption key for MsJwtToken settings. dynamic data encryption will use them during the installer doesn't have DB access
            // that's why we use them for this stage
            if (configurations.MsUpdateScenario != MsUpdateScenario.ClusterFailoverMsUpdate)
            {
                // Skipped in the ClusterFailoverMsUpdate scenario, the same scenario in which
                // MigrateAppSettingsFromJsonFileToDb returns early.
                ConfigureMsJwtTokenCertificate();
            }

            // Modify App configs
            ModifyAppConfigs();

            // migrate wt-... services configs from the local files to DB
            MigrateAppSettingsFromJsonFileToDb();

            // Remove entries for component encryption keys. Relevant directly for initial installation/update of the older components; also we do not want to see them in DB
            RemoveKeysFromAppConfigs();

            // Removing settings from app configs by Installer is not possible before modification of app configs
            FinalizeConfigMigrationAfterModifyingAppConfigs();

            // Encrypt component root encryption key and store it in DB
            AddOrUpdateDataEncryptionKeyInDb();

            // Update DB data that was encrypted with legacy encrypter
            UpdateDatabaseFromLegacyEncryption();

            // Store app configs encrypted text field in the DB.
            AddOrUpdateApplicationConfigsInDb();

            // Update product information after the update
            UpdateProductInformation();

            // The last step, run after product information is updated and after all config and
            // database writes above.
            UpdateExistingCertificateData();
        }

        /// <summary>
        /// Rollback for a failed fresh install: instead of replaying steps, it runs the full
        /// uninstall, with deleteDatabases stored in SQLDeleteOnUninstall ahead of
        /// PerformUninstall. A failure is logged and recorded as RollbackFailed but not rethrown,
        /// so the caller continues normally.
        /// </summary>
        private void PerformFreshInstallRollback(bool deleteDatabases)
        {
            StatusUpdate("Installation failed. Starting rollback...");
            // Set before any rollback work so that StatusUpdate prefixes later Information
            // messages with [Rollback].
            isRollbackActivated = true;
            try
            {
                configurations.SQLDeleteOnUninstall = deleteDatabases;
                PerformUninstall();
            }
            catch (Exception e)
            {
                installerStatus.UpdateProperties(EnumInstallationStatus.RollbackFailed, e.Message);
                Log.Error(e, "Exception when cleaning up failed installation");
            }
        }

        /// <summary>
        /// Replays the recorded rollback steps in the order held by rollback.Steps. Steps with no
        /// matching case, such as NothingToRollback, or CleanTmpFolder when no TempFolder is set,
        /// do nothing. The first step that throws stops the rest; the failure is logged with that
        /// step, recorded as RollbackFailed and sent as a RollbackFailed notification, which
        /// StatusUpdate does not prefix.
        /// </summary>
        private void PerformRollback(RollbackConfig rollback)
        {
            StatusUpdate("Installation failed. Starting rollback...");
            isRollbackActivated = true;
            // Tracks the step being run so the catch block can name where rollback stopped.
            var currentStep = RollbackSteps.NothingToRollback;
            try
            {
                foreach (var step in rollback.Steps)
                {
                    currentStep = step;
                    switch (step)
                    {
                        case RollbackSteps.CleanTmpFolder when rollback.TempFolder != null:
                            DeleteDirectory(rollback.TempFolder);
                            continue;
                        case RollbackSteps.RestoreProgramFiles:
                            RestoreFiles(rollback, BackupFilesType.ProgramFiles);
                            continue;
                        case RollbackSteps.RestoreProgramData:
                            RestoreFiles(rollback, BackupFilesType.ProgramData);
                            continue;
                        case RollbackSteps.RestoreDatabase:
                            ExecuteSQLDBRestore();
                            continue;
                        case RollbackSteps.StartServicesBack:
                            StartInstalledServices();
                            continue;
                        case RollbackSteps.InstallServicesBack:
                            // Reinstalls the services described in InstalledSericesInfo, with
                            // StatusUpdate passed as the progress callback.
                            InstallSelectedServices_ExternalInstallUtil(configurations, rollback.InstalledSericesInfo, true,
                                StatusUpdate);
                            continue;
                    }

                }
                // Reached only when every step has finished. The status becomes Rollback with the
                // original install exception's message, or null when no exception was stored.
                installerStatus.UpdateProperties(EnumInstallationStatus.Rollback, rollback.Exception?.Message);
            }
            catch (Exception e)
            {
                Log.Error(e, "Rollback failed at step {RollbackSteps}", currentStep);
                installerStatus.UpdateProperties(EnumInstallationStatus.RollbackFailed, e.Message);
                StatusUpdate(e.Message, NotificationTypeId.RollbackFailed);
            }
        }
        /// <summary>
        /// Backs up each top-level directory under Paths.GetPathConnect() except the default
        /// FileStore files directory and the log directory. Each original and backup path pair is
        /// recorded as ProgramData so RestoreFiles can put it back, and then the RestoreProgramData
        /// step is registered. When the directory does not exist, nothing is recorded and no step
        /// is added.
        /// </summary>
        private void BackupProgramData(RollbackConfig rollback)
        {
            var backupDirPath = Paths.GetPathConnect();

            if (!Directory.Exists(backupDirPath))
            {
                return;
            }

            // The skip list is kept on the rollback config because RestoreFiles also uses it to
            // decide which directories to leave in place. Matching uses string equality against
            // the paths Directory.GetDirectories returns, so entries must be in the same form.
            rollback.DirectoriesToSkipBackup.AddRange(new[]
            {
                Paths.GetPathFileStoreFilesDefault(),
                Paths.GetPathLog()
            });

            Directory.GetDirectories(backupDirPath)
                .Where(x => !rollback.DirectoriesToSkipBackup.Contains(x))
                .ToList()
                .ForEach(x =>
                {
                    // BackupDirectory is given the suffix _BACKUP and returns the backup location,
                    // which is stored as the third tuple element.
                    var backupPath = Dratavo.IoT.Common.HostAccess.FileSystem.BackupDirectory(x, "_BACKUP");
                    rollback.DirectoriesToRestore.Add((BackupFilesType.ProgramData, x, backupPath));
                });

            rollback.AddStep(RollbackSteps.RestoreProgramData);
        }

        /// <summary>
        /// Restores every recorded directory of the given type from its backup and then deletes the
        /// backup. For ProgramData it also deletes every directory under the connect path that was
        /// neither restored nor skipped, removing directories created by the failed install. For
        /// example, with Config restored and Logs skipped, a new Cache directory would be deleted.
        /// </summary>
        private void RestoreFiles(RollbackConfig rollback, BackupFilesType filesType)
        {
            Log.Information("Restoring {BackupFilesType}", filesType);
            StatusUpdate($"Restoring {filesType}...");

            // Materialised into a list because it is used twice: once for restoring and again to
            // build the keep list.
            var filesToRestore = rollback.DirectoriesToRestore.Where(x => x.type == filesType).ToList();
            filesToRestore.ForEach(x =>
            {
                Dratavo.IoT.Common.HostAccess.FileSystem.RestoreDirectoryFromBackup(x.backupDir, x.installDir);
                // Each backup is deleted right after its directory is restored, so a later
                // CleanUpRollback finds fewer backups still present.
                DeleteDirectory(x.backupDir);
            });

            if (filesType == BackupFilesType.ProgramData)
            {
                var programDataDirectoriesToKeep = filesToRestore.Select(x => x.installDir).Concat(rollback.DirectoriesToSkipBackup)
                    .ToList();

                Directory.GetDirectories(Paths.GetPathConnect())
                    .Where(x => !programDataDirectoriesToKeep.Contains(x))
                    .ToList().ForEach(DeleteDirectory);
            }

            Log.Information("{BackupFilesType} restored", filesType);
            StatusUpdate($"{filesType} restored");
        }

        /// <summary>
        /// Deletes the backup directories left after a run and does nothing for a null config or an
        /// empty restore list. Each failure is logged as a warning and the loop moves on, so one
        /// directory that cannot be deleted does not stop the others from being removed.
        /// </summary>
        private void CleanUpRollback(RollbackConfig rollback)
        {
            if (rollback == null || !rollback.DirectoriesToRestore.Any())
            {
                return;
            }

            foreach (var backupDir in rollback.DirectoriesToRestore.Select(x => x.backupDir))
            {
                try
                {
                    // This existence check skips backups that RestoreFiles has already removed.
                    if (Directory.Exists(backupDir))
                    {
                        DeleteDirectory(backupDir);
                    }
                }
                catch (Exception e)
                {
                    Log.Warning(e, "Failed to delete {BackupDir} during cleaning up", backupDir);
                    continue;
                }
            }
        }

        #endregion

        #region SqlConnectionInfoChanging

        /// <summary>
        /// Sets Install to true for the Management Service and to false for every other service. It
        /// then takes the local path when only the local offline instance is affected, and the
        /// cluster-wide path otherwise. Exceptions from either path propagate to the caller.
        /// </summary>
        private async Task PerformSqlConnectionInfoChangingAsync()
        {
            Log.Debug("Starting a change sql connection info process. Is local offline MS instance only: {ConfigurationsSqlChangeConnInfoIsLocalInstanceOnly}", configurations.SQLChangeConnInfoIsLocalInstanceOnly);
            foreach (var svcCfg in configurations.ServiceConfigs)
            {
                svcCfg.Value.Install = svcCfg.Key == ServiceNamesEnum.ManagementService;
            }
            if (configurations.SQLChangeConnInfoIsLocalInstanceOnly)
            {
                PerformSqlConnectionInfoChangingLocal();
            }
            else
            {
                await PerformSqlConnectionInfoChangingRemoteAsync().ConfigureAwait(false);
            }
            Log.Debug("Finished a change sql connection info process");
        }

        /// <summary>
        /// Writes new SQL connection settings straight into the local Management Service config. It
        /// reads the encryption key setting from that config, encrypts the new password with an
        /// NgAESDataProtector built from that key and the component certificate file, and saves the
        /// server, user, encrypted password and integrated-security flag. Errors while loading or
        /// writing are logged and rethrown, and a false result from the update call raises its own
        /// exception.
        /// </summary>
        private void PerformSqlConnectionInfoChangingLocal()
        {
            bool cfgLocalUpdateResult;

            try
            {
                // load config data
                ValidateInstalledProductVersion();
                string msAppCfgPath = configurations.ServiceConfigs[ServiceNamesEnum.ManagementService].AppSettingsDestinationPath;
                var encryptionKey = AppConfigHelper.ExtractSettingFromConfigFile(Paths.GetPathForAppConfig(msAppCfgPath), EncryptionKeySettingKey);
                var certFilePath = Paths.GetCertificateFilePath(msAppCfgPath, ComponentCertEncryptionFileName);

                // encrypt the value for encrypted setting
                BaseDataProtector dataProtector = new NgAESDataProtector("encrypt sql password", encryptionKey, certFilePath, Log.Wrap());
                // Only this encrypted text is stored, under dbPasswordSecured; the plain password
                // is not written to the file.
                var encryptedPass = dataProtector.Encrypt(configurations.SQLPassword);

                // update the settings in the local config
                cfgLocalUpdateResult = AppSettingsUtilities.TryUpdateCustomAppConfigData(new Dictionary<string, string>
                {
                    { "dbServerName", configurations.SQLServerHost },
                    { "dbUserId", configurations.SQLUsername },
                    { "dbPasswordSecured", encryptedPass },
                    { "useWindowsIntegratedSecurity", configurations.SQLIntegratedSecurity.ToString() },

                }, msAppCfgPath);
            }
            catch (Exception e)
            {
                Log.Error(e, "Changing SQL connection settings in a local config failed");
                throw;
            }

            // Checked outside the try block, so the catch above does not log this exception.
            if (!cfgLocalUpdateResult)
            {
                throw new Exception("Unsuccessful result of a local config file modification");
            }
        }

        /// <summary>
        /// Changes SQL connection info across the cluster through the Management Service API in
        /// phases: validate only, apply to local and remote instances, reboot the active instance
        /// if the API says it is needed, then poll until the restarted instance reports the change.
        /// logStepId names the current phase for the failure log. result moves to
        /// SqlConfigUpdateUnknown once the apply call succeeds and to Success at the end.
        /// </summary>
        private async Task PerformSqlConnectionInfoChangingRemoteAsync()
        {
            // variable to remember the place where we are currently
            var logStartStepTemplate = "PerformSqlConnectionInfoChangingRemoteAsync step started:";
            var logStepId = "initialization";
            Log.Debug("{LogStartStepTemplate} '{LogStepId}'", logStartStepTemplate, logStepId);

            // set initial value for installation status that can be improved in case of success
            var result = EnumInstallationStatus.SqlConfigStandbyUpdateFailed;

            // The clusterization service is created from the failover config source URL and
            // credentials before any API call.
            try
            {
                // load config data
                // prepare clusterization service
                var clusterService = await InitClusterizationService(
                    configurations.ServiceConfigs[ServiceNamesEnum.ManagementService],
                    configurations.FailoverConfigSourceBaseUrl,
                    configurations.FailoverConfigSourceUserName,
                    configurations.FailoverConfigSourceUserPassword,
                    configurations.FailoverConfigSourceClientId,
                    configurations.FailoverConfigSourceClientSecret
                ).ConfigureAwait(false);

                // prepare model for invocation
                var updatedInfo = new SqlServerConnectionUpdateInfo()
                {
                    UseIntegratedSecurity = configurations.SQLIntegratedSecurity,
                    ServerName = configurations.SQLServerHost,
                    UserName = configurations.SQLUsername,
                    UserPassword = configurations.SQLPassword
                };

                // validate new connection info
                logStepId = "validation";
                Log.Debug("{LogStartStepTemplate} '{LogStepId}'", logStartStepTemplate, logStepId);
                StatusUpdate("Validate new SQL connection settings...");
                // The first call only validates the new settings against all instances. When
                // SQLChangeConnInfoAcceptWithoutValidation is set, a failed validation is ignored
                // and the apply step runs anyway.
                updatedInfo.AcceptWithoutValidation = false;
                updatedInfo.ValidateOnly = true;
                updatedInfo.ApplyToLocalInstance = true;
                updatedInfo.ApplyToRemoteInstances = true;
                var updateResult = await clusterService.TryChangeSqlServerConnectionInformationAsync(updatedInfo)
                    .ConfigureAwait(false);
                if (!updateResult.IsSuccess && !configurations.SQLChangeConnInfoAcceptWithoutValidation)
                {
                    throw new Exception("Validation of a new SQl server connection settings failed: " +
                                        JsonConvert.SerializeObject(updateResult));
                }

                // check of early exit from succeeded situation where no updates is required
                if (updateResult.Result?.UpdateNotRequired == true)
                {
                    // An UpdateNotRequired answer ends the method here, before installerStatus is
                    // updated at its end.
                    StatusUpdate("Update of SQL connection settings is not required");
                    return;
                }

                // modify configuration of the Management Service(s)
                logStepId = "update MS(es)";
                Log.Debug("{LogStartStepTemplate} '{LogStepId}'", logStartStepTemplate, logStepId);
                StatusUpdate("Change SQL connection settings for Management Service(s)...");
                // The apply call carries the configured accept-without-validation flag. If it
                // fails, the exception is thrown while result still holds
                // SqlConfigStandbyUpdateFailed.
                updatedInfo.AcceptWithoutValidation = configurations.SQLChangeConnInfoAcceptWithoutValidation;
                updatedInfo.ValidateOnly = false;
                updatedInfo.ApplyToLocalInstance = true;
                updatedInfo.ApplyToRemoteInstances = true;
                var internalUpdateResult = await clusterService.TryChangeSqlServerConnectionInformationAsync(updatedInfo)
                    .ConfigureAwait(false);
                if (!internalUpdateResult.IsSuccess)
                {
                    throw new Exception("Modification fo a SQl server connection settings: " +
                                        JsonConvert.SerializeObject(internalUpdateResult));
                }

                // update the current status
                result = EnumInstallationStatus.SqlConfigUpdateUnknown;

                // reload leader MS
                logStepId = "reload active MS";
                Log.Debug("{LogStartStepTemplate} '{LogStepId}'", logStartStepTemplate, logStepId);
                // ActiveMsRebootNotRequired in the apply result decides whether the active
                // instance is rebooted.
                if (!internalUpdateResult.Result.ActiveMsRebootNotRequired)
                {
                    StatusUpdate("Rebooting active Management Service...");
                    try
                    {
                        // delayAfterShutdownSeconds and stopIfNotRunning are passed through to the
                        // reboot API. Anything it throws is logged at debug level and the flow
                        // continues.
                        await clusterService
                            .RebootBossApiAsync(delayAfterShutdownSeconds: 5, stopIfNotRunning: true)
                            .ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        // note that this exception is expected as the call that kills the active MS
                        Log.Debug("Exception during MS boss reboot (can be ignored): {ExMessage}", e.Message);
                    }

                    // another invocation of MS API requires some changes in the model
                    updatedInfo.AcceptWithoutValidation = false;
                    // Switches the model to a validate-only probe of the local instance for the
                    // polling loop. When no reboot was needed, the model keeps the apply-call
                    // settings for that loop.
                    updatedInfo.ValidateOnly = true;
                    updatedInfo.ApplyToLocalInstance = true;
                    updatedInfo.ApplyToRemoteInstances = false;
                }

                // update the current status
                result = EnumInstallationStatus.SqlConfigUpdateUnknown;

                // wait the activation of the leader MS
                if (!configurations.SQLChangeConnInfoAcceptWithoutValidation)
                {
                    // Polling runs only when changes are not accepted without validation;
                    // otherwise the maintenance time cleanup below is skipped as well.
                    logStepId = "check data is updated on just reloaded active MS";
                    Log.Debug("{LogStartStepTemplate} '{LogStepId}'", logStartStepTemplate, logStepId);
                    // The deadline is set before the fixed 5 second pause, so that pause counts
                    // against SQLChangeConnInfoTimeoutSec. With 60 seconds, about 55 remain for
                    // polling.
                    var timeoutTime =
                        DateTime.UtcNow.AddSeconds(configurations.SQLChangeConnInfoTimeoutSec);

                    await Task.Delay(5000).ConfigureAwait(false);

                    var success = false;
                    while ((timeoutTime - DateTime.UtcNow).TotalSeconds > 0)
                    {
                        var checkUpdateStatusResult = await clusterService
                            .TryChangeSqlServerConnectionInformationAsync(updatedInfo).ConfigureAwait(false);
                        // Success needs both a successful call and a result reporting that no
                        // reboot of the active instance is required. Any other answer is retried
                        // until the deadline.
                        if (checkUpdateStatusResult.IsSuccess && (checkUpdateStatusResult.Result != null &&
                                                                  checkUpdateStatusResult.Result.ActiveMsRebootNotRequired))
                        {
                            success = true;
                            break;
                        }

                        // A 401 error code makes the service log in again before the next attempt.
                        // A missing error code counts as 0.
                        if (checkUpdateStatusResult.ErrorCode.GetValueOrDefault() == 401)
                        {
                            Log.Debug("Re-log in to Management Service");
                            await clusterService.ReInitializeAsync();
                        }

                        // Remaining seconds are clamped at 0 and truncated to an int for display;
                        // for example, 12.8 seconds shows as 12.
                        var remainsSeknds =
                            (int)((timeoutTime - DateTime.UtcNow).TotalSeconds > 0
                                ? (timeoutTime - DateTime.UtcNow).TotalSeconds
                                : 0);
                        StatusUpdate(
                            $"Wait the active Management Service after reboot, timeout seconds remain: {remainsSeknds}");
                        await Task.Delay(SqlChangeConnInfoWaitPeriodMs).ConfigureAwait(false);
                    }

                    // On timeout, result becomes SqlConfigUpdateNotUpdated before the exception is
                    // thrown.
                    if (!success)
                    {
                        result = EnumInstallationStatus.SqlConfigUpdateNotUpdated;
                        throw new Exception("Active management Service not has not changed sql connection information during specified time");
                    }

                    // Once the active instance confirms the change, maintenance times are cleared
                    // in the database behind this connection string key.
                    var connectionStr = configurations.GetConnectionStringFromConfig("DratavoConnectManagementServer").Item1;
                    await SQLHelper.CleanMaintenanceTimesAsync(connectionStr).ConfigureAwait(false);
                }

                // everything is applied, spread the good news
                result = EnumInstallationStatus.Success;
            }
            catch (Exception ex)
            {
                // Logs the phase reached and rethrows, so installerStatus.UpdateProperties below
                // runs only when the try block completes normally.
                Log.Error(ex, "PerformSqlConnectionInfoChangingRemoteAsync failed at step '{LogStepId}'", logStepId);
                throw;
            }
            installerStatus.UpdateProperties(result);
        }
        #endregion

        #region Common

        /// <summary>
        /// The progress reporter for instance methods: it logs the message and raises
        /// OnInstallProgressUpdate when a handler is attached. While rollback is active, only
        /// Information messages get the [Rollback] prefix; other types such as RollbackFailed pass
        /// through unchanged.
        /// </summary>
        private void StatusUpdate(string status, NotificationTypeId statusType = NotificationTypeId.Information)
        {
            if (isRollbackActivated && statusType == NotificationTypeId.Information)
            {
                status = $"[Rollback] {status}";
            }
            Log.Debug("Status Update: {Status}", status);
            OnInstallProgressUpdate?.Invoke(status, statusType);
        }
        #endregion

        #region Services

        /// <summary>
        /// Stops every running service in the list, then checks up to 20 times, waiting
        /// SqlChangeConnInfoWaitPeriodMs before each check, until all are Stopped. Any service
        /// still not stopped after the last check is named in the thrown exception. Services that
        /// were not running are only logged at first but are still checked in the wait loop.
        /// </summary>
        private void StopServices(IEnumerable<ServiceController> servicesToStop)
        {
            // This set of names tracks which services are still waiting to be confirmed stopped;
            // duplicate names in the input collapse to one entry.
            var serviceNames = new HashSet<string>(servicesToStop.Select(x => x.ServiceName));
            Log.Debug("Found {Count} services: {Join}", serviceNames.Count(), string.Join(", ", serviceNames));

            foreach (var sc in servicesToStop)
            {
                if (sc.Status != ServiceControllerStatus.Running)
                {
                    Log.Debug("   {ScDisplayName} is {ServiceControllerStatus}", sc.DisplayName, sc.Status);
                }
                else
                {
                    StatusUpdate("   Stopping " + sc.DisplayName + "...");

                    try
                    {
                        // Two stop failures are tolerated. The native error logged as "already
                        // stopped" skips the service, and the "pipe has ended" error first waits
                        // up to 5 seconds for Stopped, with WaitForStatus throwing if that time
                        // runs out. Any other exception from Stop propagates out of the method.
                        sc.Stop();
                    }
                    catch (InvalidOperationException e) when (e.InnerException is Win32Exception w && w.NativeErrorCode == 1062)
                    {
                        Log.Debug("   {ScDisplayName} is already stopped. Status: {ServiceControllerStatus}", sc.DisplayName, sc.Status);

                        continue;
                    }
                    catch (InvalidOperationException e) when(e.InnerException is Win32Exception w && w.NativeErrorCode == 109)
                    {
                        sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(5));
                        Log.Debug("   {ScDisplayName} has reported '109 pipe has ended'. Status: {ServiceControllerStatus}", sc.DisplayName, sc.Status);

                        continue;
                    }
                }
            }

            Log.Debug("Wait until all services are stopped");

            for (var tryNr = 0; tryNr < 20; tryNr++)
            {
                Thread.Sleep(SqlChangeConnInfoWaitPeriodMs);

                foreach (var sc in servicesToStop)
                {
                    var serviceName = sc.ServiceName;
                    // Services already confirmed stopped have been removed from the set and are
                    // not refreshed again.
                    if (serviceNames.Contains(serviceName))
                    {
                        // Refresh is needed because ServiceController keeps its cached Status
                        // until it is refreshed.
                        sc.Refresh();
                        Log.Debug("   {ScDisplayName} is {ServiceControllerStatus}", sc.DisplayName, sc.Status);

                        if (sc.Status == ServiceControllerStatus.Stopped)
                        {
                            serviceNames.Remove(serviceName);
                        }
                    }
                }

                if (serviceNames.Any())
                {
                    Log.Warning("one or more services not stopped yet: {Join}", string.Join(", ", serviceNames));
                }
                else
                {
                    Log.Debug("all services are stopped.");

                    break;
                }
            }

            // Reached either after a break with an empty set or after all 20 checks; only the
            // latter can throw.
            if (serviceNames.Any())
                throw new Exception("The following services cannot be stopped: " + string.Join(", ", serviceNames));
        }

        /// <summary>
        /// Stops every service returned by GetConnectServices. The logged prefix is a fixed
        /// literal, not a value read from configuration.
        /// </summary>
        private void StopAllServices()
        {
            Log.Debug("Stopping Services with prefix {ConfigurationsServiceNamePrefix}...", "SOTICONNECT");
            var connectServices = GetConnectServices();
            StopServices(connectServices);
        }

        /// <summary>
        /// Static, so it can run without an installer instance, and it reports progress through the
        /// given statusUpdate callback rather than StatusUpdate. Services listed in
        /// oldFrameworkBasedServices are first uninstalled through InstallUtil. The others, and any
        /// whose InstallUtil call failed, are removed with SC.Delete, whose result is only logged.
        /// It ends with a fixed 2 second pause.
        /// </summary>
        public static void UninstallServices_ExternalInstallUtil(List<ServiceDescription> serviceDescriptions, InstallStatusUpdate statusUpdate)
        {
            Log.Debug("Uninstalling Services ({Join})...", string.Join(", ", serviceDescriptions.Select(x => x.ServiceName)));

            foreach (var serviceDescription in serviceDescriptions)
            {
                statusUpdate("Uninstalling " + serviceDescription.DisplayName + "...", NotificationTypeId.Information);

                var installUtilUninstallSuccessful = false;
                if (oldFrameworkBasedServices.Contains(serviceDescription.ServiceName))
                {
                    installUtilUninstallSuccessful = CallInstallUtil(
                        activateInstallMode: false,
                        serviceExePath: serviceDescription.PathName
                    );
                    if (!installUtilUninstallSuccessful)
                    {
                        Log.Warning("   Normal uninstall failed. delete service instead.");
                    }
                }

                if (!installUtilUninstallSuccessful)
                {
                    var (resultSuccess, resultOutput) = SC.Delete(serviceDescription.ServiceName);
                    Log.Debug("   Success: {ResultSuccess} - {ResultOutput}", resultSuccess, resultOutput);
                }
            }
            Thread.Sleep(2000);
        }

        /// <summary>
        /// Kills the processes behind the given services, or behind all services found with the
        /// SOTICONNECT prefix when none are given, plus any Watchdog and AdminUtility processes.
        /// Returns false when some process had still not exited in the last pass, and true
        /// otherwise.
        /// </summary>
        private bool ForceKillMisbehavingServices(List<ServiceDescription> serviceDescriptions = null)
        {
            serviceDescriptions ??= WMIServiceHelper.GetServiceInfo("SOTICONNECT");
            var processes = new List<Process>();

            // Find all the "SOTICONNECT*" processes and add them to list for forcefully shutting down
            foreach (var serviceDescription in serviceDescriptions)
            {
                // Quotes are stripped from the service path before the executable name is taken;
                // for example, "C:\Svc\Host.exe" gives Host, the form GetProcessesByName expects.
                var serviceExeFileName = Path.GetFileNameWithoutExtension(serviceDescription.PathName.Replace("\"", string.Empty));
                var svcProcesses = Process.GetProcessesByName(serviceExeFileName);
                // Only a single match is added; when there are no matches or several processes
                // with that name, the service is left out.
                if (svcProcesses.Length == 1)
                {
                    processes.Add(svcProcesses[0]);
                }
            }

            // Also find the now independent Watchdog and AdminUtility (who are independent of the service hosts) processes and add them as well
            var watchDogProcesses = Process.GetProcessesByName("Dratavo.IoT.Watchdog");
            var adminUtilityProcesses = Process.GetProcessesByName("Dratavo.IoT.AdminUtility");

            foreach (var process in watchDogProcesses.Concat(adminUtilityProcesses))
            {
                processes.Add(process);
            }

            // Kill the processes, and retry after 1 sec if any of them adamantly failed to shut down (max 3 times)
            var shutdownFailed = false;
            var maxRetries = 3;
            var shutdownWaitMillisecs = 5000;
            // attempt runs from 0 to 3, giving one first pass plus up to three retries. Each pass
            // visits every process, skips those that have already exited, and waits up to 5000 ms
            // after each kill.
            for (var attempt = 0; attempt <= maxRetries; attempt++)
            {
                // Reset on each pass, so only failures in the latest pass decide whether to retry
                // and what is returned.
                shutdownFailed = false;
                foreach (var process in processes)
                {
                    if (!process.HasExited)
                    {
                        try
                        {
                            Log.Warning("Process {ProcessName} has not shut down, killing it...", process.ProcessName);
                            var sw = Stopwatch.StartNew();

                            process.Kill();
                            var successfullyShutdown = process.WaitForExit(shutdownWaitMillisecs);

                            sw.Stop();
                            if (successfullyShutdown)
                            {
                                Log.Information("Process {ProcessName} exited in {Millis} ms", process.ProcessName, sw.ElapsedMilliseconds);
                            }
                            else
                            {
                                Log.Warning("Process {ProcessName} did not exit in {Millis} ms", process.ProcessName, sw.ElapsedMilliseconds);
                                shutdownFailed = true;
                            }
                        }
                        catch (Exception)
                        {
                            // A kill that throws counts as a failed shutdown and is retried on the
                            // next pass if one is left.
                            Log.Error("Process {ProcessName} failed to be killed", process.ProcessName);
                            shutdownFailed = true;
                        }
                    }
                }

                //If we've successfully killed all the processes, or if we've already retried 3 times, exit the loop and move on.
                if (!shutdownFailed || attempt >= maxRetries)
                {
                    break;
                }

                //Wait 1 second and print out a warning message before retrying.
                Thread.Sleep(1000);
                Log.Warning("Some processes did not shut down, starting retry # {RetryNum}", attempt + 1);
            }

            // Reflects only the outcome of the final pass.
            if (shutdownFailed)
            {
                Log.Error("Could not shut down all processes. ");
                return false;
            }

            Log.Information("all processes stopped.");
            return true;
        }
        #endregion
    }
}
