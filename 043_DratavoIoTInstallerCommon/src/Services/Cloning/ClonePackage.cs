/*
 * Builds, reads and exports an encrypted backup package of a Connect installation, using a temp
 * directory as the staging area. The first constructor resolves connection strings from installer
 * configs so CreateAsync or UpdateAsync can fill the shared CloneContext. That context holds the
 * manifest, installed services and database availability flags, and the temp directory receives
 * program files, program data, custom File Store files and database backups. The second
 * constructor takes a decrypted stream (as filled by DecryptArchiveAsync), extracts it and reads
 * the manifest back. ExportEncryptedPackageAsync writes the manifest, zips the temp directory and
 * encrypts it. Dispose deletes the temp directory, so export has to happen before disposal.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Cloning;
using Dratavo.IoT.Common.Encryption;
using Dratavo.IoT.Common.HostAccess;
using Dratavo.IoT.Common.Installer;
using Dratavo.IoT.Common.Json;
using Dratavo.IoT.Common.LocalSettings;
using Dratavo.IoT.Common.Windows;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Installer.Common.Actions;
using Dratavo.IoT.Installer.Common.Services.Cloning.Strategy;
using static Dratavo.IoT.Installer.Common.Services.Cloning.ConnectDbs;

namespace Dratavo.IoT.Installer.Common.Services.Cloning;

public class ClonePackage : IDisposable
{
    /// <summary>
    /// The logger's source context is the declaring type found by reflection, so every entry is
    /// tagged with ClonePackage.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    private const string PackageExtension = "backup";
    /// <summary>
    /// Used for the intermediate zip written beside the final package during export.
    /// </summary>
    public const string TempExtension = "backuptemp";
    public CloneContext Context { get; }

    private InstallerConfigs InstallerConfigs => Context.InstallerConfigs;
    private Installer.InstallStatusUpdate StatusUpdate => Context.StatusUpdate;

    /// <summary>
    /// The manifest is read in LoadContext and written in ExportEncryptedPackageAsync with these
    /// same options, so names are camelCase, enums are strings and product versions use the custom
    /// converter in both directions.
    /// </summary>
    private JsonSerializerOptions ManifestSerializerOptions { get; } = new()
    {
        PropertyNameCaseInsensitive = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        ReadCommentHandling = JsonCommentHandling.Skip,
        WriteIndented = true,
        Converters = {new JsonStringEnumConverter(), new ProductVersionJsonConverter()}
    };

    public ClonePackage(InstallerConfigs installerConfigs, InstallerActionFactory actionFactory, string tempDir, Installer.InstallStatusUpdate statusUpdateAction = null)
    {
        // Without a caller-supplied callback, status messages only reach the log.
        Context = new CloneContext(tempDir)
        {
            InstallerConfigs = installerConfigs,
            InstallerActionFactory = actionFactory,
            StatusUpdate = statusUpdateAction ?? new Installer.InstallStatusUpdate((string msg, NotificationTypeId _) =>
            {
                Log.Information("Status update message: {StatusUpdateMessage}", msg);
            })
        };
        // Only the connection string (Item1) of each result is kept. The master string is later
        // used to list databases, find the SQL backup directory and run backups.
        Context.MasterConnStr = InstallerExtras.GetConnectionStringFromConfig(installerConfigs, "master").Item1;
        Context.MsConnStr = InstallerExtras.GetConnectionStringFromConfig(installerConfigs, "DratavoConnectManagementServer").Item1;
        Context.FsConnStr = InstallerExtras.GetConnectionStringFromConfig(installerConfigs, "DratavoConnectFileStoreService").Item1;
        Context.LsConnStr = InstallerExtras.GetConnectionStringFromConfig(installerConfigs, "DratavoConnectLoggingService").Item1;
    }

    /// <summary>
    /// Restore-side constructor: the stream must already hold decrypted zip data. InstallerConfigs
    /// is not set here, and neither are the connection strings.
    /// </summary>
    public ClonePackage(Stream decryptedStream, string tempDir,
        Installer.InstallStatusUpdate statusUpdateAction = null)
    {
        Context = new CloneContext(tempDir) {StatusUpdate = statusUpdateAction ?? ((string msg, NotificationTypeId _) =>
        {
            Log.Information("Status update message: {StatusUpdateMessage}", msg);
        })};
        LoadContext(decryptedStream);
    }

    /// <summary>
    /// The password is base64 text decoded into a 32-byte buffer. TryFromBase64String fails on
    /// invalid base64 or on input that decodes to more than 32 bytes, and both cases are reported
    /// as an invalid password. A null result from decryption is treated the same way.
    /// </summary>
    public static async Task DecryptArchiveAsync(string archivePath, string password, Stream destinationStream)
    {
        if (!File.Exists(archivePath))
        {
            throw new FileNotFoundException(archivePath);
        }

        await using var fs = File.OpenRead(archivePath);
        // An empty archive is rejected before any key material is built.
        if (fs.Length == 0)
        {
            throw new Exception("Invalid archive file. File is emtpy");
        }

        Log.Debug("Open read stream of file {ArchivePath}...", archivePath);

        var iv = new byte[32];
        if (!Convert.TryFromBase64String(password, iv, out _))
        {
            throw new Exception("Invalid password");
        }

        Log.Debug("Decrypting backup archive...");
        // The purpose string and the decoded bytes must match what ExportEncryptedPackageAsync
        // passed when encrypting, or decryption yields null.
        var dataProtector = new NgAESDataProtector("secure backup package", iv);
        var decryptedFs = await dataProtector.DecryptFromStreamAsync(fs, destinationStream);

        if (decryptedFs == null)
        {
            throw new Exception("Invalid password");
        }
    }

    private void LoadContext(Stream decryptedStream)
    {
        // Extraction happens first because the manifest is read from the extracted files. If the
        // archive has no manifest at that path, File.OpenRead throws.
        Directory.CreateDirectory(Context.TempDir);
        StatusUpdate("Extracting backup archive to " + Context.TempDir + "...", NotificationTypeId.Information);
        ZipFile.ExtractToDirectory(decryptedStream, Context.TempDir);

        var manifestPath = Context.GetTempPathManifestFile();
        StatusUpdate("Reading manifest from archive...", NotificationTypeId.Information);
        using var manifestJsonStream = File.OpenRead(manifestPath);
        Context.Manifest = JsonSerializer.Deserialize<ConnectManifestInfo>(manifestJsonStream, ManifestSerializerOptions);
        // The first component's version stands for the whole archive. With no components this is
        // null.
        Context.CommonProductVersion = Context.Manifest.ConnectComponents.FirstOrDefault()?.ProductVersion;
        // Only the config-based constructor supplies a factory. After the stream constructor the
        // else branch runs and a factory is created for the archive's version.
        if (Context.InstallerActionFactory != null)
        {
            Context.InstallerActionFactory.SetCompatibilityVersion(Context.CommonProductVersion);
        }
        else
        {
            Context.InstallerActionFactory = new InstallerActionFactory(Context.CommonProductVersion);
        }
    }

    /// <summary>
    /// Adds this host's data to an already loaded archive. It skips the database availability
    /// check, database info and database backups that CreateAsync performs.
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

    /// <summary>
    /// The steps run in a fixed order. DB availability fills Manifest.Databases, which later feeds
    /// AssembleDbInfosAsync and AssembleDbBackupsAsync. Cancellation is only checked between steps,
    /// so a long file copy or backup runs to its end.
    /// </summary>
    public async Task CreateAsync(CancellationToken ct)
    {
        Directory.CreateDirectory(Context.TempDir);

        StatusUpdate("Creating Connect backup archive...", NotificationTypeId.Information);
        Log.Debug("Creating Connect backup archive at {ContextTempDir}...", Context.TempDir);
        ct.ThrowIfCancellationRequested();
        await DetermineDbAvailabilityAsync();
        // If DetermineDbAvailabilityAsync swallowed a connection error, both flags keep their
        // earlier values. Unless they were already true, the backup stops here.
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
            // Only databases whose names start with DratavoConnect are considered.
            var dbs = (await SQLHelper.ListDatabasesAsync(Context.MasterConnStr)).Where(x => x.Item1.StartsWith("DratavoConnect"));
            // Cleared first so a repeated call does not add each database twice.
            Context.Manifest.Databases.Clear();
            foreach ((string name, string state) in dbs)
            {
                var dbInfo = new DatabaseInfo();
                dbInfo.State = state;
                dbInfo.DbName = name;
                // Any database not listed in RequiredForCloning is marked optional.
                dbInfo.Optional = !RequiredForCloning.Contains(name);
                Context.Manifest.Databases.Add(dbInfo);
            }
            // A database counts as available only when it exists and its state is exactly ONLINE.
            // For example, a Management Server database in state RESTORING leaves MsDbAvailable
            // false.
            Context.MsDbAvailable = dbs.Any(x => x.Item1 == "DratavoConnectManagementServer" && x.Item2 == "ONLINE");
            Context.FsDbAvailable = dbs.Any(x => x.Item1 == "DratavoConnectFileStoreService" && x.Item2 == "ONLINE");
            Context.LsDbAvailable = dbs.Any(x => x.Item1 == "DratavoConnectLoggingService" && x.Item2 == "ONLINE");

        }
        catch (Exception e)
        {
            // The error is logged and not rethrown. The caller decides from the availability
            // flags.
            Log.Warning(e, "Failed to connect to DB");
        }
    }

    private void DetermineInstalledServices()
    {
        StatusUpdate("Determine installed services...", NotificationTypeId.Information);
        // Service lookup is filtered by this fixed string. The result drives
        // MsInstalled/FsInstalled and the log below.
        Context.InstalledServices = WMIServiceHelper.GetServiceInfo("SOTICONNECT");
        if (Context.InstalledServices.Count == 0)
        {
            // Having no services is acceptable only when creating a backup; then only SQL
            // databases are backed up. In any other mode it is fatal.
            if (InstallerConfigs.SetupMethod == InstallMode.CreateBackup)
            {
                Log.Information("No services are installed on this host. Only SQL DB backups will be performed");
            }

            else
            {
                throw new Exception("No DRATAVO Connect services installed.");
            }
        }
        else
        {
            Log.Debug("Installed Services:");
            foreach (var service in Context.InstalledServices)
            {
                Log.Debug("{ServiceServiceName} is installed at {ServicePathName}", service.ServiceName, service.PathName);
            }
        }

        // Installed flags compare service names with the enum member names as strings.
        Context.MsInstalled = Context.InstalledServices.Any(x => x.ServiceName == ServiceNamesEnum.DRATAVOConnectService.ToString());
        Context.FsInstalled = Context.InstalledServices.Any(x => x.ServiceName == ServiceNamesEnum.DRATAVOConnectFileStore.ToString());

    }

    private async Task AssembleManifestInfoAsync()
    {
        var manifest = Context.Manifest;
        // This timestamp also becomes the default package file name in
        // ExportEncryptedPackageAsync.
        manifest.Timestamp = DateTimeOffset.Now;
        manifest.Description = InstallerConfigs.CloneArchiveDescription;
        IInfoAssembleStrategy[] infoAssemblyStrategies =
        [
            new HostInfoAssemblyStrategy(),
            new SqlInfoAssemblyStrategy(),
            new Strategy.EncryptionInfoAssemblyStrategy(),
            new LicenseInfoAssembleStrategy(),
            new MsInfoAssembleStrategy(),
            new FsInfoAssembleStrategy(),
            new PaInfoAssemblyStrategy(),
            new LsInfoAssembleStrategy(),
        ];

        // Strategies run one at a time in array order, and all of them write into the same
        // Context.
        foreach (var strategy in infoAssemblyStrategies)
        {
            StatusUpdate($"Gathering information from {strategy.Name}...", NotificationTypeId.Information);
            strategy.Context = Context;
            await strategy.ExecuteAsync();
        }
    }

    private async Task AssembleProgramDataAsync()
    {
        var programDataPath = Paths.GetPathConnect();
        if (!Directory.Exists(programDataPath))
        {
            return;
        }

        // Program data goes into a folder keyed by this machine's name, so data from different
        // hosts lands in separate folders.
        var dstPath = Context.GetTempPathProgramData(Environment.MachineName);
        StatusUpdate($"Gathering files from {programDataPath}, this may take a few minutes...", NotificationTypeId.Information);
        Directory.CreateDirectory(dstPath);

        // With CloneSkipLogs off, no filter is passed to the copy.
        var func = InstallerConfigs.CloneSkipLogs ? PredicateIgnoreLogs : (Func<string, bool>)null;
        FileSystem.CopyDirectoryContents(programDataPath, dstPath, true, func);
    }

    /// <summary>
    /// Returns false to exclude a file. "svc.log" gives false, "LogBuffer\a.zip" gives false and
    /// "app.json" gives true. The extension check is case-sensitive, so "svc.LOG" is kept.
    /// </summary>
    public static bool PredicateIgnoreLogs(string filePath)
    {
        if (Path.GetExtension(filePath) == ".log")
        {
            return false;
        }

        if (Path.GetExtension(filePath) == ".zip" && filePath.Contains("LogBuffer"))
        {
            return false;
        }

        return true;
    }

    public static bool PredicateIgnoreAdminUtilityLogs(string filePath)
    {
        // Excludes only .log files whose path contains AdminUtility. "AdminUtility\run.log" gives
        // false, while "AdminUtility\cfg.json" and "Other\run.log" give true.
        return Path.GetExtension(filePath) != ".log" || !filePath.Contains("AdminUtility");
    }

    public static bool PredicateIgnoreAdminUtilityRelated(string filePath)
    {
        // Excludes any path containing AdminUtility, whatever its extension.
        return !filePath.Contains("AdminUtility");
    }

    private async Task AssembleFileStoreFilesAsync()
    {
        if (!Context.FsInstalled)
        {
            return;
        }

        var path = Context.Manifest.FileStoreRootPath;
        // Only a custom File Store root is copied. An empty path or the default location is
        // skipped.
        if (string.IsNullOrEmpty(path) || path == Paths.GetPathFileStoreFilesDefault())
        {
            return;
        }

        StatusUpdate($"Gathering File Store files from {path}, this may take some time...", NotificationTypeId.Information);
        try
        {
            var dstPath = Context.GetTempPathCustomFileStore();
            FileSystem.CopyDirectoryContents(path, dstPath, true);
        }
        catch (Exception e)
        {
            // A copy failure is not fatal. It is recorded in Warnings so
            // GetManualActionDisplayString can show it to the user.
            Log.Warning(e, "Could not back up File Store files from custom path {FileStorePath}", path);
            Context.Warnings.Add($"Could not back up File Store files from custom path {path}: {e.Message}");
        }
    }

    private async Task AssembleProgramFilesAsync()
    {
        // Only components registered for this machine are copied, with names matched
        // case-insensitively.
        var comps = Context.Manifest.ConnectComponents.Where(x => string.Equals(x.MachineName, Environment.MachineName, StringComparison.InvariantCultureIgnoreCase));
        foreach (var manifestInfo in comps)
        {
            var path = manifestInfo.InstallDirPath;
            if (string.IsNullOrEmpty(path))
            {
                Log.Warning("Cannot find install dir of {Name} {ComponentServiceName} {ComponentComponentId}. Component is not installed as a Windows Server", manifestInfo.GetType().Name, manifestInfo.ServiceName, manifestInfo.ComponentId);
                continue;
            }

            foreach (var folder in manifestInfo.GetProgramFilesFolderNames())
            {
                // Folders already in the archive are skipped, which matters when UpdateAsync runs
                // on an extracted archive that already holds program files.
                if (Context.ContainsProgramFileForComponent(folder))
                {
                    Log.Debug("Backup already have executables for {FolderName}", folder);
                    continue;
                }

                var srcPath = Path.Combine(path, folder);
                var dstPath = Path.Combine(Context.GetTempPathProgramFiles(), folder);
                try
                {
                    StatusUpdate($"Gathering Program Files from {srcPath}...", NotificationTypeId.Information);
                    FileSystem.CopyDirectoryContentsSkipIfExist(srcPath, dstPath, true);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Failed to copy from {SrcPath} to {DestPath}", srcPath, dstPath);
                    // Unlike File Store files, a program-file copy failure aborts the whole
                    // backup.
                    throw;
                }
            }
        }
    }

    private async Task AssembleDbInfosAsync()
    {
        StatusUpdate("Gathering Connect Database information...", NotificationTypeId.Information);
        // Only databases not yet in the archive are inspected. Each connection string is looked up
        // in the configs by database name.
        foreach (var db in Context.Manifest.Databases.Where(x => !x.IncludedInArchive))
        {
            try
            {
                var (connStr, _) = InstallerExtras.GetConnectionStringFromConfig(InstallerConfigs, db.DbName);
                db.DbSizeMb = await SQLHelper.GetDBSizeMBAsync(connStr);
                var dbProperties = await SQLHelper.GetDatabasePropertiesAsync(connStr, db.DbName);
                // Without properties the size is still recorded, but Populate is skipped.
                if (dbProperties == null)
                {
                    Log.Warning("No properties found for db {DbDbName}", db.DbName);
                    continue;
                }

                db.Populate(dbProperties);
                Log.Information("Information about database: {DataBase}", db);
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to get information about DB {DbDbName}", db.DbName);
                throw;
            }
        }
    }

    private async Task AssembleDbBackupsAsync()
    {
        StatusUpdate("Backing up and saving DB, this may take a few minutes...", NotificationTypeId.Information);
        var dbBackupDir = Context.GetTempPathDbBackups();
        Directory.CreateDirectory(dbBackupDir);
        try
        {
            // SQL Server writes each .bak file into its own backup directory. The file is then
            // moved from there into the staging folder.
            var sqlBackupDir = await SQLHelper.GetDatabaseBackupPathAsync(Context.MasterConnStr);
            foreach (var db in Context.Manifest.Databases.Where(x => !x.IncludedInArchive))
            {
                var dbName = db.DbName;
                // The name uses UTC to the second, e.g.
                // DratavoConnectManagementServer_2024-01-02-03-04-05.bak, when run at 03:04:05 UTC
                // on that day.
                string backupName = $"{dbName}_{DateTime.UtcNow:yyyy-MM-dd-HH-mm-ss}.bak";

                var dbExists = await SQLHelper.BackupDatabaseIfExistsAsync(Context.MasterConnStr, dbName, backupName, true);
                // A database that no longer exists is skipped. Its BackupName stays unset and
                // IncludedInArchive stays false.
                if (!dbExists)
                {
                    Log.Debug("DB {DbName} does not exist. Backup not needed", dbName);
                    continue;
                }

                db.BackupName = backupName;
                var src = Path.Combine(sqlBackupDir, backupName);
                var dst = Path.Combine(dbBackupDir, backupName);
                // The source path is checked on this host's file system. A backup that reports
                // success but whose file is not visible here aborts the run.
                if (File.Exists(src))
                {
                    File.Move(src, dst);
                    db.IncludedInArchive = true;
                }
                else
                {
                    throw new Exception($"DB {dbName} backed up operation successful but the file cannot be found");
                }
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed to backup databases");
            throw;
        }
    }

    public async Task<string> ExportEncryptedPackageAsync(string destinationDir, byte[] encryptionKey, string fileName = null)
    {
        var manifest = Context.Manifest;

        Directory.CreateDirectory(destinationDir);
        StatusUpdate($"Exporting Backup to {destinationDir}, this may take a few minutes...", NotificationTypeId.Information);
        // The manifest is written last so it includes backup names and IncludedInArchive flags set
        // during assembly.
        var manifestJsonFile = Context.GetTempPathManifestFile();
        var manifestBytes = JsonSerializer.SerializeToUtf8Bytes(manifest, ManifestSerializerOptions);
        await File.WriteAllBytesAsync(manifestJsonFile, manifestBytes);
        // The default name comes from the manifest timestamp in its local offset.
        fileName ??= $"DratavoConnect_{manifest.Timestamp:yyyy-MM-dd-HH-mm-ss}";
        var path = Path.Combine(destinationDir, fileName + "." + PackageExtension);
        var tmpPath = Path.ChangeExtension(path, TempExtension);
        {
            // The temporary zip lies in destinationDir rather than under TempDir, so it is not
            // zipped into itself. DeleteOnClose removes it once this block ends.
            await using var zipFs = File.Create(tmpPath, 4096, FileOptions.DeleteOnClose);

            ZipFile.CreateFromDirectory(Context.TempDir, zipFs);

            // CreateFromDirectory leaves the stream at its end, so it is rewound before encrypting
            // from it.
            zipFs.Seek(0, SeekOrigin.Begin);
            Log.Debug("Compressed size: {Size}Mb", zipFs.Length.BytesToMegabytes());

            var dataProtector = new NgAESDataProtector("secure backup package", encryptionKey);
            // FileMode.Create overwrites any package of the same name.
            await using var encryptedFs = File.Open(path, FileMode.Create, FileAccess.Write);
            await using var encryptedStream = await dataProtector.EncryptToStreamAsync(zipFs, encryptedFs);
            await encryptedFs.FlushAsync();

            Log.Debug("Compressed size after encryption: {Size}Mb", encryptedFs.Length.BytesToMegabytes());
        }
        // The returned name has no extension, while the file on disk ends in .backup.
        return fileName;
    }

    public string GetManualActionDisplayString()
    {
        StringBuilder sb = new StringBuilder();
        foreach (string s in Context.Warnings)
        {
            sb.AppendLine(s);
        }

        // Certificates are reported once per thumbprint, after any collected warnings. The result
        // is an empty string when there is nothing to report.
        var trustStoreCert = Context.Manifest.Certificates.Where(x => x.InTrustStore).DistinctBy(x => x.Thumbprint).ToArray();
        if (trustStoreCert.Length > 0)
        {
            sb.AppendLine("Please manually export the following certificates from Trust Store:");
            foreach (var cert in trustStoreCert)
            {
                sb.AppendLine($"    {cert.Thumbprint}");
            }
        }

        return sb.ToString();
    }

    public void Dispose()
    {
        try
        {
            // Deletes the staging folder recursively. A failure is only logged, so Dispose does
            // not throw for it.
            Directory.Delete(Context.TempDir, true);
        }
        catch (Exception e)
        {
            Log.Warning("Failed to clean up temp folder {ContextTempDir}: {EMessage}", Context.TempDir, e.Message);
        }
    }
}
