/*
 * Runs the checks that must pass before creating, updating or restoring a clone backup, and throws
 * when one fails. For a new backup it requires SQL Server on this machine. It then estimates the
 * space needed as the installation and data folders plus every database, and checks that space on
 * the archive drive. Updating or restoring opens the existing archive by decrypting it into a
 * temporary file, checking space for extraction and wrapping it in a ClonePackage. Restore also
 * checks the .NET runtime required by the backed-up version and the admin-user settings. It checks
 * SQL Server location and major version only when the selected machine is the one that held SQL in
 * the backup.
 */
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Databases;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Common.LocalSettings;
using Dratavo.IoT.Common.Windows.HostAccess;
using Dratavo.IoT.Common.HostAccess;

namespace Dratavo.IoT.Installer.Common.Services.Cloning
{
    public static class CloneConfigurationValidation
    {
        /// <summary>
        /// Logger created lazily for this static class.
        /// </summary>
        private static readonly ILogger Log = new LazyLogger(typeof(CloneConfigurationValidation));

        /// <summary>
        /// Returns null for CreateBackup, because no archive exists yet, and the opened package for
        /// UpdateBackup. Any other mode throws.
        /// </summary>
        public static async Task<ClonePackage?> ValidateForBackupAsync(InstallerConfigs installerConfigs)
        {
            switch (installerConfigs.SetupMethod)
            {
                case InstallMode.CreateBackup:
                    if (!SQLServerHelper.SqlServerIsLocal(installerConfigs.SQLServerHost, Log.Wrap()))
                    {
                        throw new InstallerBaseException(InstallerErrorCode.SqlServerIsNotLocal, "The specified SQL Server is not installed on the current machine");
                    }

                    // Both estimates are in MB. For example, folders totalling 1200 plus three
                    // databases of 500 each give 2700 Mb required on the archive drive.
                    var minSize = EstimateMaxBackupSizeFileOnly();
                    minSize += await EstimateMaxBackupSizeDbOnly(installerConfigs);
                    
                    // Space is checked before the archive folder is created.
                    EnsureEnoughSpace(installerConfigs.CloneArchivePath, minSize);
                    Directory.CreateDirectory(installerConfigs.CloneArchivePath);

                    return null;
                case InstallMode.UpdateBackup:
                    return await ValidateExistingBackupReadableAsync(installerConfigs);
                default:
                    throw new Exception("Invalid mode");
            }
        }

        /// <summary>
        /// A caller that has already opened the package can pass it in to avoid decrypting the
        /// archive a second time. Only RestoreBackup mode is accepted.
        /// </summary>
        public static async Task<ClonePackage> ValidateForRestoreAsync(InstallerConfigs installerConfigs, ClonePackage clonePackage = null)
        {
            switch (installerConfigs.SetupMethod)
            {
                case InstallMode.RestoreBackup:
                    if (clonePackage == null)
                    {
                        clonePackage = await ValidateExistingBackupReadableAsync(installerConfigs);
                    }
                        
                    // The required .NET version comes from the product version recorded in the
                    // backup, so the package must be open before this check.
                    string requiredDotNetVersion = InstallerHelper.GetRequiredDotNetVersion(clonePackage.Context.CommonProductVersion);
                    if (!InstallerHelper.IsDotNetInstalled(requiredDotNetVersion, out var _))
                    {
                        throw new Exception(requiredDotNetVersion.ToUpperInvariant() + " Desktop Runtime and ASP.NET Core Runtime are required to restore. Please install and retry");
                    }

                    if (string.IsNullOrEmpty(installerConfigs.SelectedInstanceToRestore))
                    {
                        throw new ArgumentException("SelectedInstanceToRestore cannot be empty. Please specify which instance from the backup to restore");
                    }
                        
                    // When the admin reset is skipped, the username must be exactly
                    // "Administrator". The comparison is case-sensitive, and a password must be
                    // supplied.
                    if (installerConfigs.RestoreSkipResetAdminUser)
                    {
                        if (installerConfigs.InitialUserUsername != "Administrator")
                        {
                            throw new ArgumentException("InitialUserUsername must be \"Administrator\"");
                        }

                        if (string.IsNullOrEmpty(installerConfigs.InitialUserPassword))
                        {
                            throw new ArgumentException("InitialUserPassword cannot be empty");
                        }
                    }

                    // SQL checks apply only when the selected instance is the machine recorded as
                    // the SQL host, compared without regard to case.
                    if (clonePackage.Context.IsRestoringSqlBackups(installerConfigs.SelectedInstanceToRestore))
                    {
                        if (!SQLServerHelper.SqlServerIsLocal(installerConfigs.SQLServerHost, Log.Wrap()))
                        {
                            throw new InvalidOperationException("The specified SQL Server is not installed on the current machine");
                        }

                        await ValidateExistingBackupSqlVersionAsync(installerConfigs, clonePackage.Context.Manifest.SqlInfo.SqlVersion);
                    }

                    return clonePackage;
                default:
                    throw new Exception("Invalid mode");
            }
        }

        /// <summary>
        /// Builds the archive path from the folder and file name. The binary encryption key is
        /// turned into a base64 string to serve as the archive password.
        /// </summary>
        public static async Task<ClonePackage> ValidateExistingBackupReadableAsync(InstallerConfigs installerConfigs)
        {
            var archivePath = Path.Combine(installerConfigs.CloneArchivePath, installerConfigs.CloneArchiveName);
            if (!File.Exists(archivePath))
            {
                throw new ArgumentException("Cannot find back up file at " + archivePath);
            }

            var archivePassword = Convert.ToBase64String(installerConfigs.CloneArchiveEncryptionKey);
            return await ValidateExistingBackupReadableAsync(archivePath, archivePassword);
        }

