/*
 * Carries state from a previous installation into the new one and manages the SQL databases around
 * an install, update or uninstall. Encryption keys, component IDs and retained settings are read
 * from each service's old JSON config file into its ServiceConfig, as RSAKeySecured and
 * ConfigOverrides entries that later install steps consume. Per-database state in dbInstallStates
 * links the steps: ExecuteSQLDBBackup records a BackupFile that ExecuteSQLDBRestore later reads,
 * so backup must run before restore. Other methods check sysadmin rights, drop conflicting
 * databases on a fresh install, run the external migration tool, register Windows services and
 * store data encryption keys. DeleteSQLDatabases drops every database except the File Store one,
 * which it hands to DeleteFileStoreDatabase for extra checks.
 */
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Exceptions;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Installer.Common.Configuration;
using Dratavo.Connect.Installer.Common.Services.FileStore;
using Dratavo.Connect.Installer.Common.UserInteraction;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json.Nodes;
using BlushingPenguin.JsonPath;
using ProductVersion = Dratavo.Connect.Common.ProductVersion;
using Dratavo.Connect.Installer.Common.Services.Clusterization;

namespace Dratavo.Connect.Installer.Common;

public partial class Installer
{
    /// <summary>
    /// Maps each installed service description to its executable path, keyed by ServiceNamesEnum,
    /// and then calls GetAndStoreFromPreviousAppSettingsForService for each configured service that
    /// is selected for install, has a path in that map and uses an encryption key. Descriptions
    /// whose ServiceName is not an enum member are dropped. Two descriptions that parse to the same
    /// member make ToDictionary throw.
    /// </summary>
    private void GetAndStoreFromPreviousAppSettings(IList<ServiceDescription> serviceDescriptions)
    {
        // The TryParse filter runs first, so the Enum.Parse in the key selector only sees names
        // that already parsed and cannot throw.
        var serviceDescriptionsDict = serviceDescriptions.Where(svc => Enum.TryParse<ServiceNamesEnum>(svc.ServiceName, out _))
                                                         .ToDictionary(svc => (ServiceNamesEnum)Enum.Parse(typeof(ServiceNamesEnum), svc.ServiceName),
                                                                       svc => svc.PathName);

        // Huge hack to add logging service as there is no way to get the path of the logging service from the service.
        var loggingServiceConfig = configurations.ServiceConfigs[ServiceNamesEnum.SOTICONNECTLS];
        // The logging service path is built from InstallDir and the configured RelativePath, not
        // from a description. Add throws if a description for SOTICONNECTLS was already put in the
        // dictionary.
        serviceDescriptionsDict.Add(ServiceNamesEnum.SOTICONNECTLS, Path.Combine(configurations.InstallDir, loggingServiceConfig.RelativePath));

        foreach (var (key, value) in configurations.ServiceConfigs)
        {
            // A configured service that is not selected, or that has no description path, is
            // skipped without any log entry.
            if (value.Install && serviceDescriptionsDict.ContainsKey(key))
            {
                // Services outside servicesThatUseAnEncryptionKey are logged at debug level and
                // never reach the per-service method.
                if (!servicesThatUseAnEncryptionKey.Contains(key))
                {
                    Log.Debug("Service {ServiceNamesEnum} does not use an encryption key", key);
                    continue;
                }
                GetAndStoreFromPreviousAppSettingsForService(key, serviceDescriptionsDict[key]);
            }
        }
    }

