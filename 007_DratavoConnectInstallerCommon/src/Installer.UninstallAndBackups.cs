/*
 * Drives four installer flows over shared installer state: uninstalling the selected Connect
 * services, creating or updating a clone archive, restoring an installation from an extracted
 * clone package, and updating one portable PA in place. Uninstall works out which services to
 * remove, stops and uninstalls them, closes their firewall entries and deletes their databases,
 * then cleans either just their folders or the whole install, depending on whether anything else
 * stays installed. Restore and the PA update record rollback information and run it when a step
 * throws. The clone and restore flows need `clonePackage` to be set beforehand, and progress is
 * reported through `StatusUpdate` and `installerStatus`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BlushingPenguin.JsonPath;
using Newtonsoft.Json;
using Serilog;
using Dratavo.Connect.Installer.Common.UserInteraction;
using Dratavo.Connect.Installer.Common.Actions;
using Dratavo.Connect.Common;
using Dratavo.Connect.Installer.Common.Services.Cloning;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Common.HostAccess;
using Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Installer.Common.Configuration;

namespace Dratavo.Connect.Installer.Common
{
    public partial class Installer
    {
        #region PrivateMethods (Driving Functions)

        /// <summary>
        /// This function performs the how-to-uninstall-the-services-logic
        /// </summary>
        /// <exception cref="ArgumentException"></exception>
        private void PerformUninstall()
        {
            Log.Debug("Starting UnInstall of Connect Services");

            // Given the INI only includes UI elements (tickers in a checkbox) and not target VERSION,
            // as a method to take across versions, we take the approach where we only (un)install
            // what is specified in the current selection in INI.

            // Get Currently Installed Services
            var installedServices = serviceInstaller.GetServiceInfo("SOTICONNECT");

            // Build service to remove dictionary.
            var servicesToRemoveConfigs = configurations.ServiceConfigs.Where(kvp => kvp.Value.Install)
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

            // Build service name to remove list.
            var servicesToRemoveNames = servicesToRemoveConfigs.Keys.Select(x => x.ToString()).ToList();

            // A second service query adds any service name it returns that matches no configured
            // ServiceName. These extra names are still matched below only against the services
            // returned by the first query.
            var serviceNamesToUninstall = serviceInstaller.GetServiceInfo("SOTICONNECTSIM");
            var serviceNames = serviceNamesToUninstall.Select(s => s.ServiceName);
            var configNames = configurations.ServiceConfigs.Values.Select(s => s.ServiceName);
            var extraServicesToUninstall = serviceNames.Where( s => !configNames.Contains(s)).ToList();
            servicesToRemoveNames.AddRange(extraServicesToUninstall);

            // Filter to Uninstall List.
            var allInstalledServicesToRemove = installedServices.Where(x => servicesToRemoveNames.Contains(x.ServiceName))
                .ToList();

            // True when the admin utility is installed but not selected, or when some installed
            // service is not on the removal list. For example, if A and B are installed and only A
            // is selected, B remains, so only A's folders are cleaned rather than the whole
            // install directory.
            var anotherComponentRemainsInstalled = (AdminUtilityHelper.IsAdminUtilityInstalled(configurations, serviceInstaller) &&
                !configurations.ServiceConfigs[ServiceNamesEnum.SOTICONNECTADMINUTILITY].Install) ||
                    installedServices.Any(x => !servicesToRemoveNames.Contains(x.ServiceName));

            // Stop the services from serviceNames and Update the progressbar
            userInteractor.RunLogicInteractWithUserIfRequired("Stop Services", () =>
            {
                // Deprecated components should always be removed on uninstall even if their config state changed from install to uninstall
                var deprecatedAndToRemoveServices = DeprecatedComponents.Except(servicesToRemoveConfigs.Keys)
                    .Select(x => x.ToString()).ToArray();
                // The same array of deprecated components that were not selected goes to both the
                // graceful stop and the force-kill, so the two steps act on one consistent set.
                StopAllServices(deprecatedAndToRemoveServices);
                // The force-kill runs against the service list captured before the stop, so
                // services that did not stop cleanly are still reached.
                ForceKillMisbehavingServices(installedServices, deprecatedAndToRemoveServices);
            });

            // Install utility can uninstall multiple services but only one for each request
            UninstallServices_ExternalInstallUtil(serviceInstaller, allInstalledServicesToRemove, StatusUpdate, false);

            // Remove Service from Firewall Exception.
            CloseFireWall(servicesToRemoveNames) ;

            // Database deletion.
            var selectedServiceDatabases = ConnectDbs.DbServiceMap.Where(kvp => servicesToRemoveConfigs.Keys.Contains(kvp.Value))
                .Select(kvp => kvp.Key).ToArray();

            // The backup flag and root backup path returned here are used only in the full-cleanup
            // branch below, where the ProgramData folder is renamed and moved.
            DeleteSQLDatabases(configurations, selectedServiceDatabases, false, StatusUpdate, out bool isAnyBackupFinished, out string? rootBackupPath, installerStatus);

            // Removing the whole install directory is allowed only when nothing else remains
            // installed. Otherwise, only the folders of the removed components are cleaned.
            if (anotherComponentRemainsInstalled)
            {
                // Clean all folders of the removed components and related logs
                var notUninstalledComponents = previouslyInstalledComponents.ToHashSet();
                // What is left is the set of components that stay installed. For example,
                // previously {A, B, C} with B removed gives {A, C}.
                notUninstalledComponents.RemoveWhere(x => servicesToRemoveConfigs.ContainsKey(x));
                DeleteRedundantProgramFiles(notUninstalledComponents, null);
                DeleteRedundantProgramData();
            }
            else
            {
                // Clean ProgramFiles
                DeleteDirectory(configurations.InstallDir);

                // Rename and move ProgramData folder
                CleanupProgramDataDirectory(isAnyBackupFinished, rootBackupPath);
                // Cleanup Logs
                CleanupLogsDirectory();
            }

            // Delete certificates from store and bindings
            RemoveCertsFromStoreAndBindings();

            // Deprecated component names are passed in when services are restarted at the end of
            // the uninstall.
            StartInstalledServices(DeprecatedComponentsNames);
            Log.Debug("Finished UnInstall of Connect Services");
        }

        /// <summary>
        /// All services are stopped before the archive is built, and they are not restarted here.
        /// The path returned by the clone service is recorded as the CloneArchiveCreated status,
        /// and failures are logged and rethrown to the caller.
        /// </summary>
        private async Task PerformCreatingClonePackageAsync()
        {
            Log.Information("Stopping services...");
            StopAllServices();
            try
            {
                string archivePath = await cloneService.Value.CreateCloneAsync(configurations, StatusUpdate);

                installerStatus.UpdateProperties(EnumInstallationStatus.CloneArchiveCreated, archivePath);
            }
            catch (Exception e)
            {
                Log.Error(e, "Exception creating clone archive");
                throw;
            }

        }

        /// <summary>
        /// Unlike creation, an update needs the extracted clone package, and it throws before any
        /// service is stopped if the package is absent. A successful update reports the same
        /// CloneArchiveCreated status with the new archive path.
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
                string archivePath = await cloneService.Value.UpdateCloneAsync(configurations, clonePackage);
                installerStatus.UpdateProperties(EnumInstallationStatus.CloneArchiveCreated, archivePath);
            }
            catch (Exception e)
            {
                Log.Error(e, "Exception creating clone archive");
                throw;
            }
        }

        /// <summary>
        /// Restores the selected instance from the clone package in a fixed order: program files,
        /// SQL databases, program data, service installation, firewall, encryption keys,
        /// certificates, then configuration and database updates. Any exception triggers a
        /// fresh-install rollback before it is rethrown, and services start only after every step
        /// has succeeded.
        /// </summary>
        private async Task PerformRestoreAsync()
        {
            if (clonePackage == null)
            {
                throw new InvalidOperationException("Missing extracted clone package");
            }

            Log.Information("Restoring Connect installation from backup...");

            var context = clonePackage.Context;
            // The compatibility version is set before any action is taken from the factory, such
            // as the config-override check further down, so those actions match the backed-up
            // product version.
            actionFactory.SetCompatibilityVersion(context.CommonProductVersion);
            var componentsToInstall = context.GetComponentsByMachineName(configurations.SelectedInstanceToRestore).ToList();
            bool shouldRestoreSql = context.IsRestoringSqlBackups(configurations.SelectedInstanceToRestore);

            var rollback = new RollbackConfig();

            try
            {
                if (componentsToInstall.Count > 0)
                {
                    userInteractor.RunLogicInteractWithUserIfRequired("Restore Program Files", () => cloneService.Value.RestoreProgramFilesFromBackup(configurations, context, componentsToInstall));
                }

                // Existing databases are cleaned up before the backups are restored, and SQL is
                // restored even when no components are selected for this machine.
                if (shouldRestoreSql)
                {
                    await cloneService.Value.CleanupExistingDbsForRestoreAsync(configurations, context);
                    await cloneService.Value.RestoreSqlServerFromBackupAsync(configurations, context);
                }

                if (componentsToInstall.Count > 0)
                {
                    StatusUpdate("Restoring Program Data from backup. This can take a few minutes...", NotificationTypeId.Information);

                    string backupProgramDataPath = context.GetTempPathProgramData(configurations.SelectedInstanceToRestore);

                    userInteractor.RunLogicInteractWithUserIfRequired("Restore Program Data", () =>
                    {
                        // When CloneSkipLogs is set, the log-ignoring predicate filters the copy.
                        // A null filter copies everything.
                        var filter = configurations.CloneSkipLogs ? (Func<string, bool>)ClonePackage.PredicateIgnoreLogs : null;

                        FileSystem.CopyDirectoryContents(backupProgramDataPath, Paths.GetPathConnect(),
                            recursive: true, filter);
                    });


                    // Enum.Parse throws if a backed-up ServiceName has no matching enum member.
                    // That exception lands in the catch below and triggers rollback.
                    var newComponentsToInstall = componentsToInstall.Select(x => Enum.Parse<ServiceNamesEnum>(x.ServiceName));

                    InstallSelectedServices_ExternalInstallUtil(configurations, serviceInstaller, newComponentsToInstall, true, StatusUpdate, context.CommonProductVersion);

                    cloneService.Value.RestoreFirewallFromBackup(configurations, context);
                    
                    // The services are queried after installation so that key reuse sees the newly
                    // installed services.
                    var connectServices = serviceInstaller.GetServiceInfo("SOTICONNECT");
                    ReuseEncryptionKeysForRestore(connectServices, context);

                    ConfigureCertificatesAndPorts(context.CommonProductVersion);

                    StatusUpdate("Applying configurations...", NotificationTypeId.Information);
                    
                    // The sensitive configuration is filled in first, then overrides are checked,
                    // then app settings are overridden, and only then are configs and certificates
                    // written to the database.
                    SetSensitiveConfigInServiceConfigs();

                    actionFactory.GetCheckConfigOverridesBeforeRestoreAction().CheckConfigOverridesBeforeRestore(configurations);

                    OverrideAppSettingsForRestore(context.CommonProductVersion);
                    
                    AddOrUpdateApplicationConfigsInDb(context.CommonProductVersion);

                    await AddCertificatesToDbAsync();

                    await cloneService.Value.UpdateMsInfoInDbAfterRestoreAsync(configurations, context);
                }

                CleanUpRollback(rollback);
            }
            catch (Exception ex)
            {
                // Only the exception is recorded here, because this method adds no rollback steps.
                // SQL rollback depends on whether SQL restore was attempted.
                rollback.Exception = ex;
                Log.Error(ex, "Restore failed");
                installerStatus.UpdateProperties(EnumInstallationStatus.Rollback, ex.Message);
                PerformFreshInstallRollback(shouldRestoreSql);
                StatusUpdate("Rollback complete", NotificationTypeId.Information);
                throw;
            }

            // Services start only on success, because the catch above always rethrows.
            userInteractor.RunLogicInteractWithUserIfRequired("Start services", () =>
            {
                StartInstalledServices();
            });

            StatusUpdate("Restore Finished...", NotificationTypeId.Information);
        }

        /// <summary>
        /// Updates exactly one PA: it stops and uninstalls the PA, moves the old program data,
        /// extracts new program files, reinstalls the PA and starts it again. Rollback steps are
        /// registered just before each destructive step, so a failure restarts or reinstalls the
        /// service as needed.
        /// </summary>
        private async Task UpdateSinglePAAsync(Dictionary<ServiceNamesEnum, ServiceConfig> servicesToUpdateConfigs, RollbackConfig rollback)
        {
            ValidatePortableInstallForPA(servicesToUpdateConfigs);

            var servicesToUpdateNames = servicesToUpdateConfigs.Keys.Select(x => x.ToString()).ToList();
            var serviceToUpdate = servicesToUpdateConfigs.FirstOrDefault();
            var installedServices = serviceInstaller.GetServiceInfo("SOTICONNECT");
            var servicesToUpdateServiceDescriptions = installedServices.Where(x => servicesToUpdateNames.Contains(x.ServiceName)).ToList();

            // Stop the installed Connect services which are needed to be updated.
            var dratavoConnectServicesToStop = GetConnectServices().Where(service => servicesToUpdateNames.Contains(service.ServiceName));

            // This step is registered before the services are stopped, so a failure from here on
            // brings them back up.
            rollback.AddStep(RollbackSteps.StartServicesBack);

            // The configured delay is in seconds. For example, 5 gives Task.Delay(5000)
            // milliseconds.
            if (configurations.StartupDelaySeconds > 0)
            {
                await Task.Delay(1000 * configurations.StartupDelaySeconds);
            }

            try
            {
                // If the normal stop throws, a force-kill is tried on the captured descriptions.
                // Only if that also fails is the update cancelled, naming the first service.
                StopServices(dratavoConnectServicesToStop);
            }
            catch
            {
                Log.Warning("Could not stop service the usual way. Initiating force kill");
                if (!ForceKillMisbehavingServices(servicesToUpdateServiceDescriptions))
                {
                    throw new OperationCanceledException($"Could not stop service {servicesToUpdateNames.First()}");
                }
            }

            // The reinstall step and its service are recorded immediately before the uninstall, so
            // rollback can reinstall the PA being removed.
            rollback.AddStep(RollbackSteps.InstallServicesBack);
            rollback.InstalledServicesInfo = new List<ServiceNamesEnum>(){serviceToUpdate.Key};
            UninstallServices_ExternalInstallUtil(serviceInstaller, servicesToUpdateServiceDescriptions, StatusUpdate, true);

            //since we are stopping one PA(updating),we need to get the AppSetting.json file from the old folder(using the older DRATAVOConnect parent directory).
            MoveOldToNewProgramDataLocationAndDeleteOldFolder();
            // Settings are read using the service list captured before the uninstall, because the
            // service itself is gone by now.
            GetAndStoreFromPreviousAppSettings(installedServices);
            // Only the first segment of the copy path is kept, split on either slash. For example,
            // "DRATAVOConnect/PA/appsettings.json" gives "DRATAVOConnect".
            var oldParentFolderPath = serviceToUpdate.Value.AppSettingsCopyPath.Split('/', '\\')[0];

            // The program files are extracted into the install directory under the old parent
            // folder, with the given suffix, and rollback information is passed along.
            ExtractPaProgramFiles(configurations.InstallDir, oldParentFolderPath, rollback, "_BACKUP");

            await ExecuteCommonCodeForUpdateFlow(servicesToUpdateConfigs.Keys);
            InstallSelectedServices_ExternalInstallUtil(configurations, serviceInstaller, servicesToUpdateConfigs.Keys, true, StatusUpdate);

            // Storing product information locally is different for PA as not like older pa's who keeps this in Appsettings.json 
            // for Connect PA we have a new seprate json file for this, so need to handle it here.
            StoreProductInformationLocallyForComponent(serviceToUpdate.Value.AppSettingsDestinationPath);
            // After the updated PA's product information is written, it is synchronised across all
            // PAs.
            await SyncProductInformationLocallyForAllPasAsync();

            // File permissions are corrected before the services start, so they run with the
            // expected ownership.
            InstallerHelper.EnsureCorrectUnixFilePermission(configurations.InstallDir, configurations.ServiceUserConfig);
            StartServicesSelectivelyUpdated(servicesToUpdateNames);

            // Reaching this point means the update succeeded, so the recorded rollback steps are
            // cleaned up.
            CleanUpRollback(rollback);
            Log.Debug("Finished Update of Connect Services");
        }

        /// <summary>
        /// More than one selected component is rejected before the first one is checked for
        /// membership in `PAsList`, so a single non-PA selection also throws.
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
        #endregion
    }
}
