/*
 * Gathers a host's installation into a temporary directory, exports it as an encrypted zip
 * package, and can read such a package back in. Both constructors build one shared CloneContext
 * that every step reads and writes: the first fills it with connection strings from the installer
 * configuration, and the second fills it from a decrypted archive through LoadContext. CreateAsync
 * runs the gathering steps in a fixed order. UpdateAsync adds this host's files to an archive that
 * has already been loaded. ExportEncryptedPackageAsync then writes the manifest, zips the temp
 * directory and encrypts it, and DecryptArchiveAsync reverses that encryption. Dispose deletes the
 * temp directory.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Cloning;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.HostAccess;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Installer.Common.Actions;
using Dratavo.Connect.Installer.Common.Services.Cloning.Strategy;
using ILogger = Serilog.ILogger;
using LocalSettings = Dratavo.Connect.Common.LocalSettings;

namespace Dratavo.Connect.Installer.Common.Services.Cloning;

/// <summary>
/// The instance owns Context.TempDir, which Dispose deletes, so it must stay undisposed until
/// ExportEncryptedPackageAsync has finished reading that directory.
/// </summary>
public class ClonePackage : IDisposable
{
    /// <summary>
    /// The finished package gets ".backup", and the intermediate zip gets TempExtension
    /// ("backuptemp"): for example "Site.backup" becomes "Site.backuptemp" through
    /// Path.ChangeExtension in the export.
    /// </summary>
    private const string PackageExtension = "backup";
    public const string TempExtension = PackageExtension + "temp";

    /// <summary>
    /// Serilog logger tagged with the declaring type, so log entries from these static and instance
    /// members carry this class as their source context.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);
    public CloneContext Context { get; }
    private InstallerConfigs InstallerConfigs => Context.InstallerConfigs;
    private Installer.InstallStatusUpdate StatusUpdate => Context.StatusUpdate;

    public ClonePackage(InstallerConfigs installerConfigs,
        InstallerActionFactory actionFactory,
        string tempDir,
        IServiceInstaller serviceInstaller,
        BaseFirewallService firewallService,
        Installer.InstallStatusUpdate? statusUpdateAction = null)
    {
        // When no callback is given, the fallback delegate logs the message, so the many
        // StatusUpdate calls in this class never invoke a null delegate.
        Context = new CloneContext(tempDir)
        {
            InstallerConfigs = installerConfigs,
            InstallerActionFactory = actionFactory,
            FirewallService = firewallService,
            ServiceInstaller = serviceInstaller,
            StatusUpdate = statusUpdateAction ?? ((msg, _) => Log.Information("Status update message: {StatusUpdateMessage}", msg))
        };

        // Only Item1 of the returned tuple, the connection string, is kept. The master string is
        // used later to list databases and to request backups, while the other three are keyed by
        // database name.
        var connStrBuilder = InstallerExtras.GetConnectionStringFromConfig(installerConfigs, "master");
        Context.MasterConnStr = connStrBuilder.Item1;
        connStrBuilder = InstallerExtras.GetConnectionStringFromConfig(installerConfigs, "DratavoConnectManagementServer");
        Context.MsConnStr = connStrBuilder.Item1;
        connStrBuilder = InstallerExtras.GetConnectionStringFromConfig(installerConfigs, "DratavoConnectFileStoreService");
        Context.FsConnStr = connStrBuilder.Item1;
        connStrBuilder = InstallerExtras.GetConnectionStringFromConfig(installerConfigs, "DratavoConnectLoggingService");
        Context.LsConnStr = connStrBuilder.Item1;
    }

    /// <summary>
    /// Builds the context from an archive stream that is already decrypted. InstallerConfigs and
    /// the connection strings are not assigned here, and LoadContext supplies the manifest and the
    /// action factory.
    /// </summary>
    public ClonePackage(Stream decryptedStream,
        string tempDir,
        IServiceInstaller serviceInstaller,
        BaseFirewallService firewallService,
        Installer.InstallStatusUpdate? statusUpdateAction = null)
    {
        Context = new CloneContext(tempDir)
        {
            FirewallService = firewallService,
            ServiceInstaller = serviceInstaller,
            StatusUpdate = statusUpdateAction ?? ((msg, _) => Log.Information("Status update message: {StatusUpdateMessage}", msg))
        };
        LoadContext(decryptedStream);
    }

    /// <summary>
    /// Manifest JSON is read and written with these same options: camelCase names, case-insensitive
    /// reads, enums as strings, JSON comments skipped and a custom ProductVersion converter. This
    /// keeps the text written by ExportEncryptedPackageAsync readable by LoadContext.
    /// </summary>
    private JsonSerializerOptions ManifestSerializerOptions { get; } = new JsonSerializerOptions
    {
        PropertyNameCaseInsensitive = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        ReadCommentHandling = JsonCommentHandling.Skip,
        WriteIndented = true,
        Converters =
        {
            new JsonStringEnumConverter(),
            new ProductVersionJsonConverter(),
        },
    };

    /// <summary>
    /// The password is the Base64 form of the key. It is decoded into a buffer of
    /// Constants.Sizes.AES256 bytes, and decoding fails when the text is not valid Base64 or
    /// decodes to more bytes than the buffer holds.
    /// </summary>
    public static async Task DecryptArchiveAsync(string archivePath, string password, Stream destinationStream)
    {
        if (!File.Exists(archivePath))
        {
            throw new FileNotFoundException(archivePath);
        }

        await using var fs = File.OpenRead(archivePath);
        // An empty file is rejected before any key handling or decryption is attempted.
        if (fs.Length == 0)
        {
            throw new Exception("Invalid archive file. File is emtpy");
        }
        Log.Debug("Open read stream of file {ArchivePath}...", archivePath);
        var pwdBytes = new byte[Constants.Sizes.AES256];
        if (!Convert.TryFromBase64String(password, pwdBytes, out _))
        {
            throw new Exception("Invalid password");
        }
        Log.Debug("Decrypting backup archive...");
        // This purpose string matches the one used in ExportEncryptedPackageAsync, and both
        // sides of a round trip must use matching purposes.
        var encryptor = new NgAESDataProtector("secure backup package", pwdBytes);
        // A null result from the protector is reported as a wrong password, and nothing further is
        // done with the destination stream here.
        var decryptedStream = await encryptor.DecryptFromStreamAsync(fs, destinationStream);
        if (decryptedStream == null)
        {
            throw new Exception("Invalid password");
        }
    }

    /// <summary>
    /// Extracts the whole zip into TempDir and deserializes the manifest that
    /// ExportEncryptedPackageAsync placed at the same temp path. ExtractToDirectory without the
    /// overwrite flag throws if a file being extracted already exists there.
    /// </summary>
    private void LoadContext(Stream decryptedStream)
    {
        Directory.CreateDirectory(Context.TempDir);
        StatusUpdate($"Extracting backup archive to {Context.TempDir}...", NotificationTypeId.Information);
        ZipFile.ExtractToDirectory(decryptedStream, Context.TempDir);
        var manifestPath = Context.GetTempPathManifestFile();
        StatusUpdate("Reading manifest from archive...", NotificationTypeId.Information);
        using var fs = File.OpenRead(manifestPath);
        Context.Manifest = JsonSerializer.Deserialize<ConnectManifestInfo>(fs, ManifestSerializerOptions)!;

        // The version comes from the first listed component only, and it is null when the manifest
        // has no components. It is then either pushed into an existing factory or used to create a
        // new one.
        Context.CommonProductVersion = Context.Manifest.ConnectComponents.FirstOrDefault()?.ProductVersion;
        if (Context.InstallerActionFactory != null)
        {
            Context.InstallerActionFactory.SetCompatibilityVersion(Context.CommonProductVersion);
        }
        else
        {
            Context.InstallerActionFactory = new InstallerActionFactory(Context.CommonProductVersion);
        }
    }

    #region Update

    /// <summary>
    /// Runs the host-level steps of CreateAsync against the context that LoadContext filled. It
    /// skips the database availability, database info and database backup steps, so only this
    /// machine's services, manifest info and files are added.
    /// </summary>
    public async Task UpdateAsync()
    {
        StatusUpdate("Adding this instance to existing Connect backup archive...", NotificationTypeId.Information);
        DetermineInstalledServices();
        await AssembleManifestInfoAsync();
        await AssembleProgramFilesAsync();
        await AssembleProgramDataAsync();
        await AssembleFileStoreFilesAsync();
    }

    #endregion

    #region Request

    /// <summary>
    /// Cancellation is checked only between steps, so a step that is already running is not
    /// interrupted. The database availability step runs first because it rebuilds
    /// Manifest.Databases, which the last two steps iterate over.
    /// </summary>
    public async Task CreateAsync(CancellationToken ct)
    {
        Directory.CreateDirectory(Context.TempDir);
        StatusUpdate("Creating Connect backup archive...", NotificationTypeId.Information);
        Log.Debug("Creating Connect backup archive at {ContextTempDir}...", Context.TempDir);

        ct.ThrowIfCancellationRequested();
        await DetermineDbAvailabilityAsync();
        // The backup is aborted when either the management server or the file store database is
        // unavailable, while the logging database is not required. If listing failed, the
        // exception was only logged, so the flags keep whatever values they already had.
        if (!Context.MsDbAvailable || !Context.FsDbAvailable)
        {
            throw new Exception("Connection failed to all databases. Backup is not possible.");
        }

        ct.ThrowIfCancellationRequested();
        DetermineInstalledServices();
        await AssembleManifestInfoAsync();

        ct.ThrowIfCancellationRequested();
        await AssembleProgramFilesAsync();

        ct.ThrowIfCancellationRequested();
        await AssembleProgramDataAsync();

        ct.ThrowIfCancellationRequested();
        await AssembleFileStoreFilesAsync();

        ct.ThrowIfCancellationRequested();
        await AssembleDbInfosAsync();

        ct.ThrowIfCancellationRequested();
        await AssembleDbBackupsAsync();
    }

    private async Task DetermineDbAvailabilityAsync()
    {
        StatusUpdate("Determine Database availability...", NotificationTypeId.Information);
        try
        {
            // Only databases whose name starts with the product prefix are considered. The same
            // filtered sequence is enumerated again below for the three availability flags.
            var databases = (await SQLHelper.ListDatabasesAsync(Context.MasterConnStr!)).Where(x => x.dbname.StartsWith("DratavoConnect"));

            // The list is cleared first so that a repeated call does not add duplicate entries. A
            // database is marked Optional unless ConnectDbs.RequiredForCloning names it.
            Context.Manifest.Databases.Clear();
            foreach (var db in databases)
            {
                Context.Manifest.Databases.Add(new DatabaseInfo
                {
                    State = db.state,
                    DbName = db.dbname,
                    Optional = !ConnectDbs.RequiredForCloning.Contains(db.dbname)
                });
            }

            // A database counts as available only if it is listed with the exact state "ONLINE". A
            // database that exists in another state leaves its flag false.
            Context.MsDbAvailable = databases.Any(x => x.dbname == "DratavoConnectManagementServer" && x.state == "ONLINE");
            Context.FsDbAvailable = databases.Any(x => x.dbname == "DratavoConnectFileStoreService" && x.state == "ONLINE");
            Context.LsDbAvailable = databases.Any(x => x.dbname == "DratavoConnectLoggingService" && x.state == "ONLINE");
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Failed to connect to DB");
        }
    }

    private void DetermineInstalledServices()
    {
        StatusUpdate("Determine installed services...", NotificationTypeId.Information);
        // An empty service list is accepted only in CreateBackup mode, and the method then returns
        // early with MsInstalled and FsInstalled left unchanged. Any other setup mode throws.
        Context.InstalledServices = Context.ServiceInstaller.GetServiceInfo("SOTICONNECT");
        if (Context.InstalledServices.Count == 0)
        {
            if (InstallerConfigs.SetupMethod == InstallMode.CreateBackup)
            {
                Log.Information("No services are installed on this host. Only SQL DB backups will be performed");
                return;
            }
            else
            {
                throw new Exception("No DRATAVO Connect services installed.");
            }
        }

        Log.Debug("Installed Services:");
        foreach (var info in Context.InstalledServices)
        {
            Log.Debug("{ServiceServiceName} is installed at {ServicePathName}", info.ServiceName, info.PathName);
        }
        // Flags are set by an exact, case-sensitive comparison of service names with the enum
        // member names.
        Context.MsInstalled = Context.InstalledServices.Any(x => x.ServiceName == ServiceNamesEnum.SOTICONNECTMS.ToString());
        Context.FsInstalled = Context.InstalledServices.Any(x => x.ServiceName == ServiceNamesEnum.SOTICONNECTFSS.ToString());
    }

    private async Task AssembleManifestInfoAsync()
    {
        var manifest = Context.Manifest;
        // This timestamp also becomes the default package file name in
        // ExportEncryptedPackageAsync.
        manifest.Timestamp = DateTimeOffset.Now;
        manifest.Description = InstallerConfigs.CloneArchiveDescription;

        var strategies = new IInfoAssembleStrategy[]
        {
            new HostInfoAssemblyStrategy(),
            new SqlInfoAssemblyStrategy(),
            new EncryptionInfoAssemblyStrategy(),
            new LicenseInfoAssembleStrategy(),
            new MsInfoAssembleStrategy(),
            new FsInfoAssembleStrategy(),
            new PaInfoAssemblyStrategy(),
            new LsInfoAssembleStrategy()
        };
        // Strategies run one at a time in array order. Each receives the same Context just before
        // it executes, so it sees whatever earlier strategies stored there.
        foreach (var strategy in strategies)
        {
            StatusUpdate("Gathering information from " + strategy.Name + "...", NotificationTypeId.Information);
            strategy.Context = Context;
            await strategy.ExecuteAsync();
        }
    }

    /// <summary>
    /// Copies the local data directory into a temp folder named after this machine, so data from
    /// different hosts lands in separate folders. When the directory is absent the step does
    /// nothing.
    /// </summary>
    private async Task AssembleProgramDataAsync()
    {
        var connectDir = LocalSettings.Paths.GetPathConnect();
        if (!Directory.Exists(connectDir))
        {
            return;
        }

        var dest = Context.GetTempPathProgramData(Environment.MachineName);
        StatusUpdate($"Gathering files from {connectDir}, this may take a few minutes...", NotificationTypeId.Information);

        Directory.CreateDirectory(dest);

        // A null filter copies every file. Otherwise PredicateIgnoreLogs returns false for the
        // files that are to be left out.
        var filter = InstallerConfigs.CloneSkipLogs
            ? (Func<string, bool>)PredicateIgnoreLogs
            : null;
        FileSystem.CopyDirectoryContents(connectDir, dest, true, filter);
    }

    // Do not backup log files and zipped log buffer.
    public static bool PredicateIgnoreLogs(string filePath)
    {
        // Skip any .log file and any .zip file containing "LogBuffer"
        if (Path.GetExtension(filePath) == ".log")
        {
            // The extension checks are case-sensitive. For example "svc.log" is skipped while
            // "svc.LOG" is kept.
            return false;
        }

        // "LogBuffer_1.zip" is skipped, while "archive.zip" returns true and is kept.
        if (Path.GetExtension(filePath) == ".zip" && filePath.Contains("LogBuffer"))
        {
            return false;
        }

        return true;
    }

    // Do not backup admin utility logs.
    public static bool PredicateIgnoreAdminUtilityLogs(string filePath)
    {
        // Returns false only when both conditions hold. For example "AdminUtility\run.log" gives
        // false, but "other\run.log" and "AdminUtility\cfg.json" both give true.
        return Path.GetExtension(filePath) != ".log" || !filePath.Contains("AdminUtility");
    }

    public static bool PredicateIgnoreAdminUtilityRelated(string filePath)
    {
        // Rejects any path that contains "AdminUtility" anywhere, including in directory names,
        // using a case-sensitive match.
        return !filePath.Contains("AdminUtility");
    }

    private async Task AssembleFileStoreFilesAsync()
    {
        if (Context.FsInstalled)
        {
            // An empty root path, or the default file store location, is not copied by this step.
            var fsPath = Context.Manifest.FileStoreRootPath!;

            if (string.IsNullOrEmpty(fsPath) || fsPath == LocalSettings.Paths.GetPathFileStoreFilesDefault())
            {
                return;
            }

            StatusUpdate($"Gathering File Store files from {fsPath}, this may take some time...", NotificationTypeId.Information);

            try
            {
                var dest = Context.GetTempPathCustomFileStore();

                FileSystem.CopyDirectoryContents(fsPath, dest, true);
            }
            catch (Exception ex)
            {
                // A copy failure does not stop the backup. It is logged and added to
                // Context.Warnings, which GetManualActionDisplayString later prints for the user.
                Log.Warning(ex, "Could not back up File Store files from custom path {FileStorePath}", fsPath);
                Context.Warnings.Add("Could not back up File Store files from custom path " + fsPath + ": " + ex.Message);
            }
        }
    }
    private async Task AssembleProgramFilesAsync()
    {
        // Machine names are compared case-insensitively, so only this host's components are
        // copied, even when the manifest already lists other hosts.
        var localComponents = Context.Manifest.ConnectComponents
            .Where(x => string.Equals(x.MachineName, Environment.MachineName, StringComparison.InvariantCultureIgnoreCase));
        var nsmActions = Context.InstallerActionFactory.GetNamespaceSpecificActions();
        foreach (var info in localComponents)
        {
            // Find install dir of the component
            var installDir = info.InstallDirPath;
            if (string.IsNullOrEmpty(installDir))
            {
                // Components without an install directory are skipped with a warning rather than
                // failing the whole backup.
                Log.Warning("Cannot find install dir of {Name} {ComponentServiceName} {ComponentComponentId}. Component is not installed as a Windows Server", info.GetType().Name, info.ServiceName,
                    info.ComponentId);
                continue;
            }

            foreach (var folderName in nsmActions.GetProgramFilesFolderNames(info))
            {
                // A folder already in the temp Program Files area is copied only once, whether it
                // was shared by several components or came from a loaded archive.
                if (Context.ContainsProgramFileForComponent(folderName))
                {
                    Log.Debug("Backup already have executables for {FolderName}", folderName);
                    continue;
                }

                var src = Path.Combine(installDir, folderName);
                var dest = Path.Combine(Context.GetTempPathProgramFiles(), folderName);
                try
                {
                    StatusUpdate($"Gathering Program Files from {src}...", NotificationTypeId.Information);
                    FileSystem.CopyDirectoryContentsSkipIfExist(src, dest, true);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to copy from {SrcPath} to {DestPath}", src, dest);
                    // Unlike the file store step, a failed copy of program files aborts the whole
                    // backup.
                    throw;
                }
            }
        }
    }


    private async Task AssembleDbInfosAsync()
    {
        StatusUpdate("Gathering Connect Database information...", NotificationTypeId.Information);
        // Only databases not yet placed in the archive are queried. Each uses its own connection
        // string looked up by database name.
        foreach (var db in Context.Manifest.Databases.Where(x => x.IncludedInArchive == false))
        {
            try
            {
                var connStr = InstallerExtras.GetConnectionStringFromConfig(InstallerConfigs, db.DbName);
                db.DbSizeMb = await SQLHelper.GetDBSizeMBAsync(connStr.Item1);
                var info = await SQLHelper.GetDatabasePropertiesAsync(connStr.Item1, db.DbName);
                // Missing properties cause only that database to be skipped, while any exception
                // aborts the whole step.
                if (info == null)
                {
                    Log.Warning("No properties found for db {DbDbName}", db.DbName);
                    continue;
                }
                db.Populate(info);
                Log.Information("Information about database: {DataBase}", db);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to get information about DB {DbDbName}", db.DbName);
                throw;
            }
        }
    }

    /// <summary>
    /// Asks SQL Server to write each backup into its own backup directory, then moves the file into
    /// the temp folder. That directory path is used as a local path, so the file must be reachable
    /// from this host under the same path.
    /// </summary>
    private async Task AssembleDbBackupsAsync()
    {
        StatusUpdate("Backing up and saving DB, this may take a few minutes...", NotificationTypeId.Information);
        var dbBackupDir = Context.GetTempPathDbBackups();
        Directory.CreateDirectory(dbBackupDir);
        try
        {
            // Request backup from SQL server
            var sqlBackupDir = await SQLHelper.GetDatabaseBackupPathAsync(Context.MasterConnStr!);

            foreach (var db in Context.Manifest.Databases.Where(x => x.IncludedInArchive == false))
            {
                var name = db.DbName;
                // The file name is the database name, an underscore, the UTC time down to the
                // second, and ".bak".
                var backupName = $"{name}_{DateTime.UtcNow:yyyy-MM-dd-HH-mm-ss}.bak";
                // A false result means the database does not exist. IncludedInArchive then stays
                // false and no BackupName is recorded.
                if (!await SQLHelper.BackupDatabaseIfExistsAsync(Context.MasterConnStr!, name, backupName, true))
                {
                    Log.Debug("DB {DbName} does not exist. Backup not needed", name);
                    continue;
                }

                db.BackupName = backupName;
                var src = Path.Combine(sqlBackupDir, backupName);
                var dest = Path.Combine(dbBackupDir, backupName);
                if (File.Exists(src))
                {
                    File.Move(src, dest);
                    // Setting this flag excludes the database from later passes of this method and
                    // of AssembleDbInfosAsync.
                    db.IncludedInArchive = true;
                }
                else
                {
                    throw new Exception($"DB " + name + " backed up operation successful but the file cannot be found");
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to backup databases");
            throw;
        }
    }

    /// <summary>
    /// Writes the manifest into TempDir first so that it is inside the zip. It then zips TempDir
    /// into a temporary file, encrypts that file into the final package, and returns the file name
    /// without an extension. For example, fileName "Site" gives "destinationDir\Site.backup".
    /// </summary>
    public async Task<string> ExportEncryptedPackageAsync(string destinationDir, byte[] encryptionKey, string? fileName = null)
    {
        var manifest = Context.Manifest;
        Directory.CreateDirectory(destinationDir);
        StatusUpdate($"Exporting Backup to {destinationDir}, this may take a few minutes...", NotificationTypeId.Information);
        var manifestPath = Context.GetTempPathManifestFile();
        var manifestBytes = JsonSerializer.SerializeToUtf8Bytes(manifest, ManifestSerializerOptions);
        await File.WriteAllBytesAsync(manifestPath, manifestBytes);

        fileName ??= $"DratavoConnect_{manifest.Timestamp:yyyy-MM-dd-HH-mm-ss}";
        var packagePath = Path.Combine(destinationDir, $"{fileName}.{PackageExtension}");
        var packageTempPath = Path.ChangeExtension(packagePath, TempExtension);
        // DeleteOnClose removes the intermediate zip when zipFs is disposed at the end of the
        // method, so only the encrypted package remains.
        await using var zipFs = File.Create(packageTempPath, 4096, FileOptions.DeleteOnClose);

        ZipFile.CreateFromDirectory(Context.TempDir, zipFs);
        // The stream is rewound here because the zip was just written to it and encryption must
        // read it from the start.
        zipFs.Seek(0, SeekOrigin.Begin);
        Log.Debug("Compressed size: {Size}Mb", zipFs.Length.BytesToMegabytes());
        // This purpose string must match the one used in DecryptArchiveAsync, or the package
        // cannot be decrypted.
        var dataProtector = new NgAESDataProtector("secure backup package", encryptionKey);
        await using var encryptedFs = File.Open(packagePath, FileMode.Create, FileAccess.Write);
        await using var encryptedStream = await dataProtector.EncryptToStreamAsync(zipFs, encryptedFs);
        // The file is flushed before its length is logged, so the logged size reflects the written
        // data.
        await encryptedFs.FlushAsync();
        Log.Debug("Compressed size after encryption: {Size}Mb", encryptedFs.Length.BytesToMegabytes());

        return fileName;
    }

    /// <summary>
    /// Lists the collected warnings first, then any trust-store certificates to export manually,
    /// deduplicated by thumbprint and indented four spaces. The result is an empty string when
    /// there is neither.
    /// </summary>
    public string GetManualActionDisplayString()
    {
        var sb = new StringBuilder();

        // WARNINGS
        foreach (var warning in Context.Warnings)
        {
            sb.AppendLine(warning);
        }

        // Certificates
        var deployableCerts = Context.Manifest.Certificates
            .Where(x => x.InTrustStore)
            .DistinctBy(x => x.Thumbprint)
            .ToArray();
        if (deployableCerts.Length > 0)
        {
            sb.AppendLine("Please manually export the following certificates from Trust Store:");
            foreach (var cert in deployableCerts)
            {
                sb.AppendLine($"    {cert.Thumbprint}");
            }
        }

        return sb.ToString();

    }
    #endregion

    /// <summary>
    /// Recursively deletes the temp directory, including any extracted archive contents. A failure
    /// is only logged, so Dispose never throws for this reason.
    /// </summary>
    public void Dispose()
    {
        try
        {
            Directory.Delete(Context.TempDir, true);
        }
        catch (Exception ex)
        {
            Log.Warning("Failed to clean up temp folder {ContextTempDir}: {EMessage}", Context.TempDir, ex.Message);
        }
    }
}
