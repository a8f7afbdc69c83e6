/*
 * Carries out the uninstall, clone-package, restore-from-clone and update flows of the installer
 * as methods of the partial Installer class. Each flow starts from the services marked Install in
 * configurations.ServiceConfigs and matches them against the Windows services found through
 * WMIServiceHelper. It then stops, uninstalls or reinstalls them through the external install
 * utility, with steps that may need user input wrapped in
 * userInteractor.RunLogicInteractWithUserIfRequired. The restore and update flows record their
 * progress as steps in a RollbackConfig, and on failure hand it to a rollback routine. Progress is
 * reported through StatusUpdate and installerStatus.
 */
using System.IO.Compression;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;

using Microsoft.Data.SqlClient;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Serilog;

using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Uol;
using Dratavo.IoT.Common.Crypto;
using Dratavo.IoT.Common.Database.Migrations;
using Dratavo.IoT.Common.Definitions;
using Dratavo.IoT.Common.HostAccess;
using Dratavo.IoT.Common.Installer;
using Dratavo.IoT.Common.Installer.Databases;
using Dratavo.IoT.Common.Installer.Serilog;
using Dratavo.IoT.Common.LocalSettings;
using Dratavo.IoT.Common.MessageBus;
using Dratavo.IoT.Common.Profiles;
using Dratavo.IoT.Common.Windows;
using Dratavo.IoT.Common.Windows.Permission;
using Dratavo.IoT.Installer.Common.Actions;
using Dratavo.IoT.Installer.Common.Certificates;
using Dratavo.IoT.Installer.Common.Configuration;
using Dratavo.IoT.Installer.Common.Console;
using Dratavo.IoT.Installer.Common.Extensions;
using Dratavo.IoT.Installer.Common.Services.Clusterization;
using Dratavo.IoT.Installer.Common.Services.Cloning;
using Dratavo.IoT.Installer.Common.Services.FileSystem;
using Dratavo.IoT.Installer.Common.ThirdparrtyApi;
using Dratavo.IoT.Installer.Common.UI.Binding;
using Dratavo.IoT.Installer.Common.UserInteraction;
using Dratavo.IoT.LoggingService.Models;
using Dratavo.IoT.ManagementServer.Client.Api;
using Dratavo.IoT.ManagementServer.Client.Api.Cluster;
using Dratavo.IoT.ManagementServer.Client.Api.CrashReport;
using Dratavo.IoT.ManagementServer.Client.Api.EnrollmentKey;
using Dratavo.IoT.ManagementServer.Client.Api.Scep;
using Dratavo.IoT.ManagementServer.Client.Api.Server;
using Dratavo.IoT.ManagementServer.Client.ApiClients;
using Dratavo.IoT.ManagementServer.Client.Data.Certificates;
using Dratavo.IoT.ManagementServer.Client.Data.CrashReports;
using Dratavo.IoT.ManagementServer.Client.Data.EnrollmentKey;
using Dratavo.IoT.ManagementServer.Client.Data.Scep;
using Dratavo.IoT.ManagementServer.Client.Data.Server;
using Dratavo.IoT.ManagementServer.CrashReports;

