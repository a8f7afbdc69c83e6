/*
 * Pre-flight checks the installer runs before creating, updating or restoring a clone backup; each
 * throws when the environment or the backup is unusable. Creating a backup requires a local SQL
 * Server and estimates the archive size from the installation folder, the program data folder and
 * the sizes of the matching databases, then checks free space where the archive will go. Update
 * and restore open the existing archive through ValidateExistingBackupReadableAsync, which
 * decrypts it into a temporary file and wraps it in a ClonePackage. Restore then checks the .NET
 * runtime that the backup's product version needs and the restore options. When SQL backups are
 * restored on this machine, it also checks that the target SQL Server major version is not older
 * than the backup's.
 */
using Dratavo.Connect.Installer.Common.Configuration;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Databases;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.HostAccess;
using Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.Installer.Common.Services.Cloning;

public class CloneConfigurationValidation
{
    private static readonly ILogger Log = new LazyLogger(typeof(CloneConfigurationValidation));

    /// <summary>
    /// The service installer locates the current installation folder and, together with the
    /// firewall service, is handed to each ClonePackage this class creates.
    /// </summary>
    public CloneConfigurationValidation(IServiceInstaller serviceInstaller, BaseFirewallService firewallService)
    {
        _firewallService = firewallService;
        this.serviceInstaller = serviceInstaller;
    }

    private IServiceInstaller serviceInstaller { get; }
    private BaseFirewallService _firewallService { get; }

    /// <summary>
    /// Throws when unable to create backup - includes checking the SQL Server instance.
    /// </summary>
    public async Task<ClonePackage?> ValidateForBackupAsync(InstallerConfigs installerConfigs)
    {
        double maxBackupSizeMb;
        // CreateBackup checks space before creating the archive folder and returns null because no
        // package exists yet. UpdateBackup only opens the existing archive and returns it, with no
        // size estimate. Any other mode, including RestoreBackup, throws.
        switch (installerConfigs.SetupMethod)
        {
            case InstallMode.CreateBackup:
                // A remote server fails here, before any folder or database size is measured.
                if (!SQLServerHelper.SqlServerIsLocal(installerConfigs.SQLServerHost, Log.Wrap()))
                {
                    throw new InstallerBaseException(InstallerErrorCode.SqlServerIsNotLocal,
                        "The specified SQL Server is not installed on the current machine");
                }

                maxBackupSizeMb = EstimateMaxBackupSizeFileOnly(
                    InstallerHelper.GetCurrentInstallationPath(serviceInstaller));


                maxBackupSizeMb += await EstimateMaxBackupSizeDbOnly(installerConfigs);

                // The estimate is in megabytes. Example: a 300 MB install folder, 200 MB of
                // program data and databases of 1,000 MB and 500 MB require 2,000 MB free on the
                // archive drive.
                EnsureEnoughSpace(installerConfigs.CloneArchivePath, maxBackupSizeMb);

                Directory.CreateDirectory(installerConfigs.CloneArchivePath);
                return null;

            case InstallMode.UpdateBackup:
                var cloneArchive = await ValidateExistingBackupReadableAsync(installerConfigs);
                return cloneArchive;
            default:
                throw new Exception("Invalid mode");
        }
    }

