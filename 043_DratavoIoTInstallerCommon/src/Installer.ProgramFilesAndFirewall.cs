/*
 * Removes, backs up and extracts installed program folders, clears program-data folders, opens or
 * closes per-service firewall ports, and prepares certificates for the installer's services.
 * Nearly every decision reads the shared configurations object: the setup method, each service's
 * Install flag and its per-service overrides. Extraction backs up an existing folder and registers
 * it with the rollback configuration before new files are written, then prunes folders of services
 * that are not kept. Deletion funnels into DeleteDirectory, which retries and logs instead of
 * throwing, so cleanup failures never stop the caller. The certificate setup writes generated key
 * material back into each service's ConfigOverrides.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Definitions;
using Dratavo.IoT.Common.Installer;
using Dratavo.IoT.Installer.Common.Configuration;
using Dratavo.IoT.Installer.Common.UserInteraction;

namespace Dratavo.IoT.Installer.Common
{
    public partial class Installer
    {
        /// <summary>
        /// Recursively deletes a directory, with up to three attempts; after the third failure it
        /// logs an error and returns without throwing.
        /// </summary>
        private void DeleteDirectory(string dir)
        {
            StatusUpdate("Removing " + dir + "...", NotificationTypeId.Information);

            for (var i = 0; i < 3; i++)
            {
                try
                {
                    // A missing directory counts as done: it is logged and then reaches the return
                    // below like a successful delete.
                    Directory.Delete(dir, true);
                    Log.Debug("Directory deleted");
                }
                catch (DirectoryNotFoundException)
                {
                    Log.Warning("Cannot delete {Dir}, it was not found.", dir);
                }
                catch (IOException exception)
                {
                    Log.Warning(exception, "Cannot delete {Dir}, possible file or folder open in another program", dir);
                    // An IOException retries at once, with no pause, so three of them in a row use
                    // up all attempts almost immediately.
                    continue;
                }
                catch (Exception exception)
                {
                    Log.Warning(exception, "Cannot delete {Dir}, will retry", dir);
                    // Any other exception waits one second before the next attempt.
                    Thread.Sleep(1000);
                    continue;
                }

                return;
            }

            Log.Error("Cannot delete {Dir}", dir);
        }

        /// <summary>
        /// Deletes everything directly inside baseDirPath except the listed paths, descending into
        /// folders that hold a protected path so that their other contents still go. baseDirPath
        /// itself is never removed. Listing failures are logged and treated as an empty list.
        /// </summary>
        private void DeleteDirectoryContentExcept(string baseDirPath, HashSet<string> exceptDirPaths)
        {
            StatusUpdate("Removing " + baseDirPath + "...", NotificationTypeId.Information);
            Log.Debug("skipping {Join} from deletion", string.Join(", ", exceptDirPaths));
            string[] dirs;
            try
            {
                dirs = Directory.GetDirectories(baseDirPath);
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to find sub directories for {BaseDirPath}", baseDirPath);
                dirs = Array.Empty<string>();
            }

            foreach (var dir in dirs)
            {
                // Both checks compare the full path strings returned by Directory.GetDirectories,
                // so exceptDirPaths must be built with the same combined form and casing.
                if (exceptDirPaths.Contains(dir)) continue;
                // When any excluded path contains this folder's path as a substring, the folder is
                // treated as an ancestor: it is cleaned recursively instead of being deleted
                // whole.
                if (exceptDirPaths.Any(x => x.Contains(dir)))
                {
                    DeleteDirectoryContentExcept(dir, exceptDirPaths);
                    continue;
                }

                DeleteDirectory(dir);
            }

            string[] files;
            try
            {
                // Files are only handled after the subfolders, and each failed delete is logged
                // and skipped, so one locked file does not stop the rest.
                files = Directory.GetFiles(baseDirPath);
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to get list of files inside {BaseDirPath}", baseDirPath);
                files = Array.Empty<string>();
            }

            foreach (var file in files)
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Failed to delete file: {BaseDirPath}", baseDirPath);
                }
            }
        }

        /// <summary>
        /// Clears the program-data folder returned by GetPathConnect, keeping the Files Store data
        /// folder when it is kept and the logging-service logs folder when DeleteLogsOnUninstall is
        /// false.
        /// </summary>
        private void CleanupProgramDataDirectory(bool removeFsStoredFiles, string fsStoredFilesLocation)
        {
            var itemsToSkipConstructed = new HashSet<string>();
            // Calling this first lets the Files Store content be wiped, or its path be added to
            // the skip set, before the broad delete runs.
            foreach (var itemToSkipFilesStore in CleanupFsStoredFilesIfRequired(removeFsStoredFiles, fsStoredFilesLocation))
            {
                itemsToSkipConstructed.Add(itemToSkipFilesStore);
            }

            if (!configurations.DeleteLogsOnUninstall)
            {
                itemsToSkipConstructed.Add(Path.Combine(LocalSettings.Paths.GetPathConnect(), ConnectLoggingServiceLogsTableName));
            }

            DeleteDirectoryContentExcept(LocalSettings.Paths.GetPathConnect(), itemsToSkipConstructed);
        }

        /// <summary>
        /// Handles the Files Store Service's stored files, but only for an uninstall in which that
        /// service's Install flag is set. It returns the path to keep when the files must be kept,
        /// and an empty array in every other case.
        /// </summary>
        private string[] CleanupFsStoredFilesIfRequired(bool removeFsStoredFiles, string fsStoredFilesLocation)
        {
            if (configurations.SetupMethod != InstallMode.Uninstall || 
                !configurations.ServiceConfigs[Dratavo.IoT.Common.Installer.ServiceNamesEnum.FilesStoreService].Install)
            {
                return Array.Empty<string>();
            }

            try
            {
                if (string.IsNullOrEmpty(fsStoredFilesLocation))
                {
                    // An empty location is raised as an error only so that it is logged by the
                    // catch below; the method then returns an empty array and nothing is kept.
                    throw new Exception("Failed to fetch RootFolderName config from Files Store Service database");
                }

                if (!removeFsStoredFiles)
                {
                    // Keeping the files means handing the location back to the caller, who adds it
                    // to the exclusion set.
                    return new[]{fsStoredFilesLocation};
                }
                
                if (Directory.Exists(fsStoredFilesLocation))
                {
                    // An empty exclusion set clears the whole content of the location but leaves
                    // the folder itself in place.
                    DeleteDirectoryContentExcept(fsStoredFilesLocation, new HashSet<string>());
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to clean up Files Store Service files location");
            }

            return Array.Empty<string>();
        }

        /// <summary>
        /// Prepares the destination and extracts the embedded resources into it. If the folder
        /// already exists, it is backed up and the backup is registered for rollback. Pre-cleanup
        /// can trim the folder before extraction, and afterwards only the folders of servicesToKeep
        /// remain.
        /// </summary>
        private void ExtractProgramFiles(string destinationDirectory, IEnumerable<Dratavo.IoT.Common.Installer.ServiceNamesEnum> servicesToKeep,
            RollbackConfig rollback, bool makePreCleanup, IEnumerable<Dratavo.IoT.Common.Installer.ServiceNamesEnum> servicesToKeepOnPreCleanup,
            string backupSuffix = "_BACKUP")
        {
            StatusUpdate("Check folder before files extraction: " + destinationDirectory + "...", NotificationTypeId.Information);
            
            Log.Debug("PreCleanup enabled state = {MakePreCleanup}, services to keep during precleanup: {Join}", makePreCleanup,
                string.Join(", ", servicesToKeepOnPreCleanup?.Select(x => x.ToString()) ?? new string[0]));
            
            Log.Debug("Service to keep after unpacking: {Join}", string.Join(" ,", servicesToKeep.Select(x => x.ToString())));

            try
            {
                if (Directory.Exists(destinationDirectory))
                {
                    // The backup folder is named with backupSuffix. The (type, original, backup)
                    // tuple lets a rollback put the old folder back.
                    var backupFolder = HostAccess.FileSystem.BackupDirectory(destinationDirectory, backupSuffix);
                    rollback?.DirectoriesToRestore.Add((BackupFilesType.ProgramFiles, destinationDirectory, backupFolder));
                    if (makePreCleanup)
                    {
                        // Pre-cleanup uses its own service list, so a folder can be dropped before
                        // extraction even when servicesToKeep would keep it.
                        DeleteRedundantProgramFiles(servicesToKeepOnPreCleanup, destinationDirectory);
                    }
                }
                else
                {
                    Directory.CreateDirectory(destinationDirectory);
                }
            }
            catch (Exception e)
            {
                Log.Error("Cannot create directory or backup {DestinationDirectory}: {EMessage}", destinationDirectory, e.Message);
                // The exception is rethrown, so a failed backup or folder creation stops the
                // install before any files are extracted.
                throw;
            }

            // The rollback step is registered only after the backup succeeded, so a restore always
            // has a registered backup to use.
            rollback?.AddStep(RollbackSteps.RestoreProgramFiles);
            StatusUpdate("Extracting Files into " + destinationDirectory + "...", NotificationTypeId.Information);
            InstallerHelper.ExtractFilesTo(destinationDirectory, configurations.EmbeddedResources, Log);
            // Extraction writes every embedded resource, so this second prune removes the folders
            // of services that are not needed on this machine.
            DeleteRedundantProgramFiles(servicesToKeep, destinationDirectory);
        }

        /// <summary>
        /// Replaces one sub-folder, paRelativePath under destinationDirectory: it backs the folder
        /// up, registers the backup for rollback, deletes the folder, then extracts only the
        /// resources under that relative path.
        /// </summary>
        private void ExtractPaProgramFiles(string destinationDirectory, string paRelativePath,
            RollbackConfig rollback, string backupSuffix = "_BACKUP")
        {
            string installedPaPath = Path.Combine(destinationDirectory, paRelativePath);
            string backupFolder = null;
            try
            {
                backupFolder = HostAccess.FileSystem.BackupDirectory(installedPaPath, backupSuffix);
                rollback?.DirectoriesToRestore.Add((BackupFilesType.ProgramFiles, installedPaPath, backupFolder));
                // The old folder is removed before extraction so that no files of the previous
                // version are left next to the new ones.
                DeleteProgramFiles(installedPaPath);
            }
            catch (Exception e)
            {
                Log.Error("Cannot create directory or backup {InstalledPaPath}: {EMessage}", installedPaPath, e.Message);
                throw;
            }

            rollback?.AddStep(RollbackSteps.RestoreProgramFiles);
            StatusUpdate("Extracting Files into " + installedPaPath + "...", NotificationTypeId.Information);
            // The relative path limits extraction to that part of the embedded resources; the
            // destination root stays the base directory.
            InstallerHelper.ExtractFilesTo(destinationDirectory, configurations.EmbeddedResources, Log, paRelativePath);
        }

        /// <summary>
        /// Deletes each direct subfolder on its own and then the target folder. Each call has its
        /// own retries, so one locked subfolder does not block deleting its siblings.
        /// </summary>
        private void DeleteProgramFiles(string targetDirectory)
        {
            var dirsInTarget = Directory.EnumerateDirectories(targetDirectory).ToHashSet();
            foreach (var dir in dirsInTarget)
            {
                DeleteDirectory(dir);
            }

            DeleteDirectory(targetDirectory);
        }

        /// <summary>
        /// Deletes the top-level folders under targetDirectory that do not belong to any listed
        /// service that counts as mandatory. It starts with every subfolder as a deletion candidate
        /// and removes the folders to keep from that set. When targetDirectory is null, the
        /// configured InstallDir is used.
        /// </summary>
        private void DeleteRedundantProgramFiles(IEnumerable<Dratavo.IoT.Common.Installer.ServiceNamesEnum> mandatorySeriveces, string targetDirectory = null)
        {
            targetDirectory = targetDirectory ?? configurations.InstallDir;
            Log.Debug("Deleting files that won't be needed in {TargetDirectory}...", targetDirectory);

            var dirsInTarget = Directory.EnumerateDirectories(targetDirectory).ToHashSet();
            foreach (var service in mandatorySeriveces)
            {
                // Listed services that have no entry in ServiceConfigs are skipped, so their
                // folders stay candidates for deletion.
                if (configurations.ServiceConfigs.TryGetValue(service, out var serviceConfig))
                {
                    bool isServiceMandatory = false;
                    if (configurations.SetupMethod != InstallMode.Uninstall)
                    {
                        // For install or upgrade, a service's folder is kept when it is being
                        // installed now or was installed before.
                        isServiceMandatory = serviceConfig.Install || previouslyInstalledComponents.Contains(service);
                    }
                    else if (configurations.SetupMethod == InstallMode.Uninstall)
                    {
                        // For an uninstall, the Install flag marks the services being removed. A
                        // folder is kept only when its service was installed before and is not
                        // flagged; for example, previously installed with Install false means
                        // kept, and Install true means deleted.
                        isServiceMandatory = !serviceConfig.Install && previouslyInstalledComponents.Contains(service);
                    }
                    
                    if(isServiceMandatory)
                    {
                        var rootDir = HostAccess.FileSystem.GetRootFolder(serviceConfig.RelativePath);
                        var fullDir = Path.Combine(targetDirectory, rootDir);
                        // Keeps the exact root folder and every sibling named after it with a dot
                        // suffix. For a root "Svc", both target\Svc and target\Svc.Api are kept,
                        // but target\SvcOther is not.
                        dirsInTarget.RemoveWhere(x => x.Equals(fullDir) || x.StartsWith(fullDir + "."));

                        // If corresponded folder ends with ".Database", we need to leave such a kind of directory
                        if (service == Dratavo.IoT.Common.Installer.ServiceNamesEnum.MainService ||
                            service == Dratavo.IoT.Common.Installer.ServiceNamesEnum.FilesStoreService)
                        {
                            // This keeps every folder ending in ".Database", not only the one of
                            // this service.
                            dirsInTarget.RemoveWhere(x => x.EndsWith(".Database"));
                        }
                    }
                }
            }

            // In-App updates by default is on and always installed.
            // If corresponded folder ends with ".Watchdog", we need to leave such a kind of directory
            if (mandatorySeriveces.Any())
            {
                // The watchdog folders are kept whenever the list has any service in it, whether
                // or not those services counted as mandatory; an empty list deletes them too.
                dirsInTarget.RemoveWhere(x => x.EndsWith(".Watchdog"));
            }

            foreach (var redundantDir in dirsInTarget)
            {
                DeleteDirectory(redundantDir);
            }
        }

        /// <summary>
        /// During uninstall, deletes the program-data settings folder of each service whose Install
        /// flag is set and whose AppSettingsDestinationPath is not blank. For other setup methods
        /// it does nothing.
        /// </summary>
        private void DeleteRedundantProgramData()
        {
            Log.Debug("Cleaning up Program Data");

            if (configurations.SetupMethod != InstallMode.Uninstall)
            {
                return;
            }

            var programDataPath = LocalSettings.Paths.GetPathConnect();
            configurations.ServiceConfigs.Values.Where(x => x.Install).Where(x => !string.IsNullOrWhiteSpace(x.AppSettingsDestinationPath))
                .Select(x => Path.Combine(programDataPath, x.AppSettingsDestinationPath)).ToList().ForEach(DeleteDirectory);
            Log.Debug("Cleaning up Program Data finished");
        }
        /// <summary>
        /// Deletes program-data folders whose path contains "Simulators." unless the path exactly
        /// equals the settings folder of a service whose Install flag is set. Unlike
        /// DeleteRedundantProgramData, this runs for any setup method.
        /// </summary>
        private void DeleteSimulatorProgramData()
        {
            var programDataPath = LocalSettings.Paths.GetPathConnect();
            // GetDirectories is not wrapped here, so a missing program-data folder throws to the
            // caller.
            var dirs =  Directory.GetDirectories(programDataPath);

            List<string> simulatorDirs = configurations.ServiceConfigs.Values.Where(x => x.Install)
                .Where(x => !string.IsNullOrWhiteSpace(x.AppSettingsDestinationPath))
                .Select(x => Path.Combine(programDataPath, x.AppSettingsDestinationPath)).ToList();

            foreach (var directory in dirs)
            {
                // The match is an exact string comparison with the combined settings path. A
                // folder listed with different casing or a trailing separator is therefore
                // deleted.
                if (directory.Contains("Simulators.") && !simulatorDirs.Any(x => x == directory))
                {
                    DeleteDirectory(directory);
                }
            }
        }

        private void CloseFireWall(List<string> serviceNames)
        {
            StatusUpdate("Removing Firewall Rules...", NotificationTypeId.Information);
            // Names are upper-cased, the same way UpdateFireWall builds its rule keys, so removal
            // finds the rules that were added.
            FireWallHelper.RemoveRules(serviceNames.Select(x => x.ToUpper()).ToArray());
        }

        /// <summary>
        /// Collects, per service, the TCP and UDP ports to open and then hands them to
        /// FireWallHelper in a single call. The ports come from certificate bindings, listen-port
        /// settings and a set of per-service rules; each HashSet drops duplicates, for example a
        /// port that is both bound and configured.
        /// </summary>
        private void UpdateFireWall(IEnumerable<Dratavo.IoT.Common.Installer.ServiceNamesEnum> availableServices)
        {
            StatusUpdate("Adding Firewall Rules...", NotificationTypeId.Information);

            Dictionary<string, HashSet<int>> tcpPortRules = new Dictionary<string, HashSet<int>>();
            Dictionary<string, HashSet<int>> udpPortRules = new Dictionary<string, HashSet<int>>();

            foreach (var serviceName in availableServices)
            {
                // The indexer throws when a listed service has no config. Add throws when two
                // listed services share a ServiceName, and the same happens when availableServices
                // repeats a service.
                var config = configurations.ServiceConfigs[serviceName];
                var key = config.ServiceName;
                tcpPortRules.Add(key, new HashSet<int>());
                udpPortRules.Add(key, new HashSet<int>());

                // go through certificate import and biding info and extract port list
                if (config.CertificatesToImport != null)
                foreach (var certificateImportAndBindInfo in config.CertificatesToImport)
                {
                    if (!string.IsNullOrEmpty(certificateImportAndBindInfo.Port))
                    {
                        // Convert.ToInt32 throws on a port that is not a number, which aborts the
                        // whole firewall update.
                        tcpPortRules[key].Add(Convert.ToInt32(certificateImportAndBindInfo.Port));
                    }
                }

                // go through component configs to identify if there is any TCP listeners 
                foreach (var setting in config.ConfigOverrides.Concat(config.ConfigInDbOverrides))
                {
                    if (IsAListenPort(setting, out var port))
                    {
                        tcpPortRules[key].Add(port);
                    }
                }
            }
            
            if (availableServices.Contains(Dratavo.IoT.Common.Installer.ServiceNamesEnum.MainService))
            {
                // The lookups below use the enum name as the key, so they rely on each such
                // service's config.ServiceName being exactly that name.
                tcpPortRules[Dratavo.IoT.Common.Installer.ServiceNamesEnum.MainService.ToString()].Add(MsHttpsDefaultPort);
            }

            if (availableServices.Contains(Dratavo.IoT.Common.Installer.ServiceNamesEnum.HueV2Simulator))
            {
                tcpPortRules[Dratavo.IoT.Common.Installer.ServiceNamesEnum.HueV2Simulator.ToString()].Add(HueSimulatorDefaultPort);
            }

            // files store has HTTP and HTTPS listener - ports retrieved from database
            if (availableServices.Contains(Dratavo.IoT.Common.Installer.ServiceNamesEnum.FilesStoreService))
            {
                var config = configurations.ServiceConfigs[Dratavo.IoT.Common.Installer.ServiceNamesEnum.FilesStoreService];
                // A missing key leaves the value null, TryParse then fails, and no port is added
                // for it.
                config.ConfigInDbOverrides.TryGetValue("PortHttps", out var httpsPortValue);
                if (int.TryParse(httpsPortValue, out var port))
                {
                    tcpPortRules[Dratavo.IoT.Common.Installer.ServiceNamesEnum.FilesStoreService.ToString()].Add(port);
                }

                config.ConfigInDbOverrides.TryGetValue("PortHttp", out var httpPortValue);
                if (int.TryParse(httpPortValue, out port))
                {
                    tcpPortRules[Dratavo.IoT.Common.Installer.ServiceNamesEnum.FilesStoreService.ToString()].Add(port);
                }
            }

            if (availableServices.Contains(Dratavo.IoT.Common.Installer.ServiceNamesEnum.ConnectSnmpService))
            {
                // The SNMP trap port is the only UDP rule.
                if (int.TryParse(configurations.ServiceConfigs[Dratavo.IoT.Common.Installer.ServiceNamesEnum.ConnectSnmpService].SnmpTrapPort, out var portValue))
                {
                    udpPortRules[Dratavo.IoT.Common.Installer.ServiceNamesEnum.ConnectSnmpService.ToString()].Add(portValue);
                }
            }

            // simulators only has Tcp listener - define tcp rule(s)
            if (availableServices.Contains(Dratavo.IoT.Common.Installer.ServiceNamesEnum.ThermalSimulator))
            {
                var config = configurations.ServiceConfigs[Dratavo.IoT.Common.Installer.ServiceNamesEnum.ThermalSimulator];
                config.ConfigOverrides.TryGetValue("Port", out var portValue);
                // When Port is absent or not a number, the default port is opened.
                if (!int.TryParse(portValue, out var port))
                {
                    port = GenericThermalSimulatorDefaultPort;
                    // The corrected value is written back only when the key already exists, so the
                    // service is configured with the same port the firewall opens; a missing key
                    // is not added.
                    if (config.ConfigOverrides.ContainsKey("Port"))
                    {
                        config.ConfigOverrides["Port"] = GenericThermalSimulatorDefaultPort.ToString();
                    }
                }

                tcpPortRules[Dratavo.IoT.Common.Installer.ServiceNamesEnum.ThermalSimulator.ToString()].Add(port);
            }

            if (availableServices.Contains(Dratavo.IoT.Common.Installer.ServiceNamesEnum.MqttSimulator))
            {
                var config = configurations.ServiceConfigs[Dratavo.IoT.Common.Installer.ServiceNamesEnum.MqttSimulator];
                config.ConfigOverrides.TryGetValue("Port", out var portValue);
                if (!int.TryParse(portValue, out var port))
                {
                    port = MQTTSimulatorDefaultPort;
                    if (config.ConfigOverrides.ContainsKey("Port"))
                    {
                        config.ConfigOverrides["Port"] = MQTTSimulatorDefaultPort.ToString();
                    }
                }

                tcpPortRules[Dratavo.IoT.Common.Installer.ServiceNamesEnum.MqttSimulator.ToString()].Add(port);
            }

            // PlatformAdapterService needs connectivity to the web reporting server
            if (availableServices.Contains(Dratavo.IoT.Common.Installer.ServiceNamesEnum.PlatformAdapterService))
            {
                var config = configurations.ServiceConfigs[Dratavo.IoT.Common.Installer.ServiceNamesEnum.PlatformAdapterService];
                config.ConfigOverrides.TryGetValue("whr_url", out var whrUrl);
                if (Uri.TryCreate(whrUrl ?? string.Empty, UriKind.Absolute, out var whrUri))
                {
                    // A URL without a port, or with its scheme's default port, opens 5551 instead.
                    // For example, an https URL with no port gives 5551, and ":8443" gives 8443.
                    var port = whrUri.IsDefaultPort ? 5551 : whrUri.Port;
                    tcpPortRules[Dratavo.IoT.Common.Installer.ServiceNamesEnum.PlatformAdapterService.ToString()].Add(port);
                }
            }

            // Every listed service adds a key above, even with an empty port set, so this early
            // return happens only when availableServices is empty.
            if (!tcpPortRules.Any() && !udpPortRules.Any())
            {
                Log.Debug("Firewall: no ports need opening");
                return;
            }

            // finally create rules
            FireWallHelper.AddRules(
                tcpPortRules.ToDictionary(kvp => kvp.Key.ToUpper(), kvp => kvp.Value.ToArray()),
                udpPortRules.ToDictionary(kvp => kvp.Key.ToUpper(), kvp => kvp.Value.ToArray()));
        }

        /// <summary>
        /// Removes certificates and SSL port bindings left by earlier installs for every service
        /// whose Install flag is set. The root certificate is included only when the configuration
        /// asks for it and MainService is among those services.
        /// </summary>
        private void RemoveCertsFromStoreAndBindings()
        {
            var chosenConfigsForServices = configurations.ServiceConfigs.Select(kvp => kvp.Value).Where(x => x.Install).ToArray();
            
            var serviceNames = chosenConfigsForServices.Select(x => x.ServiceName).ToArray();
            bool cleanUpRootCerificate = configurations.RootCertificateTrustStoreCleanUp && serviceNames.Contains(Dratavo.IoT.Common.Installer.ServiceNamesEnum.MainService.ToString()) ;

            string[] upgradeTolerantCertificates = Array.Empty<string>();
            // On install or upgrade, the distinct, non-blank hashes of certificates in
            // UsePreInstalled mode are passed to the delete call as upgrade-tolerant; for an
            // uninstall the list stays empty.
            if (configurations.SetupMethod != InstallMode.Uninstall)
            {
                upgradeTolerantCertificates = chosenConfigsForServices
                    .Where(x => x.CertificatesToImport != null)
                    .SelectMany(x => x.CertificatesToImport)
                    .Where(x => x != null && x.Mode == ServerCertificateMode.UsePreInstalled)
                    .Select(x => x.CertHash)
                    .Where(x => !string.IsNullOrWhiteSpace(x))
                    .Distinct()
                    .ToArray();
            }

            StatusUpdate("Removing Previous Certificates...", NotificationTypeId.Information);
            certificateHelper.DeleteCertsFromStore(serviceNames, cleanUpRootCerificate, upgradeTolerantCertificates);
            StatusUpdate("Removing Previous Port Bindings...", NotificationTypeId.Information);
            // SSL bindings are removed only for entries that have a port and are not in
            // UsePreInstalled mode.
            chosenConfigsForServices
                .Where(x => x.CertificatesToImport != null)
                .SelectMany(x => x.CertificatesToImport)
                .Where(x => x.Mode != ServerCertificateMode.UsePreInstalled
                            && !string.IsNullOrEmpty(x.Port))
                .ToList()
                .ForEach(x => { CertificateHelper.DeleteSSLConfig(x.Port); });
        }

        /// <summary>
        /// Runs the per-component certificate setup for every configured service; each call decides
        /// for itself whether its service needs anything.
        /// </summary>
        private void SetupComponentEncryptionCertificates(bool isFreshInstall, bool isFailoverCase)
        {
            StatusUpdate("Setting up encryption certificates for components...", NotificationTypeId.Information);
            foreach (var config in configurations.ServiceConfigs)
            {
                SetupComponentEncryptionCertificateForComponent(config.Value, config.Key, isFreshInstall, isFailoverCase);
            }
        }

        /// <summary>
        /// Makes sure a component has an encryption certificate file and a secured RSA key, then
        /// writes both into its ConfigOverrides. It generates a new certificate only when needed
        /// and otherwise reuses the stored key.
        /// </summary>
        private void SetupComponentEncryptionCertificateForComponent(ServiceConfig config, Dratavo.IoT.Common.Installer.ServiceNamesEnum serviceConfigKey,
            bool isFreshInstall, bool isFailoverCase, string encryptionCertFilePathOverride = null)
        {
            // Components that are not being installed, or that do not use certificate encryption,
            // get no certificate and no override.
            if (!config.Install || !config.UsesCertificateEncryption)
            {
                return;
            }

            if (serviceConfigKey == Dratavo.IoT.Common.Installer.ServiceNamesEnum.FilesStoreService)
            {
                return;
            }

            if (isFailoverCase && serviceConfigKey == Dratavo.IoT.Common.Installer.ServiceNamesEnum.MainService)
            {
                // Services use full management cert in failover setup, not special certificate encryption cert.
                return;
            }

            Log.Information("Setting up component certificate encryption for {ServiceConfigKey}", serviceConfigKey);

            // The default file path is built from the component's settings folder and the shared
            // certificate file name; the optional argument replaces it completely.
            var encryptionCertFilePath = encryptionCertFilePathOverride ?? LocalSettings.Paths.GetCertificateFilePath(config.AppSettingsDestinationPath, ComponentCertEncryptionFileName);

            // A new certificate is made for a fresh install, when no secured key is stored, or
            // when the file is missing. This is because the stored key and the file on disk must
            // belong together.
            if (isFreshInstall || string.IsNullOrWhiteSpace(config.RSAKeySecured) || !File.Exists(encryptionCertFilePath))
            {
                Log.Information("Generating new component certificate encryption for {ServiceConfigKey}", serviceConfigKey);
                (X509Certificate2 encryptionCert, string encryptionCertPass) = certificateHelper.GenerateEncryptionCertForComponent(serviceConfigKey.ToString(),
                    out var encryptedPrivateKey, out byte[] pvk, out var randomBytesBase64, out byte[] address);

                // The export goes through the user interactor, and RSAKeySecured is only updated
                // after it returns, so a failed export leaves the old key value in the config.
                userInteractor.RunLogicInteractWithUserIfRequired("Export component certificate",
                    () => certificateHelper.ExportComponentCert(encryptionCert, encryptionCertFilePath, encryptionCertPass));


                if (serviceConfigKey == Dratavo.IoT.Common.Installer.ServiceNamesEnum.MainService)
                {
                    // For MainService, the installer's encryptor is also set up from the same new
                    // key material.
                    installerEncryptor.InitializeMsEncryptionByNewCertificate(encryptedPrivateKey, pvk, randomBytesBase64, address);
                }

                config.RSAKeySecured = encryptedPrivateKey;
            }
            else
            {
                Log.Information("Using existing component certificate encryption for {ServiceConfigKey}", serviceConfigKey);
                
            }

            // Both branches end here, so the component's config always gets the current key and
            // certificate path, whether generated or reused.
            config.ConfigOverrides[EncryptionKeySettingKey] = config.RSAKeySecured;
            config.ConfigOverrides[EncryptionCertificateSettingKey] = encryptionCertFilePath;
        }
    }
}