namespace Dratavo.IoT.Installer.Common
{
    public partial class Installer
    {
        /// <summary>
        /// Removes the components selected in configurations, along with their databases, firewall
        /// rules, files, certificates and bindings. It deletes the whole install directory only
        /// when nothing else stays installed.
        /// </summary>
        private void PerformUninstall()
        {
            Log.Debug("Starting UnInstall of Connect Services");
            // Captured once, before anything is stopped. Both the force-kill step and the check
            // for remaining services use this list as it was at the start.
            var installedServices = WMIServiceHelper.GetServiceInfo("SOTICONNECT");

            // In this flow the Install flag marks a component for removal. Only these keys decide
            // which databases are deleted below.
            var servicesToRemoveConfigs = configurations.ServiceConfigs.Where(kvp => kvp.Value.Install).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            var servicesToRemoveNames = servicesToRemoveConfigs.Keys.Select(x => x.ToString()).ToList();

            // Include all simulators in a service remove list, because simulators with same version isn't installed when user uninstall DRATAVO Connect.
            // Simulator with different version can be installed we check which is installed and which isn't in "Stop installed services" action.
            // In the case if simulator is installed with different version, we should align config file rollback as it was before uninstall.
            servicesToRemoveNames.AddRange(WMIServiceHelper.GetServiceInfo("SOTICONNECTSIM")
                .Select(s => s.ServiceName)
                .Where(s => !configurations.ServiceConfigs.Values.Select(s => s.ServiceName).Contains(s))
                .ToList());

            // Only services that both exist in WMI and are named in the remove list are
            // uninstalled. Selected names with no installed service are ignored here.
            var servicesToRemove = installedServices.Where(x => servicesToRemoveNames.Contains(x.ServiceName)).ToList();

            // Because && binds tighter than ||, this is (admin utility installed and not selected)
            // or (some installed service is not being removed). For example, with services A and B
            // installed and only A selected, B makes the value true, so program files are pruned
            // rather than deleted wholesale.
            bool isAdminUtilityRemainedAfterUninstall = AdminUtilityHelper.IsAdminUtilityInstalled(configurations) && !configurations.ServiceConfigs[ServiceNamesEnum.DratavoConnectAdmin].Install
                || installedServices.Any(x => !servicesToRemoveNames.Contains(x.ServiceName));

            userInteractor.RunLogicInteractWithUserIfRequired("Stop Services", () =>
            {
                StopAllServices();
                // Runs after the normal stop, over every service found at the start, not just
                // those being removed.
                ForceKillMisbehavingServices(installedServices);
            });

            // Services must already be stopped here, which is why this comes after the
            // user-interaction block above.
            UninstallServices_ExternalInstallUtil(servicesToRemove, StatusUpdate);

            CloseFireWall(servicesToRemoveNames);

            // DbServiceMap is keyed by database with the owning service as value. Databases are
            // picked whose service is being removed and passed by key.
            var dbServicesToDelete = ConnectDbs.DbServiceMap.Where(kvp => servicesToRemoveConfigs.Keys.Contains(kvp.Value)).Select(kvp => kvp.Key).ToArray();

            // The two out values are used only in the full-cleanup branch below, where they are
            // handed to the ProgramData cleanup.
            DeleteSQLDatabases(configurations: configurations, dbServices: dbServicesToDelete, dbMasterLogDelete: false, statusUpdate: StatusUpdate, out var statusProgramDataDeleted,
                out var messageProgramDataError, installerStatus);

            if (isAdminUtilityRemainedAfterUninstall)
            {
                // Starts from every previously installed component and drops those being removed.
                // The result is the set whose program files must survive.
                var programFilesServicesToSkipFromDelete = new HashSet<ServiceNamesEnum>(previouslyInstalledComponents);
                programFilesServicesToSkipFromDelete.RemoveWhere(x => servicesToRemoveConfigs.ContainsKey(x));

                DeleteRedundantProgramFiles(programFilesServicesToSkipFromDelete);
                DeleteRedundantProgramData();
            }
            else
            {
                // Clean up program files
                DeleteDirectory(configurations.InstallDir);

                //Clean up Programdata
                CleanupProgramDataDirectory(statusProgramDataDeleted, messageProgramDataError);
            }

            // Certificate removal runs in both branches, after files and databases are gone.
            RemoveCertsFromStoreAndBindings();
            StartInstalledServices();

            Log.Debug("Finished UnInstall of Connect Services");
        }