    /// <summary>
    /// Validate the backup is usable for a restore and the target environment is ready.
    /// Should be called before entering EULA page
    /// </summary>
    public async Task<ClonePackage> ValidateForRestoreAsync(InstallerConfigs installerConfigs, ClonePackage? clonePackage = null)
    {
        // Only RestoreBackup is accepted; any other mode reaches the throw at the end. A package
        // already opened by the caller is reused; otherwise the archive is opened and decrypted
        // here.
        if (installerConfigs.SetupMethod == InstallMode.RestoreBackup)
        {
            if (clonePackage == null)
            {
                // Backup file is ready to use, validate it
                clonePackage = await ValidateExistingBackupReadableAsync(installerConfigs);
            }

            // Check that the required .NET runtime is installed
            var requiredDotNetVersion =
                InstallerHelper.GetRequiredDotNetVersion(clonePackage.Context.CommonProductVersion);
            // The runtime is chosen from the product version recorded in the backup, not from this
            // installer's own version.
            if (!DotNetHelper.IsDotNetInstalled(requiredDotNetVersion, out _))
            {
                throw new Exception(
                    $"{requiredDotNetVersion.ToUpperInvariant()} Desktop Runtime and ASP.NET Core Runtime are required to restore. Please install and retry");
            }

            // Validate the environment is ready for database and termianl restore
            if (string.IsNullOrEmpty(installerConfigs.SelectedInstanceToRestore))
            {
                throw new ArgumentException(
                    "SelectedInstanceToRestore cannot be empty. Please specify which instance from the backup to restore");
            }

            // Unless the admin reset is skipped, the initial user must be exactly "Administrator"
            // (ordinal, case-sensitive comparison) and the password must be non-empty.
            if (!installerConfigs.RestoreSkipResetAdminUser)
            {
                if (installerConfigs.InitialUserUsername != "Administrator")
                {
                    throw new ArgumentException(
                        $"{nameof(installerConfigs.InitialUserUsername)} must be \"Administrator\"");
                }

                if (string.IsNullOrEmpty(installerConfigs.InitialUserPassword))
                {
                    throw new ArgumentException($"{nameof(installerConfigs.InitialUserPassword)} cannot be empty");
                }
            }

            // The SQL checks apply only when the selected instance is the machine named in the
            // backup's SQL info, compared case-insensitively; restoring on any other machine skips
            // them.
            if (clonePackage.Context.IsRestoringSqlBackups(installerConfigs.SelectedInstanceToRestore))
            {
                if (!SQLServerHelper.SqlServerIsLocal(installerConfigs.SQLServerHost, Log.Wrap()))
                {
                    throw new InvalidOperationException(
                        "The specified SQL Server is not installed on the current machine");
                }

                await ValidateExistingBackupSqlVersionAsync(installerConfigs, clonePackage.Context.Manifest.SqlInfo.SqlVersion);
            }

            return clonePackage;
        }

        throw new Exception("Invalid mode");
    }

    /// <summary>
    /// Validate the backup can be read and return a package for uncompressed backup
    /// </summary>
    public async Task<ClonePackage> ValidateExistingBackupReadableAsync(InstallerConfigs installerConfigs)
    {
        // The archive path is the configured folder plus file name, and the binary encryption key
        // becomes Base64 text that serves as the archive password.
        var backupPath = Path.Combine(installerConfigs.CloneArchivePath, installerConfigs.CloneArchiveName);
        if (!File.Exists(backupPath))
        {
            throw new ArgumentException($"Cannot find back up file at {backupPath}");
        }

        var password = Convert.ToBase64String(installerConfigs.CloneArchiveEncryptionKey);
        return await ValidateExistingBackupReadableAsync(backupPath, password);
    }

    /// <summary>
    /// Decrypts into a file beside the archive with the .backuptemp extension, created with
    /// DeleteOnClose, then checks space for the uncompressed size before returning a package built
    /// on that stream.
    /// </summary>
    public async Task<ClonePackage> ValidateExistingBackupReadableAsync(string backupPath, string password)
    {
        if (!File.Exists(backupPath))
        {
            throw new ArgumentException($"Please check that the following path is correct: {backupPath}");
        }

        // Installer errors, such as the disk-space check, are rethrown unchanged. Any other
        // failure while decrypting or reading is logged and reported as InvalidClonePassword with
        // a generic message.
        try
        {
            // Decrypt it to get hold of tmp path
            var decryptedPath = Path.ChangeExtension(backupPath, "backuptemp");

            // This file will be kept open and used by other processes later
            using var decryptedFs = File.Create(decryptedPath, 4096, FileOptions.DeleteOnClose);
            await ClonePackage.DecryptArchiveAsync(backupPath, password, decryptedFs);

            // Check disk space in the installation directory
            var estimateInstallingSizeMb = decryptedFs.GetUncompressedSizeAsync().BytesToMegabytes();
            // Space is measured on the drive that holds the backup file, which is also where the
            // temporary file is written.
            EnsureEnoughSpace(backupPath, estimateInstallingSizeMb);

            var tempDir = Path.GetDirectoryName(backupPath);
            return new ClonePackage(decryptedFs, tempDir, serviceInstaller, _firewallService);
        }
        catch (InstallerBaseException)
        {
            throw;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to read backup");
            throw new InstallerBaseException(InstallerErrorCode.InvalidClonePassword,
                "Please check that the file and password are correct, then try again.");
        }
    }

