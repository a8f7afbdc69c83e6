/*
 * Creates, updates and restores encrypted clone archives of a Connect installation on Windows.
 * Creating an archive builds a ClonePackage, generates a fresh encryption key and stores both the
 * key and the exported archive name in InstallerConfigs. Updating re-exports an already loaded
 * package with that same key and name. Restore works on an extracted package in a fixed order:
 * optionally replace the Connect SQL databases, rewrite encryption, connection-string and service
 * settings inside the extracted files through a FileContainer path mapping, move the files into
 * place, then install services, add firewall rules and start the services. If any restore step
 * throws, a best-effort cleanup undoes these steps and the original exception is rethrown; the
 * package's CloneContext carries the shared state (configs, status callback, temp paths,
 * manifest).
 */
using System.Reflection;
using System.Runtime.Versioning;
using Microsoft.AspNetCore.Identity;
using Serilog;
using Serilog.Events;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Cloning;
using Dratavo.IoT.Common.Encryption;
using Dratavo.IoT.Common.HostAccess;
using Dratavo.IoT.Common.Installer;
using Dratavo.IoT.Common.LocalSettings;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Installer.Common.Actions;
using Dratavo.IoT.Installer.Common.Configuration;
using Dratavo.IoT.Installer.Common.Services.Clusterization;

namespace Dratavo.IoT.Installer.Common.Services.Cloning;