        /// <summary>
        /// Services are stopped first so the clone archive is built from files that running
        /// services are not changing. On success the archive path is published through
        /// installerStatus. Failures are logged and rethrown.
        /// </summary>
        private async Task PerformCreatingClonePackageAsync()
        {
            Log.Information("Stopping services...");
            StopAllServices();

            try
            {
                // The null-forgiving operator means cloneService must be assigned before this mode
                // is run; otherwise Value throws NullReferenceException.
                var filePath = await cloneService!.Value.CreateCloneAsync(configurations, StatusUpdate);
                installerStatus.UpdateProperties(EnumInstallationStatus.CloneArchiveCreated, filePath);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception creating clone archive");
                throw;
            }
        }

        /// <summary>
        /// Needs a clonePackage that was already extracted, and fails fast without it. Unlike
        /// creation, it passes that package to UpdateCloneAsync. On success it reports the same
        /// CloneArchiveCreated status as creation.
        /// </summary>
        private async Task PerformUpdatingClonePackageAsync()
        {
            if (clonePackage == null)
            {
                throw new InvalidOperationException("Missing extracted clone package");
            }

            Log.Information("Stopping services...");
            StopAllServices();

            try
            {
                var filePath = await cloneService!.Value.UpdateCloneAsync(configurations, clonePackage);
                installerStatus.UpdateProperties(EnumInstallationStatus.CloneArchiveCreated, filePath);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception creating clone archive");
                throw;
            }
        }

        /// <summary>
        /// Restores the components, SQL databases and ProgramData that the clone package holds for
        /// the selected machine, then reinstalls and reconfigures them. Any failure triggers the
        /// fresh-install rollback and is rethrown.
        /// </summary>
        private async Task PerformRestoreAsync()
        {
            if (clonePackage == null)
            {
                throw new InvalidOperationException("Missing extracted clone package");
            }

            Log.Information("Restoring Connect installation from backup...");

            var cloneContext = clonePackage.Context;
            // Set before any action is taken from actionFactory, such as the config-override check
            // further down, so those actions match the clone's product version.
            actionFactory.SetCompatibilityVersion(cloneContext.CommonProductVersion);
            // An empty list skips both program-file and program-data restoration, so a restore can
            // be SQL-only.
            var componentsToInstall = cloneContext.GetComponentsByMachineName(configurations.SelectedInstanceToRestore).ToList();

            var shouldRestoreSql = cloneContext.IsRestoringSqlBackups(configurations.SelectedInstanceToRestore);
            var rollback = new RollbackConfig();

            try
            {
                if (componentsToInstall.Count > 0)
                {
                    userInteractor.RunLogicInteractWithUserIfRequired("Restore Program Files", () => cloneService!.Value.RestoreProgramFilesFromBackup(configurations, cloneContext, componentsToInstall));
                }

                if (shouldRestoreSql)
                {
                    // Existing databases are cleaned up before the backups are restored, in that
                    // order.
                    await cloneService!.Value.CleanupExistingDbsForRestoreAsync(configurations, cloneContext);
                    await cloneService!.Value.RestoreSqlServerFromBackupAsync(configurations, cloneContext);
                }

                if (componentsToInstall.Count > 0)
                {
                    StatusUpdate("Restoring Program Data from backup. This can take a few minutes...", NotificationTypeId.Information);
                    // Taken before the copy because the temporary backup location depends on the
                    // selected instance.
                    var backupProgramDataPath = cloneContext.GetTempPathProgramData(configurations.SelectedInstanceToRestore);

                    userInteractor.RunLogicInteractWithUserIfRequired("Restore Program Data", () =>
                    {
                        // When user want to skip logs, then just add filter while copying program data contents
                        Func<string, bool>? copyPredicateCallback = configurations.CloneSkipLogs ? ClonePackage.PredicateIgnoreLogs : null;
                        FileSystem.CopyDirectoryContents(backupProgramDataPath, Paths.GetPathConnect(), true, copyPredicateCallback);
                    });

                    // Enum.Parse throws ArgumentException if a clone entry's ServiceName is not a
                    // ServiceNamesEnum name, which sends the restore into rollback.
                    var componentsToInstallServiceId = componentsToInstall.Select(x => Enum.Parse<ServiceNamesEnum>(x.ServiceName)).ToList();
                    InstallSelectedServices_ExternalInstallUtil(configurations, componentsToInstallServiceId, true, StatusUpdate, cloneContext.CommonProductVersion);
                    cloneService!.Value.RestoreFirewallFromBackup(configurations, cloneContext);

                    // Queried again after installation, so the freshly installed services are
                    // included when their encryption keys are reused.
                    var serviceDescriptions = WMIServiceHelper.GetServiceInfo("SOTICONNECT");
                    ReuseEncryptionKeysForRestore(serviceDescriptions, cloneContext);

                    ConfigureCertificatesAndPorts(cloneContext.CommonProductVersion);

                    StatusUpdate("Applying configurations...", NotificationTypeId.Information);
                    SetDatabasePasswordInServiceConfigs();
                    // Runs before the app settings are overridden below, so it sees the restored
                    // configuration.
                    actionFactory.GetCheckConfigOverridesBeforeRestoreAction().CheckConfigOverridesBeforeRestore(configurations);
                    OverrideAppSettingsForRestore(cloneContext.CommonProductVersion);

                    // Application configs are written to the database first, then certificates,
                    // then the management-server info.
                    AddOrUpdateApplicationConfigsInDb(cloneContext.CommonProductVersion);
                    await AddCertificatesToDbAsync();
                    await cloneService!.Value.UpdateMsInfoInDbAfterRestoreAsync(configurations, cloneContext);
                }

                // Do not ever move this line into a finally statement without changing code!
                // The rollback is executing also when the installation is finished and the code sequence reach the finally block.
                CleanUpRollback(rollback);
            }
            catch (Exception ex)
            {
                // The exception is attached to the rollback record before anything else, then the
                // status switches to Rollback. shouldRestoreSql tells the rollback whether
                // databases were touched. The rethrow means services are not started below.
                rollback.Exception = ex;
                Log.Error(ex, "Restore failed");

                installerStatus.UpdateProperties(EnumInstallationStatus.Rollback, ex.Message);
                PerformFreshInstallRollback(shouldRestoreSql);
                StatusUpdate("Rollback complete", NotificationTypeId.Information);
                throw;
            }

            // Reached only on success; services stay stopped after a failed restore.
            userInteractor.RunLogicInteractWithUserIfRequired("Start services", StartInstalledServices);
            StatusUpdate("Restore Finished...", NotificationTypeId.Information);
        }

