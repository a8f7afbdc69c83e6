/*
 * Builds, refreshes and restores encrypted clone archives of an installation, and undoes a failed
 * restore. Creating and updating hand most of the work to ClonePackage, then export the package
 * with an encryption key that is kept in InstallerConfigs. Restoring works on an already extracted
 * ClonePackage and its CloneContext. It can drop existing databases and restore SQL backups, then
 * reuse the backed-up encryption keys and reconfigure the management, file store and protocol
 * adapter services on their extracted copies. It then moves program files and program data into
 * place, installs the services, adds firewall rules and starts the services. If any restore step
 * throws, CleanupRestoreOnErrorAsync tries to reverse each of those steps before the exception is
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Cloning;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Common.HostAccess;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Installer.Common.Actions;
using Dratavo.Connect.Installer.Common.Configuration;
using Dratavo.Connect.Installer.Common.Services.Clusterization;

namespace Dratavo.Connect.Installer.Common.Services.Cloning
{
    /// <summary>
    /// Holds no per-call state apart from its injected services; each restore call reads and writes
    /// the CloneContext of the package it is given.
    /// </summary>
    public class CloneService
    {
        /// <summary>
        /// Supplies the version-specific actions (web server root, program-files folder names);
        /// RestoreCloneAsync sets its compatibility version from the backup before using it.
        /// </summary>
        private InstallerActionFactory ActionFactory { get; }
        private UtilityService UtilityService { get; }
        private IConnectionStringService ConnectionStringService { get; }
        private IWatchdogService WatchdogService { get; }
        private IServiceInstaller ServiceInstaller { get; }
        private BaseFirewallService FirewallService { get; }

        /// <summary>
        /// Stores the collaborators as they are given; none are checked for null here.
        /// </summary>
        public CloneService(InstallerActionFactory actionFactory
            , UtilityService utilityService
            , IConnectionStringService connectionStringService
            , IWatchdogService watchdogService
            , IServiceInstaller serviceInstaller
            , BaseFirewallService firewallService)
        {
            ActionFactory = actionFactory;
            UtilityService = utilityService;
            ConnectionStringService = connectionStringService;
            WatchdogService = watchdogService;
            ServiceInstaller = serviceInstaller;
            FirewallService = firewallService;
        }

        /// <summary>
        /// Returns the package's manual-action text. As side effects it sets
        /// CloneArchiveEncryptionKey and CloneArchiveName on installerConfigs, which
        /// UpdateCloneAsync later needs in order to re-export under the same key and name.
        /// </summary>
        public async Task<string> CreateCloneAsync(InstallerConfigs installerConfigs, Installer.InstallStatusUpdate statusUpdate, CancellationToken ct = default)
        {
            Log.Information("Creating clone archive...");

            try
            {
                // The using declaration disposes the package when the method leaves, whether by
                // return or by exception.
                using var clonePackage = new ClonePackage(installerConfigs, ActionFactory, installerConfigs.CloneArchivePath, ServiceInstaller, FirewallService, statusUpdate);
                await clonePackage.CreateAsync(ct);

                // Checked after the package is built and before any key is generated, so a
                // cancelled run leaves the configs' key and archive name unchanged.
                ct.ThrowIfCancellationRequested();

                // A fresh key is made for every new archive and saved into the configs; without it
                // the archive could not be updated or extracted later.
                var key = NgEncryptionHelper.CreateEncryptionKeyBytes();
                installerConfigs.CloneArchiveEncryptionKey = key;
                // The export returns the archive name it produced, and that name is written back
                // into the configs.
                installerConfigs.CloneArchiveName = await clonePackage.ExportEncryptedPackageAsync(installerConfigs.CloneArchivePath, key);

                return clonePackage.GetManualActionDisplayString();
            }
            catch (Exception ex)
            {
                // Logs and rethrows unchanged, so callers still see the original exception type.
                Log.Error(ex, "Exception creating clone archive");
                throw;
            }
        }

        /// <summary>
        /// Reuses the key and archive name already stored in installerConfigs, so it only works on
        /// configs that came through CreateCloneAsync or were loaded with those values.
        /// </summary>
        public async Task<string> UpdateCloneAsync(InstallerConfigs installerConfigs, ClonePackage clonePackage, Installer.InstallStatusUpdate? statusUpdate = null, CancellationToken ct = default)
        {
            try
            {
                Log.Information("Updating existing clone archive with this installation...");

                // Update context with new install configs for single-services updates
                clonePackage.Context.InstallerConfigs = installerConfigs;
                // The previous status callback stays in the context when none is passed.
                if (statusUpdate != null)
                {
                    clonePackage.Context.StatusUpdate = statusUpdate;
                }

                ct.ThrowIfCancellationRequested();

                // UpdateAsync takes no token, so cancellation is only honoured before and after
                // it.
                await clonePackage.UpdateAsync();

                ct.ThrowIfCancellationRequested();

                // The archive name is passed without its extension, so e.g. "site.zip" is passed
                // as "site", which keeps the same base name and key on re-export.
                await clonePackage.ExportEncryptedPackageAsync(installerConfigs.CloneArchivePath, installerConfigs.CloneArchiveEncryptionKey, Path.GetFileNameWithoutExtension(installerConfigs.CloneArchiveName));

                return clonePackage.GetManualActionDisplayString();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception appending clone archive");
                throw;
            }
        }

        /// <summary>
        /// The SQL restore runs first, then the service configuration, file moves, service install,
        /// firewall and start steps. Any exception after the component list is built triggers
        /// CleanupRestoreOnErrorAsync and is then rethrown.
        /// </summary>
        public async Task RestoreCloneAsync(InstallerConfigs installerConfigs, ClonePackage clonePackage, Installer.InstallStatusUpdate statusUpdate, CancellationToken ct = default)
        {
            if (clonePackage == null)
            {
                throw new InvalidOperationException("Missing extracted clone package");
            }

            Log.Information("Restoring Connect installation from backup instance {InstanceName}...", installerConfigs.SelectedInstanceToRestore);
            clonePackage.Context.InstallerConfigs = installerConfigs;

            if (statusUpdate != null)
            {
                statusUpdate("Restoring Connect installation from backup instance " + installerConfigs.SelectedInstanceToRestore + "...");
                clonePackage.Context.StatusUpdate = statusUpdate;
            }

            // Everything below reads the backup manifest and temp paths from this context, which
            // belongs to the extracted package.
            var context = clonePackage.Context;

            // The container is rooted at the extraction temp dir and maps the real install dir and
            // the program-data dir to their extracted copies. Configure steps receive it and
            // resolve final paths to the temp copies, so they edit files before those files are
            // moved into place.
            var container = new FileContainer(context.TempDir);
            container.AddFolderMapping(installerConfigs.InstallDir, context.GetTempPathProgramFiles().TrimPrefix(context.TempDir));
            container.AddFolderMapping(Paths.GetPathConnect(), context.GetTempPathProgramData(installerConfigs.SelectedInstanceToRestore).TrimPrefix(context.TempDir));

            // Switches the action factory to the product version recorded in the backup so that
            // folder names and web root match the backed-up files.
            ActionFactory.SetCompatibilityVersion(context.CommonProductVersion);

            // Only the components recorded for the selected backup machine are restored; an empty
            // list skips every step except the SQL restore.
            var componentsToInstall = context.GetComponentsByMachineName(installerConfigs.SelectedInstanceToRestore)
                .ToList();

            var serviceDescriptions = ToServiceDescriptions(componentsToInstall)
                .ToList();

            // Read before the try block so the choice is fixed even if configs change later.
            var restoreSqlServer = context.IsRestoringSqlBackups(installerConfigs.SelectedInstanceToRestore);
            try
            {
                ct.ThrowIfCancellationRequested();

                // Existing databases are dropped, or the restore aborts, before the backups are
                // restored over them.
                if (restoreSqlServer)
                {
                    await CleanupExistingDbsForRestoreAsync(installerConfigs, context);
                    await RestoreSqlServerFromBackupAsync(installerConfigs, context);
                }

                if (componentsToInstall.Count > 0)
                {
                    var installerEncryptor = new InstallerEncryptor();
                    // Must run before any service is configured, because it fills the
                    // encryptionKeySecured and certificate settings that the configure calls write
                    // out.
                    ReuseEncryptionKeysForRestore(installerConfigs, installerEncryptor, context, container);
                    ct.ThrowIfCancellationRequested();

                    if (installerConfigs.ServiceConfigs.TryGetValue(ServiceNamesEnum.SOTICONNECTMS, out var msServiceConfig)
                        && msServiceConfig.Install)
                    {
                        msServiceConfig.ConfigOverrides["webServerRoot"] = ActionFactory.GetNamespaceSpecificActions().BuildWebServerRoot(installerConfigs.InstallDir);

                        // A missing or unparsable value falls back to 4651; e.g. "" fails
                        // TryParse, so clusterPort becomes 4651.
                        if (!int.TryParse(msServiceConfig.ConfigInDbOverrides["ms_listenTo_cluster_port"], out var clusterPort))
                        {
                            clusterPort = 4651;
                        }

                        // Takes the first certificate to import, or null when the list is empty.
                        var httpInfo = msServiceConfig.CertificatesToImport.FirstOrDefault();
                        // The result is handed to ConfigureManagementServiceAsync as its last
                        // argument.
                        var isFirstMs = await IsRestoringFirstMsInClusterAsync(installerConfigs, context)
                            .ConfigureAwait(false);

                        ct.ThrowIfCancellationRequested();
                        // The management and log services are passed together, so both get the
                        // same SQL connection settings.
                        var msServiceDescriptions = serviceDescriptions.Where(x => x.ServiceName is "SOTICONNECTMS" or "SOTICONNECTLS");
                        await ConnectionStringService.ChangeConnectionStringAsync(msServiceDescriptions, installerConfigs.SQLServerHost, installerConfigs.SQLUsername, installerConfigs.SQLPassword, installerConfigs.SQLIntegratedSecurity, msg => statusUpdate(msg), false, container, true);

                        ct.ThrowIfCancellationRequested();
                        await UtilityService.ConfigureManagementServiceAsync(installerConfigs, installerEncryptor, installerConfigs.InstanceHostName, installerConfigs.ClusterHostName, clusterPort, httpInfo, msg => statusUpdate(msg), false, container, isFirstMs);
                    }

                    ct.ThrowIfCancellationRequested();

                    if (installerConfigs.ServiceConfigs.TryGetValue(ServiceNamesEnum.SOTICONNECTFSS, out var fsServiceConfig)
                    && fsServiceConfig.Install)
                    {
                        // Unparsable values fall back to 4650 for the HTTP/cluster port and 4646
                        // for HTTPS.
                        if (!int.TryParse(fsServiceConfig.ConfigInDbOverrides["PortHttp"], out var clusterPort))
                        {
                            clusterPort = 4650;
                        }

                        if (!int.TryParse(fsServiceConfig.ConfigInDbOverrides["PortHttps"], out var httpsPort))
                        {
                            httpsPort = 4646;
                        }

                        // The result of TryParse is ignored, so an empty or bad LogServicePort
                        // becomes 0.
                        int.TryParse(fsServiceConfig.LogServicePort, out var lsPort);

                        // The first custom-root certificate is used as the root and the first
                        // non-root one as the HTTP certificate; both must exist, otherwise the
                        // restore throws and cleanup runs.
                        var httpInfo = fsServiceConfig.CertificatesToImport.FirstOrDefault(x => x.IsCustomRoot);
                        var httpCert = fsServiceConfig.CertificatesToImport.FirstOrDefault(x => !x.IsCustomRoot);
                        if (httpInfo == null)
                        {
                            throw new Exception("Missing FS root cert");
                        }

                        if (httpCert == null)
                        {
                            throw new Exception("Missing FS http cert");
                        }

                        ct.ThrowIfCancellationRequested();

                        var fsServiceDescriptions = serviceDescriptions.Where(x => x.ServiceName == "SOTICONNECTFSS");
                        await ConnectionStringService.ChangeConnectionStringAsync(fsServiceDescriptions, installerConfigs.SQLServerHost, installerConfigs.SQLUsername, installerConfigs.SQLPassword, installerConfigs.SQLIntegratedSecurity, msg => statusUpdate(msg), false, container, false);

                        ct.ThrowIfCancellationRequested();
                        await UtilityService.ConfigureFileStoreServiceAsync(installerConfigs, installerEncryptor, installerConfigs.InstanceHostName, installerConfigs.ClusterHostName, httpsPort, clusterPort, fsServiceConfig.LogServiceIp, lsPort, fsServiceConfig.ConfigInDbOverrides["RootFolderName"], httpInfo, httpCert, msg => statusUpdate(msg), false, container);
                    }

                    // Picks every installed service whose enum name starts with "SOTICONNECTPA";
                    // SOTICONNECTPAREST matches this prefix, for example.
                    var paConfigs = installerConfigs.ServiceConfigs.Where(x => x.Key.ToString().StartsWith("SOTICONNECTPA") && x.Value.Install);
                    foreach (var (paServiceName, paConf) in paConfigs)
                    {
                        // Unparsable port strings give 0, as TryParse leaves the out value at 0 on
                        // failure.
                        int.TryParse(paConf.LogServicePort, out var logServicePort);
                        int.TryParse(paConf.ConfigOverrides["pa_connectTo_ms_port"], out var msPort);
                        ct.ThrowIfCancellationRequested();

                        await UtilityService.ConfigureProtocolAdapterAsync(installerConfigs, paServiceName, paConf.ConfigOverrides["oneTimeInitSettings.overridePaName"], paConf.ConfigOverrides["pa_connectTo_ms_ip"], msPort, paConf.LogServiceIp, logServicePort, msg => statusUpdate(msg), false, container);
                        statusUpdate?.Invoke("Configure certificates...");
                        await UtilityService.ConfigurePaCertsAsync(installerConfigs, paServiceName, container);

                        // Only the REST adapter gets the extra step that applies its whr_url
                        // setting.
                        if (paServiceName == ServiceNamesEnum.SOTICONNECTPAREST)
                        {
                            await UtilityService.ConfigureRestPaWhrAsync(installerConfigs, paConf.ConfigOverrides["whr_url"], container);
                        }
                    }

                    ct.ThrowIfCancellationRequested();

                    if (componentsToInstall.Count > 0)
                    {
                        // Program files are moved only after all configure steps, so the moved
                        // copies already hold the rewritten settings.
                        RestoreProgramFilesFromBackup(installerConfigs, context, componentsToInstall);
                    }

                    statusUpdate("Restoring Program Data from backup. This can take a few minutes...");

                    var tempPathProgramData = context.GetTempPathProgramData(installerConfigs.SelectedInstanceToRestore);

                    // CloneSkipLogs chooses which of ClonePackage's two filters applies while
                    // program data is moved.
                    Func<string, bool>? predicate = installerConfigs.CloneSkipLogs ? ClonePackage.PredicateIgnoreLogs : ClonePackage.PredicateIgnoreAdminUtilityLogs;
                    FileSystem.MoveDirectoryContentsUnsafe(tempPathProgramData, Paths.GetPathConnect(), true, predicate);

                    // Enum.Parse throws for a ServiceName that is not a ServiceNamesEnum member;
                    // since Select is lazy, that happens inside the install call.
                    var servicesToInstall = componentsToInstall.Select(x => Enum.Parse<ServiceNamesEnum>(x.ServiceName));
                    Installer.InstallSelectedServices_ExternalInstallUtil(installerConfigs, ServiceInstaller, servicesToInstall, true, statusUpdate, context.CommonProductVersion);

                    // Firewall rules are added after the services are installed and before they
                    // are started.
                    RestoreFirewallFromBackup(installerConfigs, context);

                    foreach (var componentInfo in componentsToInstall!)
                    {
                        statusUpdate($"Starting {componentInfo.DisplayName}...");
                        WatchdogService.StartService(componentInfo.ServiceName);
                    }
                }
            }
            catch (Exception ex)
            {
                // Cleanup runs before the rethrow, and CleanupRestoreOnErrorAsync swallows its own
                // errors, so the caller still gets the original exception.
                Log.Error(ex, "Restore failed");
                await CleanupRestoreOnErrorAsync(installerConfigs, context, componentsToInstall);
                throw;
            }
        }

        /// <summary>
        /// The result always comes from the database check; whether the manifest has an MS cluster
        /// only changes the debug message.
        /// </summary>
        private static async Task<bool> IsRestoringFirstMsInClusterAsync(InstallerConfigs installerConfigs, CloneContext context)
        {
            var msConnectionString = InstallerExtras.GetConnectionStringFromConfig(installerConfigs, "DratavoConnectManagementServer");
            var isFirstMs = await MsClusterizationHelpers.IsRestoringFirstMsInClusterAsync(msConnectionString.Item1);
            if (context.HasMsCluster())
            {
                Log.Debug("Restoring MS in cluster, isFirstMs: {IsFirstMs}", isFirstMs);
            }
            else
            {
                Log.Debug("Restoring standalone MS");
            }

            return isFirstMs;
        }

        /// <summary>
        /// Moves the program-files folders named for each component from the extracted temp tree to
        /// the same relative path under InstallDir; a component with no folder names moves nothing.
        /// </summary>
        public void RestoreProgramFilesFromBackup(InstallerConfigs installerConfigs, CloneContext context, IEnumerable<ConnectComponentInfo> componentsToInstall)
        {
            var sourceBasePath = context.GetTempPathProgramFiles();
            var destinationBasePath = installerConfigs.InstallDir;

            var namespaceSpecificActions = ActionFactory.GetNamespaceSpecificActions();

            // install only the components selected for this instance
            foreach (var comp in componentsToInstall)
            {
                var programFilesPaths = namespaceSpecificActions.GetProgramFilesFolderNames(comp);

                foreach (var path in programFilesPaths)
                {
                    var sourceComponentPath = Path.Combine(sourceBasePath, path);
                    var destinationComponentPath = Path.Combine(destinationBasePath, path);
                    context.StatusUpdate("Restoring Program Files to " + destinationComponentPath + ", this can take a few minutes...");

                    FileSystem.MoveDirectoryContentsUnsafe(sourceComponentPath, destinationComponentPath, true);
                }
            }
        }

        /// <summary>
        /// Lists the product databases on the server through the master connection. Zero found
        /// means nothing to do; otherwise it throws unless SQLDeleteExistingOnInstall allows
        /// deletion, and then drops them.
        /// </summary>
        public async Task CleanupExistingDbsForRestoreAsync(InstallerConfigs installerConfigs, CloneContext context)
        {
            var nonSysDbs = await SQLHelper.GetDatabasesNamesAsync(InstallerExtras.GetConnectionStringFromConfig(installerConfigs, "master").Item1, ConnectDbs.All);
            if (nonSysDbs.Length != 0)
            {
                if (!installerConfigs.SQLDeleteExistingOnInstall)
                {
                    var message = "Existing Connect DBs were identified and user chose to not erase the data. Aborting the installation";
                    Log.Error(message);
                    context.StatusUpdate(message);
                    // Throwing here stops the restore before any backup is applied; inside
                    // RestoreCloneAsync it also triggers the error cleanup.
                    throw new Exception(message);
                }

                Log.Information("Connect DBs were found. Removing old data");
                context.StatusUpdate("Connect DBs were found. Removing old data");

                Log.Information("Databases to cleanup: {Join}", string.Join(" ,", nonSysDbs));

                // Both out results are discarded; only exceptions from the delete are visible.
                Installer.DeleteSQLDatabases(installerConfigs, nonSysDbs, true, context.StatusUpdate, out _, out _);
            }
        }

        /// <summary>
        /// For each database in the manifest it grants SQL Server access to the extracted backup
        /// file, restores it and applies the backed-up database properties. It then sets the
        /// server-wide properties and, unless RestoreSkipResetAdminUser is set, adds an
        /// Administrator user.
        /// </summary>
        public async Task RestoreSqlServerFromBackupAsync(InstallerConfigs installerConfigs, CloneContext context)
        {
            var connectionString = InstallerExtras.GetConnectionStringFromConfig(installerConfigs, "master");
            var backupDbPath = context.GetTempPathDbBackups();
            foreach (var db in context.Manifest.Databases)
            {
                context.StatusUpdate($"Restoring database {db.DbName}. This can take a few minutes...");

                var path = Path.Combine(backupDbPath, db.BackupName);
                // Lets only SQL Server read the extracted backup file: on Windows its service
                // account (NT SERVICE\MSSQLSERVER, or NT SERVICE\MSSQL$<instance> for a named
                // instance), elsewhere the mssql user it runs as. Other local accounts get no access.
                if (OperatingSystem.IsWindows())
                {
                    // @@SERVICENAME yields the instance name, which decides which virtual service
                    // account is built on the next line.
                    var sqlServiceName = (string)await SQLHelper.ExecQueryScalarAsync(connectionString.Item1, "SELECT @@SERVICENAME");
                    var fileInfo = new FileInfo(path);
                    var fileSecurity = fileInfo.GetAccessControl();
                    fileSecurity.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(
                        new System.Security.Principal.NTAccount("NT SERVICE", sqlServiceName == "MSSQLSERVER" ? sqlServiceName : "MSSQL$" + sqlServiceName),
                        System.Security.AccessControl.FileSystemRights.Read,
                        System.Security.AccessControl.AccessControlType.Allow));
                    fileInfo.SetAccessControl(fileSecurity);
                }
                else
                {
                    FileSystem.SetUnixFileOwner(path, "mssql", "mssql");
                }

                // Access is granted before the restore because the SQL Server process reads the
                // backup file itself.
                await SQLHelper.RestoreDatabaseWithBackupOfAnotherServerAsync(
                    connectionString.Item1,
                    db.DbName,
                    path
                );
                // Properties are applied per database right after its restore, using the manifest
                // entry for that database.
                await SQLHelper.SetDBPropertiesAsync(connectionString.Item1, db.DbName, db);
            }

            context.StatusUpdate("Configuring global SQL Server properties...");
            // Server-wide settings are applied once, after all databases are restored.
            await SQLHelper.SetSqlServerGlobalPropertiesAsync(connectionString.Item1, context.Manifest.SqlInfo.Properties);

            if (!installerConfigs.RestoreSkipResetAdminUser)
            {
                context.StatusUpdate("Injecting Administrator user...");
                var msConnectionString = InstallerExtras.GetConnectionStringFromConfig(installerConfigs, "DratavoConnectManagementServer");
                // Only the hash of InitialUserPassword is sent to the management database,
                // together with the backup's product version.
                var hash = new PasswordHashingService(new PasswordHashingConfig()).HashPassword(installerConfigs.InitialUserPassword);
                await SQLHelper.AddUserAsync(msConnectionString.Item1, installerConfigs.InitialUserUsername, hash, "Administrator", true, context.CommonProductVersion);
            }
        }

        /// <summary>
        /// Sets each installed certificate-encrypted service to reuse the keys from the backup
        /// rather than new ones. Services without certificate encryption are skipped.
        /// </summary>
        private void ReuseEncryptionKeysForRestore(InstallerConfigs installerConfigs, InstallerEncryptor installerEncryptor, CloneContext context, FileContainer container)
        {
            var enabledServices = installerConfigs.ServiceConfigs.Where(x => x.Value.Install);
            foreach (var (serviceName, config) in enabledServices)
            {
                if (!config.UsesCertificateEncryption)
                {
                    continue;
                }

                // The file store takes its secured key from the manifest and a bare certificate
                // file name. The other services read the key from their backed-up app config and
                // get the certificate's full path.
                if (serviceName == ServiceNamesEnum.SOTICONNECTFSS)
                {
                    config.ConfigOverrides["encryptionKeySecured"] = context.Manifest.EncryptionInfo.FsKekSecured;
                    config.ConfigOverrides["encryptionCertificateFileName"] = "encryption-certificate.pfx";

                    // The path is resolved through the container, so it points at the certificate
                    // inside the extracted backup.
                    var certPathHost = container.ResolvePath(Paths.GetCertificateFilePath(config.AppSettingsDestinationPath, "encryption-certificate.pfx"));
                    InstallerExtras.UseEncryptionKeysFromCustomPathFs(installerConfigs, installerEncryptor, certPathHost);
                }
                else
                {
                    // The setting is read from the extracted copy of the service's app config, not
                    // from the install location.
                    var appConfigPathHost = container.ResolvePath(Paths.GetPathForAppConfigJson(config.AppSettingsDestinationPath));
                    config.RSAKeySecured = AppConfigHelper.ExtractSettingFromConfigFile(appConfigPathHost, "encryptionKeySecured");
                    var certPathContainer = Paths.GetCertificateFilePath(config.AppSettingsDestinationPath, "encryption-certificate.pfx");
                    var certPathHost = container.ResolvePath(certPathContainer);

                    // verify that service expect existing encryption key, and we have it
                    if (string.IsNullOrWhiteSpace(config.RSAKeySecured) || !File.Exists(certPathHost))
                    {
                        // An empty key or a missing certificate file aborts the restore, because
                        // the restored data could not be decrypted with new keys.
                        throw new InvalidOperationException("Cannot load encryption certificate. Backup is invalid");
                    }

                    Log.Information("Using existing component certificate encryption for {ServiceNamesEnum}", serviceName);
                    config.ConfigOverrides["encryptionKeySecured"] = config.RSAKeySecured;
                    config.ConfigOverrides["encryptionCertificateFileName"] = certPathContainer;

                    // Only the management service also loads the keys into installerEncryptor,
                    // which is later passed to the MS and FS configure calls.
                    if (serviceName == ServiceNamesEnum.SOTICONNECTMS)
                    {
                        InstallerExtras.UseEncryptionKeysFromCustomPathMs(installerConfigs, installerEncryptor, appConfigPathHost, certPathHost);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing unless the management service is being installed. The indexer needs the MS
        /// entry to be present in ServiceConfigs.
        /// </summary>
        public async Task UpdateMsInfoInDbAfterRestoreAsync(InstallerConfigs installerConfigs, CloneContext context)
        {
            if (!installerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].Install)
            {
                return;
            }

            var msConnectionString = InstallerExtras.GetConnectionStringFromConfig(installerConfigs, "DratavoConnectManagementServer").Item1;
            // Writes ClusterHostName as the product FQDN in the management database.
            await SQLHelper.UpdateMsProductInformationFqdnOnlyAsync(msConnectionString, installerConfigs.ClusterHostName);

            // Finds the first management component recorded for the restored machine, if there is
            // one.
            var msComponent = context.Manifest.ConnectComponents
                .OfType<MsComponentInfo>()
                .FirstOrDefault(x => x.MachineName == installerConfigs.SelectedInstanceToRestore);

            // The cluster component row is updated only when the component id is known; otherwise
            // the update is skipped and only an error is logged.
            if (!string.IsNullOrEmpty(msComponent?.ComponentId))
            {
                await SQLHelper.UpdateInstanceClusterComponentAsync(msConnectionString, msComponent.ComponentId, installerConfigs.InstanceHostName,
                    MsClusterizationHelpers.GetMsClusterPort(installerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS]), msComponent.ProductVersion.ToString());
            }
            else
            {
                Log.Error("Cannot find componentId of the restored MS");
            }
        }

        /// <summary>
        /// Does nothing when the manifest has no host entry for the selected instance.
        /// </summary>
        public void RestoreFirewallFromBackup(InstallerConfigs installerConfigs, CloneContext context)
        {
            if (context.Manifest.Hosts.TryGetValue(installerConfigs.SelectedInstanceToRestore, out var hostInfo))
            {
                context.StatusUpdate("Restoring Firewall Rules...");

                // DistinctBy keeps only the first rule for each rule name, so duplicate rule names
                // are added once.
                var distinctFirewallRules = hostInfo.FirewallRules.DistinctBy(x => x.RuleName).ToList();
                foreach (var info in distinctFirewallRules)
                {
                    Log.Information("Adding firewall rule {InfoRuleName} Enabled={InfoIsEnabled}", info.RuleName, info.IsEnabled);
                    context.FirewallService.AddRule(info);
                }
            }
        }

        /// <summary>
        /// Tries to reverse a partial restore in the reverse order of the restore steps. Every
        /// failure is caught and logged and nothing is thrown, so the caller's rethrow is the only
        /// exception.
        /// </summary>
        private async Task CleanupRestoreOnErrorAsync(InstallerConfigs installerConfigs, CloneContext context, List<ConnectComponentInfo> componentsToInstall)
        {
            try
            {
                Log.Information("Clean up started");
                // Only services that currently exist are stopped and uninstalled, so a failure
                // before installation skips this step.
                var existingServices = await WatchdogService.GetServiceDescriptionsAsync(componentsToInstall.Select(x => x.ServiceName).ToList());

                if (existingServices.Count > 0)
                {
                    // 1. Stop any running services
                    foreach (var serviceDescription in existingServices)
                    {
                        WatchdogService.StopService(serviceDescription.Key);
                    }

                    // 2. uninstall partially installed services
                    Installer.UninstallServices_ExternalInstallUtil(
                        ServiceInstaller, existingServices.Values.ToList(),
                        context.StatusUpdate,
                        false);
                }

                // 3. rollback firewall rules
                if (context.Manifest.Hosts.TryGetValue(installerConfigs.SelectedInstanceToRestore, out var hostInfo))
                {
                    context.StatusUpdate("Removing Firewall Rules...");
                    try
                    {
                        var distinctFirewallRules = hostInfo.FirewallRules.DistinctBy(x => x.RuleName).ToList();
                        foreach (var info in distinctFirewallRules)
                        {
                            context.FirewallService.RemoveRule(info.RuleName);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex, "Failed to clean Firewall rules");
                    }
                }

                // 4. rollback dbs
                if (context.IsRestoringSqlBackups(installerConfigs.SelectedInstanceToRestore))
                {
                    // The flag is set only around this call and reset afterwards; an exception in
                    // between leaves it set to true.
                    installerConfigs.ForceDeleteDbOnInstall = true;
                    await CleanupExistingDbsForRestoreAsync(installerConfigs, context);
                    installerConfigs.ForceDeleteDbOnInstall = false;
                }

                // 5. move programFiles to the restore dir
                var namespaceSpecificActions = ActionFactory.GetNamespaceSpecificActions();
                // Program files that reached InstallDir are moved back under the temp tree; a
                // failure for one folder is logged and the loop goes on.
                foreach (var comp in componentsToInstall)
                {
                    var restoreProgramFilesPaths = namespaceSpecificActions.GetProgramFilesFolderNames(comp);
                    foreach (var path in restoreProgramFilesPaths)
                    {
                        var restoredProgFilesPath = Path.Combine(installerConfigs.InstallDir, path);
                        if (Directory.Exists(restoredProgFilesPath))
                        {
                            context.StatusUpdate("Cleaning " + restoredProgFilesPath + "...");
                            try
                            {
                                FileSystem.MoveDirectoryContentsUnsafe(restoredProgFilesPath, Path.Combine(context.GetTempPathProgramFiles(), path), true);
                            }
                            catch (Exception ex)
                            {
                                Log.Warning(ex, "Failed to clean Program Files, some files maybe leftover");
                            }
                        }
                    }
                }

                // 6. move ProgramData to the restore dir
                var connectAppdataPath = Paths.GetPathConnect();
                if (Directory.Exists(connectAppdataPath))
                {
                    context.StatusUpdate("Cleaning " + connectAppdataPath + "...");

                    try
                    {
                        // Uses the admin-utility-logs filter whatever CloneSkipLogs says.
                        FileSystem.MoveDirectoryContentsUnsafe(connectAppdataPath, context.GetTempPathProgramData(installerConfigs.SelectedInstanceToRestore), true, ClonePackage.PredicateIgnoreAdminUtilityLogs);
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex, "Failed to clean Program Data, some files maybe leftover");
                    }
                }

                Log.Information("Clean up completed");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Cancellation requested but clean up not completed");
            }
        }

        /// <summary>
        /// Created on first use of the class, with CloneService as the logging source type.
        /// </summary>
        private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);

        /// <summary>
        /// Builds one ServiceDescription per component with an empty third field. The sequence is
        /// lazy, so callers materialise it with ToList.
        /// </summary>
        private static IEnumerable<ServiceDescription> ToServiceDescriptions(IEnumerable<ConnectComponentInfo> componentInfos)
        {
            return componentInfos.Select(x => new ServiceDescription(x.ServiceName, x.DisplayName, string.Empty, x.ServicePath));
        }
    }
}