    /// <summary>
    /// Migrate the appsettings for service
    /// </summary>
    /// <param name="serviceKey">ServicesKey</param>
    /// <param name="path">Executable path of the current service</param>
    private void GetAndStoreFromPreviousAppSettingsForService(ServiceNamesEnum serviceKey, string path)
    {
        // The indexer throws KeyNotFoundException for a service missing from ServiceConfigs. That
        // happens before the try block, so the exception reaches the caller.
        var serviceConfig = configurations.ServiceConfigs[serviceKey];

        if (!serviceConfig.Install)
            return;

        if (!servicesThatUseAnEncryptionKey.Contains(serviceKey))
        {
            Log.Debug("Service {ServiceNamesEnum} does not use an encryption key", serviceKey);
            return;
        }

        // Declared outside the try so the catch can log it. It is still null in that log if
        // GetAppConfigPath throws.
        string configPath = null;

        try
        {
            // The file read depends on CopyToProgramData. When it is set, the path comes from
            // AppConfigHelper. Otherwise the service's executable path is used with its quotes
            // removed, so "\"dir\\svc.exe\"" becomes dir\svc.exe.
            if (serviceConfig.CopyToProgramData)
            {
                configPath = AppConfigHelper.GetAppConfigPath(serviceConfig);
            }
            else
            {
                configPath = path.Replace("\"", "");
            }

            // For the File Store service, the migration detector can switch the source back to the
            // executable path. Both values are then assigned exactly as read, with no fallback, so
            // a missing key overwrites any RSAKeySecured already in the config.
            if (serviceKey == ServiceNamesEnum.SOTICONNECTFSS)
            {
                var fileStoreHelper = new FileStoreMigrationDetector(configurations);
                var detectFileStoreMigration = fileStoreHelper.DetectFileStoreMigration(productVersion, isFreshInstall: false);
                if (detectFileStoreMigration.FileStoreInstallationCaseId == FileStoreInstallationCaseId.MigrationFrom23To24)
                {
                    configPath = path.Replace("\"", "");
                }

                serviceConfig.RSAKeySecured = AppConfigHelper.ExtractSettingFromConfigFile(configPath, EncryptionKeySettingKey);
                serviceConfig.ConfigOverrides[ComponentIdSettingKey] = AppConfigHelper.ExtractSettingFromConfigFile(configPath, ComponentIdSettingKey);
            }
            else
            {
                // Unlike the File Store branch, a key missing from the old file falls back to the
                // RSAKeySecured already held in the config.
                var encryptionKey = AppConfigHelper.ExtractSettingFromConfigFile(configPath, EncryptionKeySettingKey) ??
                                     serviceConfig.RSAKeySecured;

                var componentId = AppConfigHelper.ExtractSettingFromConfigFile(configPath, ComponentIdSettingKey);

                // The component ID from the old app settings wins. Only when it is blank, and only
                // for SOTICONNECTMS, is the persisted component ID store checked.
                if (!string.IsNullOrWhiteSpace(componentId))
                {
                    serviceConfig.ConfigOverrides[ComponentIdSettingKey] = componentId;
                }
                else if (serviceKey is ServiceNamesEnum.SOTICONNECTMS or ServiceNamesEnum.SOTICONNECTMS or ServiceNamesEnum.SOTICONNECTMS or ServiceNamesEnum.SOTICONNECTMS)
                {
                    //installation is done through executable (not installsil), example: /S /PARAMS=$IPath

                    var existingComponentIdFromStore = Dratavo.Connect.Common.LocalSettings.ComponentIdStore.GetComponentIdIfStoreExists(serviceConfig.AppSettingsDestinationPath, Log.Wrap());
                    // An ID found in the store is used as the override, and
                    // MigrateComponentIdFromStoreToAppSettings is set so the ID is written into
                    // app settings.
                    if (!string.IsNullOrWhiteSpace(existingComponentIdFromStore))
                    {
                        Log.Information("Will migrate component ID {ExistingComponentIdFromStore} for component {ServiceNamesEnum} from persistent file to app settings",
                                         existingComponentIdFromStore, serviceKey);

                        serviceConfig.ConfigMigrationInfo.MigrateComponentIdFromStoreToAppSettings = true;
                        serviceConfig.ConfigOverrides[ComponentIdSettingKey] = existingComponentIdFromStore;
                    }
                }

                // The tenant flag is carried over only for SOTICONNECTMS and only when the old
                // setting reads true. Any other result adds no override.
                if (serviceKey == ServiceNamesEnum.SOTICONNECTMS
                    && AppConfigHelper.ExtractSettingFromConfigFile<bool>(configPath, "useConnectTenantId"))
                {
                    serviceConfig.ConfigOverrides["useConnectTenantId"] = "true";
                }

                //On UpdateFailover, previous installed encryption key is incorrect
                if (serviceKey is not ServiceNamesEnum.SOTICONNECTMS || configurations.MsUpdateScenario != MsUpdateScenario.ClusterFailoverMsUpdate)
                {
                    // For every case except SOTICONNECTMS in ClusterFailoverMsUpdate, the key read
                    // here (or its fallback) replaces RSAKeySecured. In that one scenario the
                    // configured key is kept.
                    serviceConfig.RSAKeySecured = encryptionKey;
                }
            }

            // Runs after the key is settled because it passes msConfig.RSAKeySecured to the
            // encryptor. If the certificate file is missing it throws, and the catch below turns
            // that into a warning, leaving the key already assigned.
            if (serviceKey is ServiceNamesEnum.SOTICONNECTMS)
                InitializeMsEncryptionByExistedKeys(serviceConfig);

            // Only logs. An empty key is left as it is, and per the message a new encryption key
            // is used instead.
            if (string.IsNullOrWhiteSpace(serviceConfig.RSAKeySecured))
            {
                Log.Warning("Failed to retrieve existing encryption key from {AppConfigPath}, using new encryption key instead", configPath);
            }
            else
            {
                Log.Debug("Retrieved existing encryption key from {AppConfigPath}", configPath);
            }
        }
        catch (Exception ex)
        {
            // Any failure is logged and swallowed. Values assigned before the exception stay in
            // serviceConfig, and the installation carries on.
            Log.Warning("Exception when retrieving existing encryption key from {AppConfigPath}: {EMessage}. A new encryption key will be used instead",
                         configPath, ex.Message);
        }
    }