[SupportedOSPlatform("windows")]
public class CloneService(
    InstallerActionFactory actionFactory,
    UtilityService utilityService,
    IConnectionStringService connectionStringService,
    IWatchdogService watchdogService)
{
    /// <summary>
    /// Static logger tied to the declaring type (CloneService), shared by all instances and by the
    /// static helpers below.
    /// </summary>
    private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    /// The primary-constructor parameters are copied into read-only properties so every method uses
    /// the same injected services.
    /// </summary>
    private InstallerActionFactory ActionFactory { get; } = actionFactory;
    private UtilityService UtilityService { get; } = utilityService;
    private IConnectionStringService ConnectionStringService { get; } = connectionStringService;
    private IWatchdogService WatchdogService { get; } = watchdogService;


    /// <summary>
    /// Returns the package's manual-action display string and mutates installerConfigs.
    /// CloneArchiveEncryptionKey is replaced with a newly generated key and CloneArchiveName is set
    /// to the name the export reports. UpdateCloneAsync later reads both values, so an update needs
    /// configs that have already been through this method. Any exception is logged and rethrown
    /// unchanged.
    /// </summary>
    public async Task<string> CreateCloneAsync(InstallerConfigs installerConfigs, Installer.InstallStatusUpdate statusUpdate, CancellationToken ct = default)
    {
        Log.Information("Creating clone archive...");
        try
        {
            // The package is disposed when this block exits, after the export has completed or
            // after an exception.
            using var clonePackage = new ClonePackage(installerConfigs, ActionFactory, installerConfigs.CloneArchivePath, statusUpdate);
            await clonePackage.CreateAsync(ct);
            // CreateAsync is given the token but may return normally on cancellation, so the token
            // is checked again before a key is generated and anything is exported.
            ct.ThrowIfCancellationRequested();
            // A new key is generated on every call, so each created archive is encrypted with its
            // own key.
            installerConfigs.CloneArchiveEncryptionKey = NgEncryptionHelper.CreateEncryptionKeyBytes();
            installerConfigs.CloneArchiveName = await clonePackage.ExportEncryptedPackageAsync(installerConfigs.CloneArchivePath, installerConfigs.CloneArchiveEncryptionKey);
            return clonePackage.GetManualActionDisplayString();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Exception creating clone archive");
            throw;
        }
    }

    /// <summary>
    /// Re-exports an existing, already loaded package after letting it add this installation. It
    /// reuses the key and archive name already held in installerConfigs, with the extension
    /// stripped from the name, instead of generating new ones. When statusUpdate is null the
    /// package keeps the callback it already had.
    /// </summary>
    public async Task<string> UpdateCloneAsync(InstallerConfigs installerConfigs, ClonePackage clonePackage, Installer.InstallStatusUpdate? statusUpdate = null, CancellationToken ct = default)
    {
        try
        {
            Log.Information("Updating existing clone archive with this installation...");
            // The package context is pointed at the current configs before UpdateAsync so the
            // update reads this installation's settings.
            clonePackage.Context.InstallerConfigs = installerConfigs;
            if (statusUpdate != null)
            {
                clonePackage.Context.StatusUpdate = statusUpdate;
            }
            // UpdateAsync takes no token, so cancellation is only honoured just before and just
            // after it.
            ct.ThrowIfCancellationRequested();
            await clonePackage.UpdateAsync();
            ct.ThrowIfCancellationRequested();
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
    /// Restores the instance named by SelectedInstanceToRestore from an extracted package. The
    /// order matters: the databases come first, then settings are rewritten inside the extracted
    /// temp files, and only then are the files moved into place and the services installed and
    /// started. Nothing changes on the machine when the package is null. Any failure after the
    /// setup triggers CleanupRestoreOnErrorAsync and then rethrows.
    /// </summary>
    public async Task RestoreCloneAsync(InstallerConfigs installerConfigs, ClonePackage? clonePackage, Installer.InstallStatusUpdate statusUpdate, CancellationToken ct = default)
    {
        if (clonePackage == null)
        {
            throw new InvalidOperationException("Missing extracted clone package");
        }

        Log.Information("Restoring Connect installation from backup instance {InstanceName}...", installerConfigs.SelectedInstanceToRestore);
        // The context is given the caller's configs so the helpers below that read
        // ctx.InstallerConfigs or ctx.StatusUpdate see this restore's settings.
        clonePackage.Context.InstallerConfigs = installerConfigs;
        if (statusUpdate != null)
        {
            statusUpdate.Invoke($"Restoring Connect installation from backup instance {installerConfigs.SelectedInstanceToRestore}...", NotificationTypeId.Information);
            clonePackage.Context.StatusUpdate = statusUpdate;
        }

        var ctx = clonePackage.Context;

        // Maps the live install directory and the Connect data directory to their extracted copies
        // under TempDir. ConfigureXxx calls and ResolvePath given this container can then address
        // the temp copies before those copies are moved into place in step 3.
        var container = new FileContainer(ctx.TempDir);
        container.AddFolderMapping(installerConfigs.InstallDir, ctx.GetTempPathProgramFiles().TrimPrefix(ctx.TempDir));
        container.AddFolderMapping(Paths.GetPathConnect(), ctx.GetTempPathProgramData(installerConfigs.SelectedInstanceToRestore).TrimPrefix(ctx.TempDir));

        // The action factory is set to the product version recorded in the backup before any
        // service is configured or installed.
        ActionFactory.SetCompatibilityVersion(ctx.CommonProductVersion);
        // Only components whose machine name matches the selected instance are restored. The list
        // is materialised because it is counted, enumerated several times and passed on to
        // cleanup.
        var componentsToInstall = ctx.GetComponentsByMachineName(installerConfigs.SelectedInstanceToRestore).ToList();
        
        var serviceDescriptions = ToServiceDescriptions(componentsToInstall).ToList();
        
        // Decided per instance from the backup. When false, the database steps are skipped both
        // here and in cleanup.
        var isRestoringSqlBackup = ctx.IsRestoringSqlBackups(installerConfigs.SelectedInstanceToRestore);
        try
        {
            ct.ThrowIfCancellationRequested();
            // Step 1 - init SQL
            if (isRestoringSqlBackup)
            {
                await CleanupExistingDbsForRestoreAsync(installerConfigs, ctx);
                await RestoreSqlServerFromBackupAsync(installerConfigs, ctx);
            }

            // With no components for this instance, only the SQL step can run. Certificates,
            // settings, files, services and firewall rules are then left untouched.
            if (componentsToInstall.Count > 0)
            {
                // Step 2 - inject certificates - reuse using existing certificate
                var installerEncryptor = new InstallerEncryptor();
                // Must run before the MS and FS configuration below, because it loads the
                // backed-up keys into installerEncryptor, which those calls receive.
                ReuseEncryptionKeysForRestore(installerConfigs, installerEncryptor, ctx, container);

                ct.ThrowIfCancellationRequested();
                // Step 2.1 - change connection string
                // MS
                if (installerConfigs.ServiceConfigs.TryGetValue(ServiceNamesEnum.SOTICONNECTMS, out var msConf) && msConf.Install)
                {
                    msConf.ConfigOverrides["webServerRoot"] = Paths.BuildPathWebServerRoot(installerConfigs.InstallDir);
                    // The cluster port comes from the stored DB overrides; a value that does not
                    // parse falls back to 4651, e.g. "abc" gives 4651 while "5000" gives 5000.
                    if (!int.TryParse(msConf.ConfigInDbOverrides["ms_listenTo_cluster_port"], out var clusterPort))
                    {
                        clusterPort = 4651;
                    }

                    // The first certificate to import is taken as the HTTP certificate, or null
                    // when the list is empty.
                    var httpInfo = msConf.CertificatesToImport.FirstOrDefault();
                    // Queries the MS database from the configured connection string, so it runs
                    // after the SQL restore of step 1 when that step took place.
                    var isFirstMs = await IsRestoringFirstMsInClusterAsync(installerConfigs, ctx).ConfigureAwait(false);
                    ct.ThrowIfCancellationRequested();

                    // Only the MS and LS service descriptions get the new SQL host and credentials
                    // here; the FS service is handled separately below with a different final
                    // flag.
                    await ConnectionStringService.ChangeConnectionStringAsync(serviceDescriptions.Where(x => x.ServiceName is "SOTICONNECTMS" or "SOTICONNECTLS"),
                        installerConfigs.SQLServerHost,
                        installerConfigs.SQLUsername,
                        installerConfigs.SQLPassword,
                        installerConfigs.SQLIntegratedSecurity,
                        (msg) => { statusUpdate.Invoke(msg, NotificationTypeId.Information); }, false, container, true);

                    ct.ThrowIfCancellationRequested();
                    await UtilityService.ConfigureManagementServiceAsync(installerConfigs, installerEncryptor, installerConfigs.InstanceHostName,
                        installerConfigs.ClusterHostName, clusterPort,
                        httpInfo, (msg) => { statusUpdate.Invoke(msg, NotificationTypeId.Information); }, false, container, isFirstMs, null);
                }

                ct.ThrowIfCancellationRequested();
                // FileStore
                if (installerConfigs.ServiceConfigs.TryGetValue(ServiceNamesEnum.SOTICONNECTFSS, out var fsConf) && fsConf.Install)
                {
                    // Unparsable ports fall back to 4650 for HTTP and 4646 for HTTPS.
                    if (!int.TryParse(fsConf.ConfigInDbOverrides["PortHttp"], out var clusterPort))
                    {
                        clusterPort = 4650;
                    }

                    if (!int.TryParse(fsConf.ConfigInDbOverrides["PortHttps"], out int httpsPort))
                    {
                        httpsPort = 4646;
                    }

                    // If LogServicePort does not parse, lsPort stays 0 and 0 is passed on as the
                    // log service port.
                    int.TryParse(fsConf.LogServicePort, out var lsPort);

                    // The FS needs two certificates, told apart by IsCustomRoot: the first
                    // custom-root entry is the root and the first other entry is the HTTP
                    // certificate. If either is absent the restore fails here and cleanup runs.
                    var httpInfo = fsConf.CertificatesToImport.FirstOrDefault(x => x.IsCustomRoot);
                    var httpCert = fsConf.CertificatesToImport.FirstOrDefault(x => !x.IsCustomRoot);

                    if (httpInfo == null)
                    {
                        throw new Exception("Missing FS root cert");
                    }

                    if (httpCert == null)
                    {
                        throw new Exception("Missing FS http cert");
                    }

                    ct.ThrowIfCancellationRequested();
                    await ConnectionStringService.ChangeConnectionStringAsync(serviceDescriptions.Where(x => x.ServiceName is "SOTICONNECTFSS"),
                        installerConfigs.SQLServerHost,
                        installerConfigs.SQLUsername,
                        installerConfigs.SQLPassword,
                        installerConfigs.SQLIntegratedSecurity,
                        (msg) => { statusUpdate.Invoke(msg, NotificationTypeId.Information); }, false, container, false);

                    ct.ThrowIfCancellationRequested();
                    await UtilityService.ConfigureFileStoreServiceAsync(installerConfigs, installerEncryptor, installerConfigs.InstanceHostName,
                        installerConfigs.ClusterHostName, httpsPort, clusterPort, fsConf.LogServiceIp,
                        lsPort, fsConf.ConfigInDbOverrides["RootFolderName"],
                        httpInfo, httpCert, (msg) => { statusUpdate.Invoke(msg, NotificationTypeId.Information); }, false, container);
                }

                // Step 2.2 - configure PA
                var paServices = installerConfigs.ServiceConfigs.Where(x => x.Key.ToString().StartsWith("SOTICONNECTPA") && x.Value.Install);
                // PA services are selected by enum name prefix, so any installed service whose
                // name starts with SOTICONNECTPA, including SOTICONNECTPA_REST, goes through this
                // loop.
                foreach (var (paServiceName, paConf) in paServices)
                {
                    int.TryParse(paConf.LogServicePort, out var lsPort);
                    // msPort becomes 0 when pa_connectTo_ms_port does not parse.
                    int.TryParse(paConf.ConfigOverrides["pa_connectTo_ms_port"], out var msPort);
                    ct.ThrowIfCancellationRequested();
                    await UtilityService.ConfigureProtocolAdapterAsync(installerConfigs, paServiceName, paConf.ConfigOverrides["oneTimeInitSettings.overridePaName"],
                        paConf.ConfigOverrides["pa_connectTo_ms_ip"], msPort, paConf.LogServiceIp, lsPort,
                        (msg) => { statusUpdate.Invoke(msg, NotificationTypeId.Information); }, false, container);

                    // Step 2.3 - update PA certificates
                    statusUpdate?.Invoke("Configure certificates...", NotificationTypeId.Information);
                    // Runs for each PA after its settings were written, against the same container
                    // so the extracted files are the ones changed.
                    await UtilityService.ConfigurePaCertsAsync(installerConfigs, paServiceName, container);

                    // Step 2.3 - configure WHR
                    if (paServiceName == ServiceNamesEnum.SOTICONNECTPA_REST)
                    {
                        // Only the REST PA gets the whr_url setting applied.
                        await UtilityService.ConfigureRestPaWhrAsync(installerConfigs, paConf.ConfigOverrides["whr_url"], container);
                    }
                }


                // Step 3 - replace Program Files and Program Data content and start THEN with their respective services
                ct.ThrowIfCancellationRequested();
                if (componentsToInstall.Count > 0)
                {
                    // Moves each component's Program Files folders from the temp tree into
                    // InstallDir after all the settings edits above were made on the temp copies.
                    RestoreProgramFilesFromBackup(installerConfigs, ctx, componentsToInstall);
                }

                statusUpdate.Invoke("Restoring Program Data from backup. This can take a few minutes...", NotificationTypeId.Information);
                var pathProgramData = ctx.GetTempPathProgramData(installerConfigs.SelectedInstanceToRestore);
                // With CloneSkipLogs set, the predicate built for ignoring logs is used; otherwise
                // the one for admin utility logs is used. It is the same predicate that cleanup
                // uses when moving data back.
                var predicate = installerConfigs.CloneSkipLogs ? ClonePackage.PredicateIgnoreLogs : ClonePackage.PredicateIgnoreAdminUtilityLogs;
                // Moves the selected instance's extracted Program Data into the live Connect data
                // folder. After this the temp copy no longer holds those files, which is why
                // cleanup moves them back.
                FileSystem.MoveDirectoryContentsUnsafe(pathProgramData, Paths.GetPathConnect(), true, predicate);

                // Component service names must match ServiceNamesEnum members exactly; Enum.Parse
                // throws on any other name, which sends the restore into cleanup.
                var serviceNames = componentsToInstall.Select(x => Enum.Parse<ServiceNamesEnum>(x.ServiceName));
                // Services are installed only after their files are in place, using the product
                // version from the backup.
                Installer.InstallSelectedServices_ExternalInstallUtil(installerConfigs, serviceNames, true, statusUpdate, ctx.CommonProductVersion);

                RestoreFirewallFromBackup(installerConfigs, ctx);

                // Services are started one by one in the order the manifest lists the components,
                // only after the firewall rules are restored.
                foreach (var c in componentsToInstall)
                {
                    statusUpdate.Invoke("Starting " + c.DisplayName + "...", NotificationTypeId.Information);
                    WatchdogService.StartService(c.ServiceName);
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Restore failed");
            // Cleanup catches its own errors, so the exception that is rethrown afterwards is
            // always the original restore failure.
            await CleanupRestoreOnErrorAsync(installerConfigs, ctx, componentsToInstall);
            throw;
        }
    }

    /// <summary>
    /// Returns the cluster helper's answer computed from the MS connection string. HasMsCluster
    /// only decides which debug message is logged and does not change the result.
    /// </summary>
    private static async Task<bool> IsRestoringFirstMsInClusterAsync(InstallerConfigs installerConfigs, CloneContext context)
    {
        var isFirstMs = await MsClusterizationHelpers.IsRestoringFirstMsInClusterAsync(InstallerExtras.GetConnectionStringFromConfig(installerConfigs, "DratavoConnectManagementServer").ConnectionString);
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
    /// For each component and each of its Program Files folder names, moves tempProgramFiles/name
    /// into InstallDir/name. If a component has folders A and B, two moves run, each with its own
    /// status message. Each move takes the files out of the temp tree.
    /// </summary>
    public void RestoreProgramFilesFromBackup(InstallerConfigs installerConfigs, CloneContext context, IEnumerable<ConnectComponentInfo> componentsToInstall)
    {
        var tempPathProgramFiles = context.GetTempPathProgramFiles();
        var installDir = installerConfigs.InstallDir;
        foreach (var component in componentsToInstall)
        {
            foreach (var folderName in component.GetProgramFilesFolderNames())
            {
                var tempPathSource = Path.Combine(tempPathProgramFiles, folderName);
                var tempInstallDir = Path.Combine(installDir, folderName);

                // Note: original folder may not exist if the product was uninstall but settings kept (false-one). Just replace it anyway

                context.StatusUpdate($"Restoring Program Files to {tempInstallDir}, this can take a few minutes...", NotificationTypeId.Information);
                FileSystem.MoveDirectoryContentsUnsafe(tempPathSource, tempInstallDir);
            }
        }
    }

    /// <summary>
    /// Looks up any existing databases in the ConnectDbs.All set through the master connection.
    /// None found means nothing happens. If some are found and SQLDeleteExistingOnInstall is false,
    /// the user is told and an exception aborts the restore. Otherwise all found databases are
    /// deleted and the result outputs of the delete are discarded.
    /// </summary>
    public async Task CleanupExistingDbsForRestoreAsync(InstallerConfigs installerConfigs, CloneContext context)
    {
        // Step 0 - prerequisites
        // Check if there are existing Connect DBs
        var existingDbs = await SQLHelper.GetDatabasesNamesAsync(InstallerExtras.GetConnectionStringFromConfig(installerConfigs, "master").ConnectionString, ConnectDbs.All);
        if (existingDbs.Length > 0)
        {
            if (installerConfigs.SQLDeleteExistingOnInstall == false)
            {
                var errorMessage = "Existing Connect DBs were identified and user chose to not erase the data. Aborting the installation";
                Log.Error(errorMessage);
                context.StatusUpdate.Invoke(errorMessage, NotificationTypeId.Information);
                throw new Exception(errorMessage);
            }

            Log.Information("Connect DBs were found. Removing old data");
            context.StatusUpdate.Invoke("Connect DBs were found. Removing old data", NotificationTypeId.Information);
            Log.Information("Databases to cleanup: {Join}", String.Join(" ,", existingDbs));
            // Deletes every database found, passing the context callback so progress reaches the
            // same status display.
            Installer.DeleteSQLDatabases(installerConfigs, existingDbs, true, context.StatusUpdate, out _, out _);
        }
    }

    /// <summary>
    /// Restores each database listed in the manifest from its backup file under the temp DB backup
    /// folder, then applies that database's recorded properties. After all databases, the
    /// server-wide properties from the manifest are applied. Unless RestoreSkipResetAdminUser is
    /// set, an Administrator user is then added to the MS database with the configured initial
    /// credentials.
    /// </summary>
    public async Task RestoreSqlServerFromBackupAsync(InstallerConfigs installerConfigs, CloneContext context)
    {
        // Step 1 - restore DBs
        var connectionString = InstallerExtras.GetConnectionStringFromConfig(installerConfigs, "master").ConnectionString;
        var backupDbPath = context.GetTempPathDbBackups();
        foreach (var db in context.Manifest.Databases)
        {
            context.StatusUpdate.Invoke($"Restoring database {db.DbName}. This can take a few minutes...", NotificationTypeId.Information);
            var backupDbFilePath = Path.Combine(backupDbPath, db.BackupName);
            // Only the SQL Server service account (NT SERVICE\MSSQLSERVER, or
            // NT SERVICE\MSSQL$<instance> for a named instance) is let read the backup file before
            // SQL Server reads it during the restore. Other local accounts get no access.
            var sqlServiceName = (string)await SQLHelper.ExecQueryScalarAsync(connectionString, "SELECT @@SERVICENAME");
            var backupFileInfo = new FileInfo(backupDbFilePath);
            var backupFileSecurity = backupFileInfo.GetAccessControl();
            backupFileSecurity.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(
                new System.Security.Principal.NTAccount("NT SERVICE", sqlServiceName == "MSSQLSERVER" ? sqlServiceName : "MSSQL$" + sqlServiceName),
                System.Security.AccessControl.FileSystemRights.Read,
                System.Security.AccessControl.AccessControlType.Allow));
            // The changed ACL is written back to the extracted backup file before the restore call
            // that needs to read it.
            backupFileInfo.SetAccessControl(backupFileSecurity);

            await SQLHelper.RestoreDatabaseWithBackupOfAnotherServerAsync(connectionString, db.DbName, backupDbFilePath);
            // Database properties are applied after the restore, so the recorded settings replace
            // whatever the restore produced.
            await SQLHelper.SetDBPropertiesAsync(connectionString, db.DbName, db);
        }

        context.StatusUpdate.Invoke("Configuring global SQL Server properties...", NotificationTypeId.Information);
        await SQLHelper.SetSqlServerGlobalPropertiesAsync(connectionString, context.Manifest.SqlInfo.Properties);

        if (installerConfigs.RestoreSkipResetAdminUser == false)
        {
            context.StatusUpdate.Invoke("Injecting Administrator user...", NotificationTypeId.Information);
            var msConnectionString = InstallerExtras.GetConnectionStringFromConfig(installerConfigs, "DratavoConnectManagementServer").ConnectionString;
            // The password is hashed with ASP.NET Core Identity's PasswordHasher, which salts it,
            // so the stored hash differs on each run even for the same password.
            var hashedPassword = new PasswordHasher<string>().HashPassword(
                installerConfigs.InitialUserUsername,
                installerConfigs.InitialUserPassword);
            await SQLHelper.AddUserAsync(msConnectionString,
                installerConfigs.InitialUserUsername,
                hashedPassword,
                "Administrator",
                true, context.CommonProductVersion);
        }
    }

    /// <summary>
    /// For each installed service that uses certificate encryption, points its config at the
    /// certificate and secured key that came with the backup, so the restored data can still be
    /// decrypted. The FS takes its secured key from the manifest. The other services read it from
    /// their extracted appsettings and fail the restore when it is empty or the certificate file is
    /// missing. The FS and MS keys are also loaded into installerEncryptor.
    /// </summary>
    private void ReuseEncryptionKeysForRestore(InstallerConfigs installerConfigs, InstallerEncryptor installerEncryptor, CloneContext context,
        FileContainer container)
    {
        var servicesConfigsToChangeCert = installerConfigs.ServiceConfigs.Where(x => x.Value.Install);
        foreach (var (serviceName, serviceConfig) in servicesConfigsToChangeCert)
        {
            if (serviceConfig.UsesCertificateEncryption)
            {
                // override paths for existing cert
                if (serviceName == ServiceNamesEnum.SOTICONNECTFSS)
                {
                    // For the FS the override holds only the certificate file name, while other
                    // services get the full certificate path written below.
                    serviceConfig.ConfigOverrides["encryptionKeySecured"] = context.Manifest.EncryptionInfo.FsKekSecured;
                    serviceConfig.ConfigOverrides["encryptionCertificateFileName"] = "encryption-certificate.pfx";

                    // Update the encryption key values from the Connect Settings certificate choices
                    var certPath = container.ResolvePath(Paths.GetCertificateFilePath(serviceConfig.AppSettingsDestinationPath, "encryption-certificate.pfx"));
                    InstallerExtras.UseEncryptionKeysFromCustomPathFs(installerConfigs, installerEncryptor, certPath);
                }
                else
                {
                    var appSettingsPath = container.ResolvePath(Paths.GetPathForAppConfigJson(serviceConfig.AppSettingsDestinationPath));
                    // Read from the extracted appsettings file, not the live one, through the
                    // container mapping.
                    serviceConfig.RSAKeySecured = Configuration.AppConfigHelper.ExtractSettingFromConfigFile(appSettingsPath, "encryptionKeySecured");

                    var appConfigCertPath = Paths.GetCertificateFilePath(serviceConfig.AppSettingsDestinationPath, "encryption-certificate.pfx");
                    var certificatePath = container.ResolvePath(appConfigCertPath);
                    // Note: PA should also have a valid certificates in the container
                    if (string.IsNullOrWhiteSpace(serviceConfig.RSAKeySecured) || !File.Exists(certificatePath))
                    {
                        throw new InvalidOperationException("Cannot load encryption certificate. Backup is invalid");
                    }

                    Log.Information("Using existing component certificate encryption for {ServiceNamesEnum}", serviceName);
                    serviceConfig.ConfigOverrides["encryptionKeySecured"] = serviceConfig.RSAKeySecured;
                    // The unresolved live path is stored, because that is where the certificate
                    // will sit once the files are moved into place.
                    serviceConfig.ConfigOverrides["encryptionCertificateFileName"] = appConfigCertPath;

                    // Update the encryption key values from the Connect Settings certificate choices
                    if (serviceName == ServiceNamesEnum.SOTICONNECTMS)
                    {
                        // Only the MS needs its keys loaded into installerEncryptor here; other
                        // non-FS services just get the overrides.
                        InstallerExtras.UseEncryptionKeysFromCustomPathMs(installerConfigs, installerEncryptor, appSettingsPath, certificatePath);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Does nothing unless the MS is being installed. Otherwise it writes the cluster host name
    /// into the MS product information and updates the restored MS's cluster component row with the
    /// new host name, MS cluster port and backed-up product version.
    /// </summary>
    public async Task UpdateMsInfoInDbAfterRestoreAsync(InstallerConfigs installerConfigs, CloneContext context)
    {
        if (installerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].Install == false) return;

        var connectionString = InstallerExtras.GetConnectionStringFromConfig(installerConfigs, "DratavoConnectManagementServer").ConnectionString;
        /* CU-86aektrx9:
            Update the Product Information fields (aside from Server1), as these will not be restored if RestoreFromCorruptedDB is true. */
        await SQLHelper.UpdateMsProductInformationFqdnOnlyAsync(connectionString, installerConfigs.ClusterHostName);

        /* Update the old entries in the clustercomponents DB table to reflect the new hostname and port (baked into PA rl1s).

            A second PA install triggered the PingAndUpdateMSAddress flow that made it so that rl1 Web Socket Hub Host persisted,
            even though MS hostname was correct in both the DB and the rl1. The below adds another update to that flow to fix the issue. */
        var msInfo = context.Manifest.ConnectComponents.OfType<MsComponentInfo>()
            .FirstOrDefault(x => x.MachineName == installerConfigs.SelectedInstanceToRestore);
        // When no MS component in the manifest matches the selected instance, or it has no
        // ComponentId, the row update is skipped and only an error is logged; the restore is not
        // failed.
        if (!string.IsNullOrEmpty(msInfo?.ComponentId))
        {
            await SQLHelper.UpdateInstanceClusterComponentAsync(connectionString, msInfo.ComponentId,
                installerConfigs.InstanceHostName,
                MsClusterizationHelpers.GetMsClusterPort(installerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS]), msInfo.ProductVersion.ToString());
        }
        else
        {
            Log.Error("Cannot find componentId of the restored MS");
        }
    }

    /// <summary>
    /// Adds the firewall rules recorded for the selected instance's host. When the manifest has no
    /// entry for that host, nothing is added and no status message is sent.
    /// </summary>
    public void RestoreFirewallFromBackup(InstallerConfigs installerConfigs, CloneContext context)
    {
        if (context.Manifest.Hosts.TryGetValue(installerConfigs.SelectedInstanceToRestore, out var hostInfo))
        {
            context.StatusUpdate.Invoke("Restoring Firewall Rules...", NotificationTypeId.Information);
            // Rules are de-duplicated by name: if two rules share a name, only the first is added.
            foreach (var rule in hostInfo.FirewallRules.DistinctBy(x => x.RuleName))
            {
                Log.Information("Adding firewall rule {InfoRuleName} Enabled={InfoIsEnabled}", rule.RuleName, rule.IsEnabled);
                FireWallHelper.AddRule(rule);
            }
        }
    }

    /// <summary>
    /// Undoes the restore as far as it can, in reverse order: stop and uninstall the services
    /// found, remove firewall rules, drop the databases, and move Program Files and Program Data
    /// back into the temp tree. Each stage tolerates missing pieces. Any exception not handled
    /// inside is logged, so this method never throws to RestoreCloneAsync.
    /// </summary>
    private async Task CleanupRestoreOnErrorAsync(InstallerConfigs installerConfigs, CloneContext context, List<ConnectComponentInfo> componentsToInstall)
    {
        try
        {
            Log.Information("Clean up started");
            // Best-effort service cleanup attempt. If the service has not been installed, it will fail and continue
            var serviceDescriptions = await WatchdogService.GetServiceDescriptionsAsync(componentsToInstall.Select(x => x.ServiceName).ToList());

            // Only services that the watchdog reports as existing are stopped and then
            // uninstalled, so components whose services were never installed are skipped.
            if (serviceDescriptions.Count > 0)
            {
                foreach (var (serviceName, _) in serviceDescriptions)
                {
                    WatchdogService.StopService(serviceName);
                }

                Installer.UninstallServices_ExternalInstallUtil(serviceDescriptions.Values.ToList(), context.StatusUpdate);
            }

            if (context.Manifest.Hosts.TryGetValue(installerConfigs.SelectedInstanceToRestore, out var hostInfo))
            {
                context.StatusUpdate.Invoke("Removing Firewall Rules...", NotificationTypeId.Information);
                try
                {
                    // One failing rule removal ends the loop, so later rules may be left; the
                    // warning is logged and cleanup continues.
                    foreach (var rule in hostInfo.FirewallRules.DistinctBy(x => x.RuleName)) 
                        FireWallHelper.RemoveRule(rule.RuleName);
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "Failed to clean Firewall rules");
                }
            }

            // Best-effort DB cleanup attempt. If the database has not been installed, it will fail and continue
            if (context.IsRestoringSqlBackups(installerConfigs.SelectedInstanceToRestore))
            {
                // The flag is set only for the duration of the database cleanup and cleared
                // afterwards, so it does not stay set in the caller's configs after a normal run.
                installerConfigs.ForceDeleteDbOnInstall = true;
                await CleanupExistingDbsForRestoreAsync(installerConfigs, context);
                installerConfigs.ForceDeleteDbOnInstall = false;
            }

            // Best-effort copy source from TEMP attempt. If nothing was copied, it will fail and continue (customer env may have inadequate NTFS permissions)
            foreach (var componentInfo in componentsToInstall)
            {
                foreach (var folderName in componentInfo.GetProgramFilesFolderNames())
                {
                    var path = Path.Combine(installerConfigs.InstallDir, folderName);
                    if (Directory.Exists(path))
                    {
                        context.StatusUpdate.Invoke($"Cleaning {path}...", NotificationTypeId.Information);
                        try
                        {
                            // Moves installed files back under the temp Program Files tree,
                            // reversing RestoreProgramFilesFromBackup so the extracted package is
                            // again in the temp tree.
                            HostAccess.FileSystem.MoveDirectoryContentsUnsafe(path, Path.Combine(context.GetTempPathProgramFiles(), folderName));
                        }
                        catch (Exception ex)
                        {
                            Log.Warning(ex, "Failed to clean Program Files, some files maybe leftover");
                        }
                    }
                }
            }

            var pathConnect = Paths.GetPathConnect();
            if (Directory.Exists(pathConnect))
            {
                context.StatusUpdate.Invoke($"Cleaning {pathConnect}...", NotificationTypeId.Information);
                try
                {
                    // Moves the Connect data folder back to the instance's temp Program Data path,
                    // skipping what the admin utility log predicate filters out.
                    HostAccess.FileSystem.MoveDirectoryContentsUnsafe(pathConnect, context.GetTempPathProgramData(installerConfigs.SelectedInstanceToRestore),
                        true, ClonePackage.PredicateIgnoreAdminUtilityLogs);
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
            // Any other failure inside cleanup ends up here and is only logged, leaving later
            // cleanup steps undone.
            Log.Error(ex, "Cancellation requested but clean up not completed");
        }
    }


    /// <summary>
    /// Builds one ServiceDescription per component from its service name, display name and service
    /// path, with an empty string as the third value. The result is lazy and is materialised by the
    /// caller.
    /// </summary>
    private static IEnumerable<ServiceDescription> ToServiceDescriptions(IEnumerable<ConnectComponentInfo> componentInfos)
    {
        return componentInfos.Select(x => new ServiceDescription(x.ServiceName, x.DisplayName, string.Empty, x.ServicePath));
    }
}