        /// <summary>
        /// Portable-install update of exactly one PA component: stop, uninstall, re-extract,
        /// reinstall and restart it. Rollback steps are recorded as it goes. Exceptions propagate
        /// to the caller, which performs the rollback.
        /// </summary>
        private async Task UpdateSinglePAAsync(Dictionary<ServiceNamesEnum, ServiceConfig> servicesToUpdateConfigs, RollbackConfig rollback)
        {
            // Validation throws before any service is touched, so a rejected selection changes
            // nothing.
            ValidatePortableInstallForPA(servicesToUpdateConfigs);

            var servicesToUpdateNames = servicesToUpdateConfigs.Keys.Select(x => x.ToString()).ToList();
            var serviceToUpdate = servicesToUpdateConfigs.FirstOrDefault();

            var installedServices = WMIServiceHelper.GetServiceInfo("SOTICONNECT");
            var servicesToUpdateServiceDescriptions = installedServices.Where(x => servicesToUpdateNames.Contains(x.ServiceName)).ToList();

            var dratavoConnectServicesToStop = GetConnectServices()
                .Where(service => servicesToUpdateNames.Contains(service.ServiceName));

            // Recorded before stopping, so a failure during the stop still leads to restarting the
            // services.
            rollback.AddStep(RollbackSteps.StartServicesBack);
            if (configurations.StartupDelaySeconds > 0)
            {
                // The setting is in seconds; for example 5 gives Task.Delay(5000).
                await Task.Delay(1000 * configurations.StartupDelaySeconds);
            }

            try
            {
                StopServices(dratavoConnectServicesToStop);
            }
            catch
            {
                Log.Warning("Could not stop service the usual way. Initiating force kill");

                // Only the services selected for update are force-killed. If killing also fails,
                // the update is cancelled with the first selected name in the message.
                var isKilled = ForceKillMisbehavingServices(servicesToUpdateServiceDescriptions);
                if (!isKilled)
                {
                    throw new OperationCanceledException("Could not stop service " + servicesToUpdateNames.First());
                }
            }

            rollback.AddStep(RollbackSteps.InstallServicesBack);
            // A one-element collection: only the updated PA is listed for reinstallation on
            // rollback.
            rollback.InstalledSericesInfo = [serviceToUpdate.Key];
            UninstallServices_ExternalInstallUtil(servicesToUpdateServiceDescriptions, StatusUpdate);

            // Reads from the previous app settings of the installed services. It comes after
            // uninstalling and before the PA files are extracted below.
            GetAndStoreFromPreviousAppSettings(installedServices);

            // Takes the text before the first backslash of AppSettingsCopyPath; for example
            // "X\\appsettings.json" gives "X".
            var paName = serviceToUpdate.Value.AppSettingsCopyPath.Split("\\")[0];
            ExtractPaProgramFiles(configurations.InstallDir, paName, rollback, "_BACKUP");


            await ExecuteCommonCodeForUpdateFlow(servicesToUpdateConfigs.Keys);
            InstallSelectedServices_ExternalInstallUtil(configurations, servicesToUpdateConfigs.Keys, true, StatusUpdate);

            StoreProductInformationLocallyForComponent(serviceToUpdate.Value.AppSettingsDestinationPath);

            // After this component's information is stored, the information is synced across all
            // PAs.
            await SyncProductInformationLocallyForAllPasAsync();

            StartServicesSelectivelyUpdated(servicesToUpdateNames);

            // Reached only on success. The caller's catch handles any exception thrown earlier.
            CleanUpRollback(rollback);
            Log.Debug("Finished Update of Connect Services");
        }