    /// <summary>
    /// For each service in AppSettingsRetainedData that is selected for install, copies values from
    /// the AppSettings section of its old config file into ConfigOverrides. Each entry's value
    /// chooses between copying all properties and copying only those in PropertiesToKeep. Overrides
    /// that are already set always win.
    /// </summary>
    private void GetAndUpdateRetainedDataConfigFromPreviousAppSettingsSimulators()
    {
        foreach (var (key, value) in AppSettingsRetainedData)
        {
            var serviceConfig = configurations.ServiceConfigs[key];

            if (!serviceConfig.Install)
                continue;

            // The old file is located the same way as for CopyToProgramData services. Services
            // that keep their config elsewhere get nothing copied if no file exists at this path.
            var configPath = AppConfigHelper.GetAppConfigPath(serviceConfig);
            try
            {
                // A missing file is skipped silently and nothing is copied for that service.
                if (File.Exists(configPath))
                {
                    var oldDocument = JsonNode.Parse(File.ReadAllText(configPath));
                    // This yields null both when the file has no AppSettings token and when the
                    // whole document parses to JSON null. Either case skips the service with a
                    // debug log.
                    var existingAppSettings = oldDocument?.SelectToken("AppSettings")?.GetAllValues();

                    if (existingAppSettings is null)
                    {
                        Log.Debug("{AppConfigPath} does not contain AppSettings section", configPath);
                        continue;
                    }

                    // If service is a mqtt simulator service, and cert is empty, set cert to empty
                    if (existingAppSettings.FirstOrDefault(x => x.PropertyName == CertSettingKey).Value is null && mqttSimulatorServices.Contains(key))
                    {
                        // The empty string is added as an override, so the cert key exists in the
                        // new settings even though a null value would never be copied by the loop
                        // below.
                        serviceConfig.ConfigOverrides[CertSettingKey] = "";
                    }

                    foreach (var prop in existingAppSettings)
                    {
                        // Keys already in ConfigOverrides, such as the component ID or cert set
                        // earlier, are never replaced, and null values are never copied. For
                        // example, with PropertiesToKeep holding only "A" and old settings A=1 and
                        // B=2, only A is copied.
                        if (!serviceConfig.ConfigOverrides.ContainsKey(prop.PropertyName) && prop.Value is not null)
                        {
                            if (value.CopyAllProperties || value.PropertiesToKeep.Contains(prop.PropertyName))
                            {
                                serviceConfig.ConfigOverrides[prop.PropertyName] = prop.Value.ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A parse or read error is logged for this service only, and the loop moves on to
                // the next service.
                Log.Error(ex, "Failed to copy app settings config at path: {AppConfigPath}", configPath);
            }
        }
    }

    /// <summary>
    /// Registers each requested service that has a config with InstallAsService set, skipping
    /// deprecated components. Each service gets a create call, an optional switch to manual start
    /// and recovery actions. Any exception stops the loop and propagates, so OnServicesInstalled
    /// runs only after every service has been processed without throwing.
    /// </summary>
    public static void InstallSelectedServices_ExternalInstallUtil(InstallerConfigs configs, IServiceInstaller serviceInstaller,
                                                        IEnumerable<ServiceNamesEnum> servicesToInstall, bool isRunAutomaticallyOnStartup, InstallStatusUpdate statusUpdate, ProductVersion version = null)
    {
        // Services missing from ServiceConfigs are filtered out, not looked up, so the indexer
        // further down cannot throw for them. ToList makes the log line and the loop use the same
        // snapshot.
        servicesToInstall = servicesToInstall.Where(x => configs.ServiceConfigs.TryGetValue(x, out var y) && y.InstallAsService).ToList();
        Log.Debug("Installing Services ({Services}) To {InstallDir}...", string.Join(", ", servicesToInstall.Select(x => x.ToString())), configs.InstallDir);

        foreach (var service in servicesToInstall)
        {
            if (DeprecatedComponents.Contains(service))
            {
                continue;
            }

            var svs = configs.ServiceConfigs[service];

            // The registered executable is the versioned relative path rooted at InstallDir. That
            // full path is also what the warning logs on failure.
            var relativeExecutable = InstallerHelper.BuildVersionedRelativePathExePath(svs.RelativePath, version);
            var fullPath = Path.Combine(configs.InstallDir, relativeExecutable);

            statusUpdate("Installing " + relativeExecutable + "...", NotificationTypeId.Information);
            try
            {
                // DisplayName falls back to ServiceName. An unsuccessful create is only logged
                // here: the manual-mode switch is then skipped, but recovery actions are still
                // attempted.
                var installResult = serviceInstaller.Create(svs.ServiceName, svs.DisplayName ?? svs.ServiceName, svs.ServiceName, fullPath, isRunAutomaticallyOnStartup,
                                                             configs.ServiceUserConfig);

                Log.Debug("   Success: {ResultSuccess} - {ResultOutput}", installResult.success, installResult.failedResult);

                if (installResult.success && !isRunAutomaticallyOnStartup) // Strange thing: service is created in 'automatic' start mode, so change it to a 'demand' start mode in case the desired mode is 'demand'
                {
                    Log.Warning("Change start up service mode to 'demand'...");
                    var setManualModeResult = serviceInstaller.SetManualStartMode(svs.ServiceName);
                    Log.Debug("Change start up service mode results - Success: {Success} - {Output}", setManualModeResult.success, setManualModeResult.failedResult);

                    // A failed switch to demand start throws, which the catch below logs and
                    // rethrows, stopping the remaining installs.
                    if (!setManualModeResult.success)
                    {
                        throw new Exception("Impossible to set a 'demand' start up mode for Service " + svs.ServiceName);
                    }
                }

                // The recovery-actions result is logged but not checked, so a failure here does
                // not stop the install.
                var setRecoveryActionsResult = serviceInstaller.SetRecoveryActions(svs.ServiceName);
                Log.Debug("Set Recovery Actions - Success: {Success} - {Output}", setRecoveryActionsResult.success, setRecoveryActionsResult.failedResult);
            }
            catch (Exception ex)
            {
                // Rethrown after logging, so later services in the list are not installed and
                // OnServicesInstalled is not called.
                Log.Warning(ex, "installing {FullPath}", fullPath);
                throw;
            }
        }

        serviceInstaller.OnServicesInstalled(configs.ServiceUserConfig);
    }

    /// <summary>
    /// Backs up each database whose owner service is selected for install and whose
    /// IsBackupRequired is set. Each backup runs through a master-database connection. The outcome
    /// is recorded in dbInfo.BackupFile: the backup file name on success, or null when the database
    /// did not exist. ExecuteSQLDBRestore later reads that field to decide what to restore.
    /// </summary>
    private void ExecuteSQLDBBackup()
    {
        foreach (var dbInfo in dbInstallStates)
        {
            if (configurations.ServiceConfigs[dbInfo.OwnerService].Install)
            {
                var dbName = dbInfo.Name;

                if (dbInfo.IsBackupRequired)
                {
                    StatusUpdate("Backing up " + dbName + " if it exists...", NotificationTypeId.Information);
                    var (connectionStringWithDb, _) = InstallerExtras.GetConnectionStringFromConfig(configurations, "master");
                    // The backup name is the database name, an underscore, the local time to the
                    // second in yyyy-MM-dd-HH-mm-ss form, and ".bak". Only the name is passed on;
                    // where it lands is left to SQLHelperSync.
                    var backupFileName = dbName + "_" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".bak";
                    Log.Debug("Backing up to {BackupFileName}...", backupFileName);

                    // The backup runs inside the user-interaction handler for database exceptions.
                    // BackupFile is set only within the delegate, so if the delegate does not
                    // complete, the field keeps its earlier value.
                    userInteractor.RunLogicInteractWithUserIfRequired(KnownInteractionCases.DbRelatedException, $"Backing up to {backupFileName}",
                                                                       delegate
                                                                       {
                                                                           if (SQLHelperSync.BackupDatabaseIfExists(connectionStringWithDb, dbName, backupFileName))
                                                                           {
                                                                               Log.Debug("Backup {DbName} complete.", dbName);
                                                                               dbInfo.BackupFile = backupFileName;
                                                                           }
                                                                           else
                                                                           {
                                                                               Log.Debug("Skipped backing up {DbName} because it does not exist.", dbName);
                                                                               dbInfo.BackupFile = null;
                                                                           }
                                                                       });
                }
                else
                {
                    Log.Debug("{DbName} database backup was skipped.", dbName);
                }
            }
        }
    }

    /// <summary>
    /// Runs over the same dbInstallStates as the backup. For each database of a selected service,
    /// it either drops the database or restores it from the BackupFile recorded earlier.
    /// </summary>
    private void ExecuteSQLDBRestore()
    {
        foreach (var dbInfo in dbInstallStates)
        {
            if (configurations.ServiceConfigs[dbInfo.OwnerService].Install)
            {
                var dbName = dbInfo.Name;

                // In Install mode, when some components were installed before but this database's
                // owner was not among them, the database is dropped instead of restored. With an
                // empty previouslyInstalledComponents list this branch never runs.
                if (configurations.SetupMethod == InstallMode.Install && previouslyInstalledComponents.Any() && !previouslyInstalledComponents.Contains(dbInfo.OwnerService))
                {
                    StatusUpdate($"Dropping {dbName} database...", NotificationTypeId.Information);
                    var (connectionStringWithDb, _) = InstallerExtras.GetConnectionStringFromConfig(configurations, "master");
                    SQLHelperSync.DropDatabase(connectionStringWithDb, dbName);
                    continue;
                }

                var backupFile = dbInfo.BackupFile;

                // Restore needs both the backup flag and a recorded file, so a database that did
                // not exist at backup time, with BackupFile null, is left alone.
                if (dbInfo.IsBackupRequired && !string.IsNullOrEmpty(backupFile))
                {
                    StatusUpdate("Restore " + dbName + " database...", NotificationTypeId.Information);
                    var (connectionStringWithDb, _) = InstallerExtras.GetConnectionStringFromConfig(configurations, "master");

                    Log.Debug("Restore {DbName} database from {BackupFileName}...", dbName, backupFile);
                    SQLHelperSync.RestoreDatabase(connectionStringWithDb, dbName, backupFile);
                    Log.Debug("Restore {DbName} database complete.", dbName);
                }
                else
                {
                    Log.Debug("Restore {DbName} database was skipped.", dbName);
                }
            }
        }
    }

    /// <summary>
    /// Throws when the connecting account lacks sysadmin rights, and checks only when a SQL Server
    /// connection is needed. Windows or SQL authentication is chosen from the connection string
    /// built for the master database.
    /// </summary>
    private void DoesCurrentUserHaveSysAdminRole()
    {
        if (configurations.IsSqlServerConnectionNeeded())
        {
            var (initialConnectionStringWithCredentials, _) = InstallerExtras.GetConnectionStringFromConfig(configurations, "master");

            // This is a plain case-sensitive substring test. A string that writes the setting with
            // other casing, or without the trailing semicolon, goes down the SQL authentication
            // branch.
            if (initialConnectionStringWithCredentials.Contains("Integrated Security=True;"))
            {
                //Checks based on windows Authentication
                var (sysAdminGrant, userName, groupList) = SQLHelperSync.DoesCurrentWindowsUserHasSysAdminRole(initialConnectionStringWithCredentials);
                // The message lists the Windows groups the user belongs to, so the missing
                // sysadmin grant can be traced to a group.
                if (!sysAdminGrant)
                {
                    var listOfGroups = string.Join(", ", groupList);
                    var message = $"{userName} needs to have the sysadmin role or inherit sysadmin role from a group in your SQL database in order to be able to install, uninstall, update or update DRATAVO Connect. {userName} is a member of the following groups: {listOfGroups}";

                    Log.Error(message);
                    throw new Exception(message);
                }
            }
            else
            {
                //Checks based on SQL authentication
                var (sysAdminGrant, userName) = SQLHelperSync.DoesCurrentSqlUserHaveSysAdminRole(initialConnectionStringWithCredentials);
                if (!sysAdminGrant)
                {
                    var message = userName +
                                   " needs to have the sysadmin role in your SQL database in order to be able to install, uninstall, or update DRATAVO Connect.";

                    Log.Error(message);
                    throw new Exception(message);
                }
            }
        }
    }

    /// <summary>
    /// Runs only in Install mode and only when SOTICONNECTMS is selected. It finds existing
    /// databases that belong to services being installed, plus the File Store database when
    /// ForceDeleteDbOnInstall is set. It either aborts, by throwing, or drops them with forced
    /// cleanup, depending on the delete flags.
    /// </summary>
    private void CheckForAndCleanExistingDbs()
    {
        if (configurations.SetupMethod != InstallMode.Install)
        {
            return;
        }

        Log.Information("Looking for existing Connect DBs");
        StatusUpdate("Looking for existing Connect DBs", NotificationTypeId.Information);

        var servicesToBeCreated = configurations.ServiceConfigs.Where(x => x.Value.Install).Select(x => x.Key).ToList();

        if (!servicesToBeCreated.Contains(ServiceNamesEnum.SOTICONNECTMS))
        {
            return;
        }

        // A File Store database is included either when SOTICONNECTFSS is being installed or when
        // deletion is forced. The second condition adds it even if that service is not selected.
        var requiredDBs = dbInstallStates
                         .Where(x => servicesToBeCreated.Contains(x.OwnerService) || (configurations.ForceDeleteDbOnInstall && x.OwnerService == ServiceNamesEnum.SOTICONNECTFSS))
                         .Select(x => x.Name)
                         .ToArray();

        if (!requiredDBs.Any())
        {
            Log.Information("None of the services selected for installation requires a DB. Skipping checks");
            StatusUpdate("None of the services selected for installation requires a DB. Skipping checks", NotificationTypeId.Information);

            return;
        }

        //File Store DB is ignored because it's fine to leave it, unless it's a brand new one that it should never exist
        var dbsToClean = SQLHelperSync.GetDatabasesNames(InstallerExtras.GetConnectionStringFromConfig(configurations, "master").Item1, requiredDBs)
                                .ConditionalWhere(!configurations.ForceDeleteDbOnInstall, x => x != "DratavoConnectFileStoreService")
                                .ToArray();

        // Nothing to clean means none of the required names exist on the server, apart from the
        // File Store database when it is excluded above.
        if (!dbsToClean.Any())
        {
            Log.Information("No existing Connect DBs conflict with installation. Proceeding");
            StatusUpdate("No existing Connect DBs conflict with installation. Proceeding", NotificationTypeId.Information);

            return;
        }

        // Either flag allows deletion. With both off, any conflicting database makes the
        // installation throw.
        if (!configurations.ForceDeleteDbOnInstall && !configurations.SQLDeleteExistingOnInstall)
        {
            var message = "Existing Connect DBs were identified and user chose to not erase the data. Aborting the installation";
            Log.Error(message);
            StatusUpdate(message, NotificationTypeId.Information);
            throw new Exception(message);
        }

        Log.Information("Connect DBs were found. Removing old data");
        StatusUpdate("Connect DBs were found. Removing old data", NotificationTypeId.Information);

        Log.Information("Databases to cleanup: {Join}", string.Join(" ,", dbsToClean));

        // forsedMsDbCleanUp is true, so the drop happens whatever SQLDeleteOnUninstall says. The
        // stored-files outputs are discarded here.
        DeleteSQLDatabases(configurations, dbsToClean, true, StatusUpdate, out _,
                            out _, installerStatus);
    }

    /// <summary>
    /// Runs the external database tool for the MS and File Store databases when either service is
    /// selected, and returns true at once when neither is. Flags are added in a fixed order: MS and
    /// FS without debug or local config give "-ms -dtdt -fs", and with both give "-localconfig -ms
    /// -dtdt -lsDebug -fs". Exit code -1 and FILEEXISTS throw, 300 returns false, and every other
    /// code returns true.
    /// </summary>
    private bool ExecuteSQLDBMigrations(string installDir = null, bool useLocalDbConfigFile = false)
    {
        bool execMs = configurations.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].Install;
        bool execFs = configurations.ServiceConfigs[ServiceNamesEnum.SOTICONNECTFSS].Install;
        bool executeInDebugMode = configurations.IsLoggingServiceStartInDebugMode;

        if (!execMs && !execFs)
        {
            return true;
        }

        StatusUpdate("Database update...", NotificationTypeId.Information);

        List<string> args = new List<string>();

        if (useLocalDbConfigFile)
        {
            args.Add("-localconfig");
        }

        if (execMs)
        {
            args.Add("-ms");
            args.Add("-dtdt");
        }

        if (executeInDebugMode)
        {
            args.Add("-lsDebug");
        }

        if (execFs)
        {
            args.Add("-fs");
            Log.Information("File Store Service Database will be updated...");
        }

        // An explicit installDir replaces the configured one only for locating the tool. The tool
        // runs with its own folder as the working directory.
        installDir ??= configurations.InstallDir;
        var fixedDbToolPath = Path.Combine(installDir, configurations.DatabaseExeRelativePath);
        (int resultExitCode, _) = ShellExecute.ProcessAndReport(fixedDbToolPath, string.Join(" ", args), false, Path.GetDirectoryName(fixedDbToolPath));

        if (resultExitCode == -1)
        {
            Log.Error("Database migration failed and the installation/update cannot be continued. Please contact support for further assistance.");
            throw new Exception("Database migration failed and the installation/update cannot be continued. Please contact support for further assistance.");
        }

        if (resultExitCode == 300) // migration was aborted because no db backup found, need to back up using localdbconfig or run test migration with argument -dt
        {
            return false;
        }

        // HResult is set to FILEEXISTS so callers can tell this failure apart from other
        // exceptions.
        if (resultExitCode == FILEEXISTS)
        {
            Log.Error("Installation failed as .mdf and .ldf files already exist for the databases. Please remove/rename them to continue.");
            throw new Exception("Installation failed as .mdf and .ldf files already exist for the databases. Please remove/rename them to continue.") { HResult = FILEEXISTS };
        }

        return true;
    }

    /// <summary>
    /// Deletes and or uninstalls the databases
    /// </summary>
    /// <param name="configs"></param>
    /// <param name="dbsToRemove">the database to remove(they should be full names of dbs)</param>
    /// <param name="forsedMsDbCleanUp">Force cleanup of the databases in case of Install method
    /// So it cleans up no matter what user selected in the installer wizard</param>
    /// <param name="statusUpdate"></param>
    /// <param name="removeFsStoredFiles">This flag is indication that fs Service SQL DB has been dropped so it is ok to remove fs stored files if needed</param>
    /// <param name="fsStoredFilesLocation">fs Stored files location</param>
    /// <param name="installerStatus"></param>
    public static void DeleteSQLDatabases(InstallerConfigs configs, string[] dbsToRemove, bool forsedMsDbCleanUp, InstallStatusUpdate statusUpdate, out bool removeFsStoredFiles,
                                           out string fsStoredFilesLocation, InstallerStatus installerStatus = null)
    {
        // Both outputs are set before any early return, so callers see false and null unless the
        // File Store database is actually dropped.
        fsStoredFilesLocation = null;
        removeFsStoredFiles = false;
        // A null list means every known Connect database. An empty array returns without doing
        // anything.
        dbsToRemove ??= ConnectDbs.All;

        if (!dbsToRemove.Any())
        {
            Log.Debug($"No databases to remove.");
            return;
        }

        // When neither flag is set, only the loop is skipped. The File Store database below is
        // still passed on, and DeleteFileStoreDatabase applies its own rules.
        if (!(configs.SQLDeleteOnUninstall || forsedMsDbCleanUp))
        {
            Log.Debug("Management Service SQL DB not configured to be dropped on Uninstall");
        }
        else
        {
            statusUpdate("Removing SQL Databases from Management Service SQL server...", NotificationTypeId.Information);
            var (connectionStringWithSqlDb, loggableConnectionString) = InstallerExtras.GetConnectionStringFromConfig(configs, "master");

            Log.Debug("connection string: {LoggableConnectionString}", loggableConnectionString);

            foreach (var db in dbsToRemove)
            {
                // The File Store database is never dropped in this loop. It is removed only
                // through DeleteFileStoreDatabase after the loop.
                if (db == "DratavoConnectFileStoreService") //Handled separately, skip
                {
                    continue;
                }

                Log.Debug("Dropping: {DbName}", db);
                bool resultSuccess = SQLHelperSync.DropDatabase(connectionStringWithSqlDb, db);
                Log.Debug("SQL DB Dropped: {Result}", resultSuccess);

                // A failed drop does not throw. It marks the status as PartialSuccess when a
                // status object is given, and the loop continues with the next database.
                if (!resultSuccess)
                {
                    var warningMessage = $"There was a problem making the connection to {db} SQL DB. Please check your username, password and server name. It could not be uninstalled. You might want to remove it manually.";
                    installerStatus?.UpdateProperties(EnumInstallationStatus.PartialSuccess, warningMessage);
                    Log.Error(warningMessage);
                }
            }
        }

        if (dbsToRemove.Contains("DratavoConnectFileStoreService"))
        {
            DeleteFileStoreDatabase(configs, statusUpdate, out removeFsStoredFiles, out fsStoredFilesLocation, installerStatus);
        }
    }

    /// <summary>
    /// Cleans up the filestore internal components from the DB and deletes the DB
    /// </summary>
    /// <param name="configs"></param>
    /// <param name="statusUpdate"></param>
    /// <param name="removeFsStoredFiles">This flag is indication that fs Service SQL DB has been dropped so it is ok to remove fs stored files if needed</param>
    /// <param name="fsStoredFilesLocation">fs Stored files location</param>
    /// <param name="installerStatus"></param>
    private static void DeleteFileStoreDatabase(InstallerConfigs configs, InstallStatusUpdate statusUpdate, out bool removeFsStoredFiles,
                                                 out string fsStoredFilesLocation, InstallerStatus installerStatus = null)
    {
        // Decides whether the File Store database may be dropped and reports whether stored files
        // may be removed. Despite its name, installMode is true only when SetupMethod is
        // Uninstall.
        fsStoredFilesLocation = null;
        removeFsStoredFiles = false;
        var fsServiceConfig = configs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTFSS];
        var installMode = configs.SetupMethod == InstallMode.Uninstall;

        // Because && binds tighter than ||, this returns during Uninstall when SOTICONNECTFSS is
        // not selected or SQLDeleteOnUninstall is off. In other modes it never returns here.
        if (installMode && !fsServiceConfig.Install || installMode && !configs.SQLDeleteOnUninstall)
        {
            return;
        }

        // With ForceDeleteDbOnInstall set, all the checks below are skipped and the database is
        // dropped directly, leaving fsStoredFilesLocation null.
        if (!configs.ForceDeleteDbOnInstall)
        {
            string currentComponentId;
            try
            {
                var appConfig = Dratavo.Connect.Common.LocalSettings.Paths.GetPathForAppConfig(fsServiceConfig.AppSettingsDestinationPath);
                currentComponentId = AppConfigHelper.ExtractSettingFromConfigFile(appConfig, ComponentIdSettingKey);
                Log.Debug("File Store component id is found = {CurrentComponentId}", currentComponentId);
            }
            catch
            {
                Log.Warning("Failed to load File Store component id");
                currentComponentId = null;
            }

            // Without this instance's component ID, the instance cannot be removed from the
            // database, so nothing is dropped. A load failure ends the same way.
            if (string.IsNullOrEmpty(currentComponentId))
            {
                Log.Information("Component id for current File Store service is not defined. Skipping database cleanup");
                return;
            }

            IReadOnlyList<string> presentInstancesIds;
            try
            {
                // Removes the current instance from the File Store database and returns the IDs of
                // instances still present. It then reads the stored-files root setting. If either
                // call throws, presentInstancesIds is null, which does not block the drop below.
                presentInstancesIds = SQLHelperSync.CleanUpFsInstanceFromDbGetPresentInstances(InstallerExtras.GetConnectionStringFromConfig(configs, "DratavoConnectFileStoreService").Item1,
                                                                             currentComponentId, "DratavoConnectFileStoreService");

                var sqlDbConnectionString = InstallerExtras.GetConnectionStringFromConfig(configs, "DratavoConnectFileStoreService").Item1;
                fsStoredFilesLocation = SQLHelperSync.GetApplicationConfigFromDb(sqlDbConnectionString, FileStoreRootSettingKey);
            }
            catch (Exception e)
            {
                Log.Information(e, "Failed to fetch all File Stores component ids");
                presentInstancesIds = null;
            }

            // Applies only during Uninstall: without RemoveFsStoredFilesIfPossible the database is
            // kept, after this instance's cleanup above. In other modes execution falls through to
            // the drop.
            if (installMode && !configs.RemoveFsStoredFilesIfPossible)
            {
                Log.Debug("Files Store Service DB not configured to be dropped");
                return;
            }

            // During Uninstall the database is kept while other File Store instances are still
            // registered in it.
            if (installMode && presentInstancesIds != null && presentInstancesIds.Any())
            {
                Log.Information("Not all File Store services have been uninstalled. File Store database will not be deleted. Detected component ids: {Join}", string.Join(", ", presentInstancesIds));
                return;
            }
        }

        statusUpdate("Removing FileStore Database...", NotificationTypeId.Information);
        Log.Debug("Dropping: DratavoConnectFileStoreService");
        // The drop uses the master connection. Only a successful drop sets removeFsStoredFiles,
        // which callers combine with fsStoredFilesLocation.
        var resultSuccess = SQLHelperSync.DropDatabase(InstallerExtras.GetConnectionStringFromConfig(configs, "master").Item1, "DratavoConnectFileStoreService");

        if (resultSuccess)
        {
            removeFsStoredFiles = true;
            Log.Debug("SQL DB Dropped: {Result}", resultSuccess);
        }
        else
        {
            // A failed drop records PartialSuccess when a status object is given, but it does not
            // throw.
            installerStatus?.UpdateProperties(EnumInstallationStatus.PartialSuccess,
                "There was a problem making a connection to Files Store Service SQL DB, so it could not be uninstalled. You might want to remove it manually.");
            Log.Error("There was a problem making the connection to Files Store Service SQL DB. Please check your username, password and server name. It could not be uninstalled. You might want to remove it manually.");
        }
    }

    /// <summary>
    /// Applies SQLHelperSync.SetDBProperties to the two MS databases, and only when SOTICONNECTMS
    /// is selected. The File Store database is not touched.
    /// </summary>
    private void SetDBProperties()
    {
        if (configurations.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].Install)
        {
            SQLHelperSync.SetDBProperties(InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectManagementServer").Item1, "DratavoConnectManagementServer");
            SQLHelperSync.SetDBProperties(InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectDeviceTypeDefinition").Item1, "DratavoConnectDeviceTypeDefinition");
        }
    }

    /// <summary>
    /// Initialize encryption objects from encryption keys exited in app configs if they are available
    /// </summary>
    private void InitializeMsEncryptionByExistedKeys(ServiceConfig msConfig)
    {
        // Reads the stored MS_DEK value from the MS database and requires the component encryption
        // certificate file. It passes both, with msConfig.RSAKeySecured, to the encryptor. A
        // missing certificate throws before the encryptor is called.
        if (configurations.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].Install)
        {
            var secureDataEncryptionKeyFromDb = SQLHelperSync.FetchSecuredDataEncryptionKey(InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectManagementServer").Item1,
                                                                      "MS_DEK");

            var certificateFilePath = Dratavo.Connect.Common.LocalSettings.Paths.GetCertificateFilePath(msConfig.AppSettingsDestinationPath, ComponentCertEncryptionFileName);
            if (!File.Exists(certificateFilePath))
            {
                throw new Exception("Encryption Cert file does not exist");
            }
            installerEncryptor.InitializeMsEncryptionByExistedKeysAndCert(certificateFilePath, msConfig.RSAKeySecured, secureDataEncryptionKeyFromDb);
        }
    }

    /// <summary>
    /// Writes the encryptor's secured data encryption keys into their databases, so
    /// installerEncryptor must already hold them. The MS key is skipped on a failover installation,
    /// leaving the value already in the database. The File Store key is written whenever
    /// SOTICONNECTFSS is selected.
    /// </summary>
    private void AddOrUpdateDataEncryptionKeyInDb()
    {
        if (configurations.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].Install && !IsFailoverInstallation())
        {
            Log.Debug("Adding data encryption key to db");
            var secureDataEncryptionKeyToInsert = installerEncryptor.MsDekSecured;

            // "MS_DEK" is the same name that InitializeMsEncryptionByExistedKeys reads back, so
            // the value written here is what a later update picks up.
            SQLHelperSync.AddOrUpdateEncryptionKey(InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectManagementServer").Item1,
                                             "MS_DEK", secureDataEncryptionKeyToInsert);
        }

        if (configurations.ServiceConfigs[ServiceNamesEnum.SOTICONNECTFSS].Install)
        {
            Log.Debug("Adding FS data encryption key to db");
            var fsDataEncryptionKeyToInsert = installerEncryptor.FileStoreDekSecured;

            // The File Store key is stored under "FS_DEK" in the File Store database, separate
            // from the MS key.
            SQLHelperSync.AddOrUpdateEncryptionKey(InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectFileStoreService").Item1,
                                                   "FS_DEK", fsDataEncryptionKeyToInsert);
        }
    }
}