        public static async Task<ClonePackage> ValidateExistingBackupReadableAsync(string backupPath, string password)
        {
            if (!File.Exists(backupPath))
            {
                throw new ArgumentException("Please check that the following path is correct: " + backupPath);
            }

            try
            {
                // The temp file sits beside the archive with its extension replaced, so
                // C:\B\clone.zip gives C:\B\clone.backuptemp. DeleteOnClose has the OS remove it
                // once the stream is closed.
                string tempPath = Path.ChangeExtension(backupPath, "backuptemp");
                using var decryptedFs = File.Create(tempPath, 4096, FileOptions.DeleteOnClose);

                await ClonePackage.DecryptArchiveAsync(backupPath, password, decryptedFs);

                // Extraction goes into the backup's own folder, so the uncompressed size,
                // converted to MB, is checked against the drive holding the backup.
                var requiredMb = decryptedFs.GetUncompressedSizeAsync().BytesToMegabytes();
                EnsureEnoughSpace(backupPath, requiredMb);

                string extractedPath = Path.GetDirectoryName(backupPath);
                var clonePackage = new ClonePackage(decryptedFs, extractedPath);
                return clonePackage;
            }
            catch (InstallerBaseException)
            {
                throw;
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to read backup");
                throw new InstallerBaseException(InstallerErrorCode.InvalidClonePassword, "Please check that the file and password are correct, then try again.");
            }
        }

        /// <summary>
        /// Queries SQL Server through the master database and compares only major versions. The
        /// target must be at least the source: a backup from 15.x restores onto 16.x, but a backup
        /// from 16.x onto 15.x throws.
        /// </summary>
        private static async Task ValidateExistingBackupSqlVersionAsync(InstallerConfigs installerConfigs, string backupSqlVersion)
        {
            var connStr = InstallerExtras.GetConnectionStringFromConfig(installerConfigs, "master").Item1;
            var sqlInfo = await SQLHelper.QuerySqlServerInfoAsync(connStr);
            if (sqlInfo == null)
            {
                throw new InvalidOperationException("Failed to get information about SQL Server");
            }

            var sqlVersion = sqlInfo.Value.Item1;
            var targetSqlVersion = new ProductVersion(sqlVersion);
            var sourceSqlVersion = new ProductVersion(backupSqlVersion);

            if (targetSqlVersion.CompareMajor(sourceSqlVersion) < 0)
            {
                throw new InvalidOperationException($"Database backup of SQL Version {backupSqlVersion} is incompatible with target SQL Server {sqlVersion}");
            }
        }

        /// <summary>
        /// Paths starting with two backslashes are treated as UNC shares and measured with a
        /// Windows-only helper. Other paths use the local helper. Free space equal to the
        /// requirement passes; for example, 2500.3 free against 2700.0 required throws.
        /// </summary>
        private static void EnsureEnoughSpace(string path, double requiredMb)
        {
            double freeMb;
            string driveName;

            if (path.StartsWith(@"\\"))
            {
                if (OperatingSystem.IsWindows())
                {
                    freeMb = FileSystemWindows.GetUncFreeSpaceMb(path, out driveName);
                }
                else
                {
                    throw new InstallerBaseException(InstallerErrorCode.UncPathOnlySupportedOnWindows, "UNC Path is only valid on Windows");
                }
            }
            else
            {
                freeMb = FileSystem.GetLocalFreeSpaceMb(path, out driveName);
            }

            if (freeMb < requiredMb)
            {
                var error = $"Not enough space on {driveName}. Please clean up space and try again. Required at least {requiredMb:F1}Mb but only {freeMb:F1}Mb is available.";
                Log.Error("{Message}", error);
                throw new InstallerBaseException(InstallerErrorCode.NotEnoughDiskSpace, error);
            }

            Log.Information("Drive {DriveName}, required {Required:F1} free {Free:F1}Mb", driveName, requiredMb, freeMb);
        }

        /// <summary>
        /// Sums the current installation folder and the data folder as an upper-bound file
        /// estimate.
        /// </summary>
        private static double EstimateMaxBackupSizeFileOnly()
        {
            double programSize = FileSystem.GetFolderSizeMb(InstallerHelper.GetCurrentInstallationPath());
            double dataSize = FileSystem.GetFolderSizeMb(Paths.GetPathConnect());

            return programSize + dataSize;
        }

        /// <summary>
        /// Lists all databases through the master connection, then sums each database's size using
        /// a connection string built for that database. An empty list gives 0.
        /// </summary>
        private static async Task<double> EstimateMaxBackupSizeDbOnly(InstallerConfigs installerConfigs)
        {
            double size = 0;
            var masterConnStr = InstallerExtras.GetConnectionStringFromConfig(installerConfigs, "master").Item1;
            var dbNames = await SQLHelper.GetDatabasesNamesAsync(masterConnStr, ConnectDbs.All);

            foreach (var db in dbNames)
            {
                var connStr = InstallerExtras.GetConnectionStringFromConfig(installerConfigs, db).Item1;
                size += await SQLHelper.GetDBSizeMBAsync(connStr);
            }

            return size;
        }
    }
}