        /// <summary>
        /// Rejects more than one selected component, then rejects a component that is not in
        /// PAsList.
        /// </summary>
        private void ValidatePortableInstallForPA(Dictionary<ServiceNamesEnum, ServiceConfig> servicesToUpdateConfigs)
        {
            if (servicesToUpdateConfigs.Count > 1)
            {
                throw new Exception("Can not select more than 1 component for Portable install");
            }

            var serviceToUpdate = servicesToUpdateConfigs.FirstOrDefault();
            if (!PAsList.Contains(serviceToUpdate.Key))
            {
                throw new Exception("Only PAs are allowed for Portable install");
            }
        }

        /// <summary>
        /// Full update flow: stop and uninstall the selected services, back up and migrate the
        /// databases, extract new binaries, then reinstall and restart. Failures up to the binary
        /// extraction are rolled back and swallowed, so the method returns without throwing.
        /// </summary>
        private async Task PerformUpdateAsync()
        {
            // Each run gets its own temp folder; the "N" format gives 32 hex digits without
            // hyphens.
            var rollback = new RollbackConfig
            {
                TempFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))
            };

            Log.Debug("Starting Update of Connect Services");

            // Checked before anything is stopped, so an invalid cluster scenario aborts the update
            // with no changes.
            if (configurations.MsUpdateScenario == MsUpdateScenario.Invalid)
            {
                throw new Exception("Cannot update this Failover instance to a version different from the cluster");
            }

            await MsClusterizationHelpers.DefineClusterMaintenanceTimeIfRequiredAsync(configurations).ConfigureAwait(false);

            var servicesToUpdateConfigs = configurations.ServiceConfigs.Where(kvp => kvp.Value.Install).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            var servicesToUpdateNames = servicesToUpdateConfigs.Keys.Select(x => x.ToString()).ToList();
            var servicesToUpdateIsAsService = servicesToUpdateConfigs.Where(x => x.Value.InstallAsService).Select(x => x.Value.ServiceName).ToList();