    /// <summary>
    /// Compares major versions only: the target must be at least the backup's major version.
    /// Example: a backup from 15.x restores onto 15.x or 16.x, but onto 14.x it throws. The server
    /// info comes through the master connection string from the configs, and a null result throws.
    /// </summary>
    private static async Task ValidateExistingBackupSqlVersionAsync(InstallerConfigs installerConfigs, string backupSqlVersion)
    {
        var connStrMasterSqlAuth = installerConfigs.GetConnectionStringFromConfig("master").connStr;
        var serverInfo = await SQLHelper.QuerySqlServerInfoAsync(connStrMasterSqlAuth);
        if (serverInfo == null)
        {
            throw new InvalidOperationException("Failed to get information about SQL Server");
        }

        var targetSqlVersion = serverInfo.Value.sqlVersion;

        if (new ProductVersion(targetSqlVersion).CompareMajor(new ProductVersion(backupSqlVersion)) < 0)
        {
            throw new InvalidOperationException(
                $"Database backup of SQL Version {backupSqlVersion} is incompatible with target SQL Server {targetSqlVersion}");
        }
    }

    /// <summary>
    /// Paths that start with two backslashes are treated as UNC shares and measured by the
    /// Windows-only helper, and they throw on other systems. Any other path goes to the local
    /// helper, which also reports the drive name used in messages. Example: 2,000 MB required with
    /// 1,500 MB free throws, reporting 2000.0 required and 1500.0 available.
    /// </summary>
    private static void EnsureEnoughSpace(string path, double requiredMb)
    {
        double availableMb;
        string driveName;
        if (path.StartsWith(@"\\"))
        {
            if (OperatingSystem.IsWindows())
            {
                availableMb = FileSystemWindows.GetUncFreeSpaceMb(path, out driveName);
            }
            else
            {
                throw new InstallerBaseException(InstallerErrorCode.UncPathOnlySupportedOnWindows,
                    "UNC Path is only valid on Windows");
            }
        }
        else
        {
            availableMb = FileSystem.GetLocalFreeSpaceMb(path, out driveName);
        }

        if (availableMb < requiredMb)
        {
            var msg =
                $"Not enough space on {driveName}. Please clean up space and try again. Required at least {requiredMb:F1}Mb but only {availableMb:F1}Mb is available.";
            Log.Error("{Message}", msg);
            throw new InstallerBaseException(InstallerErrorCode.NotEnoughDiskSpace, msg);
        }

        Log.Information("Drive {DriveName}, required {Required:F1} free {Free:F1}Mb", driveName, requiredMb,
            availableMb);
    }

    /// <summary>
    /// Sum in megabytes of the current installation folder and the program data folder.
    /// </summary>
    private static double EstimateMaxBackupSizeFileOnly(string installPath)
    {
        var installSize = FileSystem.GetFolderSizeMb(installPath);
        var programDataSize = FileSystem.GetFolderSizeMb(Paths.GetPathConnect());
        return installSize + programDataSize;
    }

    /// <summary>
    /// Lists the database names matching ConnectDbs.All through master, then builds a connection
    /// string per database from the configs and adds each reported size; with no matching databases
    /// the estimate is 0.
    /// </summary>
    private static async Task<double> EstimateMaxBackupSizeDbOnly(InstallerConfigs installerConfigs)
    {
        var size = 0d;
        var masterConnStr = installerConfigs.GetConnectionStringFromConfig("master").connStr;
        var dbNames = await SQLHelper.GetDatabasesNamesAsync(masterConnStr, ConnectDbs.All);

        foreach (var dbName in dbNames)
        {
            var dbConnStr = installerConfigs.GetConnectionStringFromConfig(dbName).connStr;
            size += await SQLHelper.GetDBSizeMBAsync(dbConnStr);
        }

        return size;
    }
}