            var installedServices = WMIServiceHelper.GetServiceInfo("SOTICONNECT");
            var servicesToUpdateServiceDescriptions = installedServices.Where(x => servicesToUpdateNames.Contains(x.ServiceName)).ToList();

            // Holds the selected names that do have an installed service.
            var servicesNotInstalled = servicesToUpdateNames.Where(x => installedServices.Select(x => x.ServiceName).Contains(x)).ToHashSet();
            // Example: if services A and B are selected to install as services and only A is
            // installed, this yields [B] and the update is refused with "B" in the message.
            var servicesDifferentAmount =
                servicesToUpdateIsAsService.Select(x => x)
                    .Except(servicesNotInstalled)
                    .ToList();

            if (servicesDifferentAmount.Count > 0)
            {
                throw new Exception("Some services are selected for UPDATE but are not currently installed: " + string.Join(", ", servicesDifferentAmount));
            }

            // The portable path handles its own rollback and returns, so none of the standard flow
            // below runs. RollbackAndExit is followed by return, not a rethrow.
            if (configurations.IsPortableInstall)
            {
                try
                {
                    Log.Debug("Portable installation is triggered");
                    await UpdateSinglePAAsync(servicesToUpdateConfigs, rollback);
                    return;
                }
                catch (Exception ex)
                {
                    await RollbackAndExit(rollback, ex).ConfigureAwait(false);
                    return;
                }
            }

            // Simulators are installed as a second step
            var simulatorsToKeep = WMIServiceHelper.GetServiceInfo("SOTICONNECTSIM")
                .Where(s => servicesToUpdateNames.Contains(s.ServiceName))
                .ToList();

            // Enum.Parse throws if a matching simulator's service name is not a ServiceNamesEnum
            // member.
            var alreadyInstalledSimulatorIds = simulatorsToKeep.Select(s => (ServiceNamesEnum)Enum.Parse(typeof(ServiceNamesEnum), s.ServiceName));
            // servicesToKeep is reinstalled at the end. In UpdateConfig mode it is also spared
            // from the pre-cleanup.
            var servicesToKeep = previouslyInstalledComponents.Except(alreadyInstalledSimulatorIds);

            try
            {
                //------------------- STOP and UNINSTALL from here--------------//
                rollback.AddStep(RollbackSteps.StartServicesBack);
                // The StartServicesBack step is recorded before this stop, so a failure while
                // stopping still leads to restarting services.
                userInteractor.RunLogicInteractWithUserIfRequired("Stop services", StopInstalledServices);

                rollback.InstalledSericesInfo = previouslyInstalledComponents;
                rollback.AddStep(RollbackSteps.InstallServicesBack);
                // Selected services and matching simulators are both uninstalled. Only the
                // selected ones appear in the earlier installed-service check.
                UninstallServices_ExternalInstallUtil(servicesToUpdateServiceDescriptions, StatusUpdate);
                UninstallServices_ExternalInstallUtil(simulatorsToKeep, StatusUpdate);

                //------------------ UPDATE ------------------------------------//
                if (configurations.MsUpdateScenario != MsUpdateScenario.ClusterFailoverMsUpdate)
                {
                    // RestoreDatabase is recorded only after the backup returns, so a failure
                    // inside the backup leaves no database-restore step recorded.
                    ExecuteSQLDBBackup();
                    rollback.AddStep(RollbackSteps.RestoreDatabase);

                    await DisableMsFailoverInstancesIfNeededAsync().ConfigureAwait(false);

                    rollback.AddStep(RollbackSteps.CleanTmpFolder);
                    // CleanTmpFolder is recorded before extraction, so a partially filled temp
                    // folder is covered.
                    userInteractor.RunLogicInteractWithUserIfRequired("Extract binaries into temporary folder", () => ExtractNewProgramFilesIntoTempFolder(rollback.TempFolder));

                    VerifyAppSettingsCopyPathsInTempProgramFiles(rollback.TempFolder);
                    // Points the database project at the temp folder, which the migrations on the
                    // next calls read from.
                    UpdateDBProjectConfigForTemporaryRollbackLocation(rollback.TempFolder);

                    await ConfigurePartitionsForLoggingServiceDbIfRequiredAsync().ConfigureAwait(false);

                    // A failed migration script does not abort the update. It only sets the
                    // DtdMigrationFailed status and the flow continues.
                    var isInstallDatabaseScriptSucceed = ExecuteSQLDBMigrations(rollback.TempFolder, isStandardUpdate: true);

                    if (!isInstallDatabaseScriptSucceed)
                    {
                        installerStatus.UpdateProperties(EnumInstallationStatus.DtdMigrationFailed, "Dtd Migration Failed");
                    }

                    SetDBProperties();

                    await UploadDtdPackageToDatabaseAsync(rollback.TempFolder).ConfigureAwait(false);
                }
                else
                {
                    // The cluster-failover scenario skips backup and migrations and takes the DTD
                    // package already stored in the database.
                    await DownloadDtdPackageFromDatabaseAsync().ConfigureAwait(false);
                }

                await MoveLoggingServiceLogLevelIntoDbAsync().ConfigureAwait(false);

                userInteractor.RunLogicInteractWithUserIfRequired("Migrate certificates to ProgramData", MigrateCertificatesFromProgramFilesToProgramData);
                GetAndStoreFromPreviousAppSettings(installedServices);
                GetAndUpdateRetainedDataConfigFromPreviousAppSettingsSimulators();

                DecryptAndVerifyRootCertificateForMsFailoverInstance();

                DeleteDirectory(rollback.TempFolder);

                GetCurrentlyInstalledMsProductVersionFromDb();


                // In UpdateVersion mode the empty collection keeps nothing, so every running
                // component is removed before extraction. Any other setup mode throws and is
                // rolled back.
                var servicesToKeepOnPreCleanup = configurations.SetupMethod switch
                {
                    // remove running components only in a full update mode, as the default setup
                    InstallMode.UpdateVersion => [],
                    InstallMode.UpdateConfig => servicesToKeep,
                    _ => throw new Exception($"Not supported setup mode for the update flow: {configurations.SetupMethod}")
                };

                userInteractor.RunLogicInteractWithUserIfRequired("Extract binaries", () => ExtractNewProgramFiles(rollback.TempFolder, servicesToKeepOnPreCleanup));
            }
            catch (Exception ex)
            {
                // Rollback covers only failures inside this try block. The update then returns
                // normally without rethrowing.
                await RollbackAndExit(rollback, ex).ConfigureAwait(false);
                return;
            }

            // From here on no rollback is available. Exceptions in the reinstall steps below
            // propagate to the caller unchanged.
            CleanUpRollback(rollback);

            // ------------- RETAINED DATA ----------//
            await ExecuteCommonCodeForUpdateFlow(servicesToUpdateConfigs.Keys);

            // ------------- Add Latest Portable Installer To Db ----------//
            await AddLatestPortableInstallerToDbAsync();
            // Product information is stored locally after the portable installer has been added to
            // the database.
            StoreProductInformationLocally();

            //------------------ REINSTALL ------------------------------------//
            await AddCertificatesToDbAsync();
            AddOrFetchFrontEndClientID();

            // Users are logged out before the services are reinstalled and started again.
            await LogoutAllUsersAsync();
            // Reinstalls servicesToKeep, the previously installed components minus the simulators
            // found earlier, rather than only the selected ones.
            InstallSelectedServices_ExternalInstallUtil(configurations, servicesToKeep, true, StatusUpdate);

            DeleteSimulatorProgramData();
            // Starting services is the last step; it runs only if every earlier step succeeded.
            userInteractor.RunLogicInteractWithUserIfRequired("Start services", StartInstalledServices);

            Log.Debug("Finished Update of Connect Services");
        }
    }
}
