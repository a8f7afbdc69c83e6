/*
 * Checks whether the install drive, and the SQL Server drive when the management server is being
 * installed, have enough free space for the chosen setup mode. CheckIfSufficientSpaceAvailable
 * fills a SpaceCheckResult step by step. It hands that result to one of two private DB-check
 * helpers, which write the DB drive name, the available space and the required space into it. The
 * first failing check logs a warning and returns the result at once, so later requirements are
 * never added. Callers read the outcome from the result's flags, because failures are not thrown,
 * except a missing DB on update.
 */
using System.Configuration;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Common.Databases;

namespace Dratavo.Connect.Installer.Common;

public static class SpaceCheckHelper
{
    private static readonly ILogger Log = Serilog.Log.ForContext(typeof(SpaceCheckHelper));

    private const string SpaceIssueLogMessage =
        @"There is not enough space on {DriveName}. Installation may fail. Required Space: {RequiredSpaceMb}MB, Available Space: {AvailableSpaceMb}MB. Please free up space and retry.";

    public static SpaceCheckResult CheckIfSufficientSpaceAvailable(InstallerConfigs configs)
    {
        var result = new SpaceCheckResult();

        // Only the first character of InstallDir is used as the drive name, so InstallDir must
        // start with a drive letter.
        var appFilesDrive = new DriveInfo(configs.InstallDir[0].ToString());
        result.AvailableAppFilesSpaceMb = appFilesDrive.AvailableFreeSpace.BytesToMegabytes();
        result.DriveNameAppFiles = appFilesDrive.Name;

        // The base requirement comes from the DefaultSpaceRequired app setting and is also used as
        // the DB requirement for new installs.
        double defaultSizeMb = Convert.ToDouble(ConfigurationManager.AppSettings["DefaultSpaceRequired"]);
        result.RequiredAppFilesSpaceMb = defaultSizeMb;

        bool installingManagementServer =
            configs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].Install ||
            configs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].Install;

        bool installingExternalIntegrations = configs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].Install;

        // The SQL host is only checked for being local when the management server is being
        // installed; otherwise it stays false.
        bool sqlInstalledLocally = installingManagementServer &&
                                   SQLServerHelper.SqlServerIsLocal(configs.SQLServerHost, Log.Wrap());

        // This keeps the value 0 unless the update DB check runs, and is reported in the success
        // log.
        var existingDbSizesTotal = 0;

        // New installation - if local DB option, need extra space for DB
        if (configs.SetupMethod == InstallMode.Install)
        {
            if (installingManagementServer)
            {
                // On failure the helper has already filled the DB fields of the result used by the
                // warning.
                if (!HasEnoughAvailableDbSpaceForNewInstall(result, configs, defaultSizeMb, sqlInstalledLocally))
                {
                    LogSpaceIssue(result.RequiredDbSpaceAsString, result.AvailableDbSpaceAsString,
                        result.DriveNameDb);
                    return result;
                }
            }
        }
        // V25.3 - For local update we do not require extra space for DB (assume fix DRATAVO-194543)
        // V25.3 - For remote DB we have to check that there is sufficient space for upgrade.
        else if (configs.SetupMethod is InstallMode.UpdateConfig or InstallMode.UpdateVersion)
        {
            //add extra space because database will increase after last update because of new change columns
            const int UpgradeBufferMb = 1000;
            if (installingManagementServer)
            {
                // This can throw InvalidOperationException when no matching DB is found, and
                // nothing here catches it.
                if (!HasEnoughAvailableDbSpaceForUpdate(result, configs, defaultSizeMb, sqlInstalledLocally,
                        UpgradeBufferMb,
                        out existingDbSizesTotal))
                {
                    LogSpaceIssue(result.RequiredDbSpaceAsString, result.AvailableDbSpaceAsString,
                        result.DriveNameDb);
                    return result;
                }
            }

            // The upgrade buffer is added to the app-file requirement only after any DB check has
            // passed, whether SQL is local or remote.
            result.RequiredAppFilesSpaceMb += UpgradeBufferMb;
        }

        if (installingExternalIntegrations)
        {
            Log.Debug("Installation can have external integration log files, increasing required disk space by {0} MB",
                configs.DiskSpaceRequiredForExternalIntegrationLogFilesInMb);
            result.RequiredAppFilesSpaceMb += configs.DiskSpaceRequiredForExternalIntegrationLogFilesInMb;
        }

        // This is the last check, with the requirement now including any upgrade buffer and the
        // external integration log allowance.
        if (!result.EnoughSpaceForAppFiles)
        {
            LogSpaceIssue(result.RequiredAppFilesSpaceAsString, result.AvailableAppFilesSpaceAsString,
                result.DriveNameAppFiles);
            return result;
        }

        // DriveNameDb and the DB space text stay null when no DB check ran, so "-" is logged
        // instead.
        Log.Information(
            "Space check success: available space = {AvailableSpaceMbText}, drive name = {DriveName}, " +
            "has DB = {HasDb}, DB is local = {SqlInstalledLocally}, existing DB size = {DbSizeMbText}, sql drive = {SqlDrive}, sql drive space = {FreeSpaceSqlDriveMbText}",
            result.AvailableAppFilesSpaceMb, result.DriveNameAppFiles, installingManagementServer, sqlInstalledLocally,
            existingDbSizesTotal, result.DriveNameDb ?? "-", result.AvailableDbSpaceAsString ?? "-");
        return result;
    }

    private static bool HasEnoughAvailableDbSpaceForNewInstall(SpaceCheckResult result, InstallerConfigs configs,
        double defaultSizeMb,
        bool sqlInstalledLocally)
    {
        result.RequiredDbSpaceMb = defaultSizeMb;

        (string DriveName, double AvailableSpaceMb) spaceInfo =
            SQLHelperSync.GetFreeDiskSpace(
                InstallerExtras.GetConnectionStringFromConfig(configs, "master").Item1, null);
        // An empty drive name means the SQL query gave no drive, and the check is skipped.
        string dbDrive = spaceInfo.DriveName;
        double freeSpaceSqlDriveMb = spaceInfo.AvailableSpaceMb;

        string dbDrivePartDescription = sqlInstalledLocally ? dbDrive : dbDrive + " of " + configs.SQLServerHost;
        result.DriveNameDb = dbDrivePartDescription;
        // The free space is truncated to whole megabytes; for example, 2048.7 becomes 2048.
        result.AvailableDbsSpaceMb = (int)freeSpaceSqlDriveMb;

        // For a new install a missing drive only produces a warning and counts as success, unlike
        // the update path, which throws.
        if (string.IsNullOrEmpty(dbDrive))
        {
            Log.Warning("Cannot check disk usage of SQL drive. Will skip this check.");
        }
        else if (!sqlInstalledLocally ||
                 !string.Equals(dbDrive, result.DriveNameAppFiles, StringComparison.OrdinalIgnoreCase))
        {
            // The DB needs its own check only when SQL is remote or on a different drive from the
            // app files. When it is local and shares the app-file drive, this returns true.
            if (!result.EnoughSpaceForDb)
            {
                return false;
            }
        }

        return true;
    }

    private static bool HasEnoughAvailableDbSpaceForUpdate(SpaceCheckResult result, InstallerConfigs configs,
        double defaultSizeMb, bool sqlInstalledLocally,
        int upgradeBufferMb,
        out int existingDbSizesTotal)
    {
        result.RequiredDbSpaceMb = defaultSizeMb;

        (string connectionString, string _) cs =
            InstallerExtras.GetConnectionStringFromConfig(configs, "master");
        Dictionary<string, int> sizesMB = SQLHelperSync.GetTotalDBSizeMB(cs.connectionString);
        // Databases that will not be backed up during the update are left out of the space needed.
        if (configs.SQLBackupHistoryOnUpdate == false)
        {
            sizesMB.Remove("DratavoConnectDeviceStateHistory");
        }

        if (configs.SQLBackupLogsOnUpdate == false)
        {
            sizesMB.Remove("DratavoConnectLoggingService");
        }

        // For example, sizes of 700 and 534 MB add up to 1234, which the rounding raises to 1300.
        existingDbSizesTotal = sizesMB.Values.Sum();

        // round db sizes up to the nearest hundred mb
        existingDbSizesTotal = NumericExtensions.RoundUpToNearest(existingDbSizesTotal, 100);

        (string DriveName, double AvailableSpaceMb) spaceInfo =
            SQLHelperSync.GetFreeDiskSpace(cs.connectionString, "DratavoConnect%");
        string
            dbDrive = spaceInfo
                .DriveName; //e.g. C:\ or D:\ - We will use this for DB upgrade backup and FILESTREAM file copy if needed
        double freeSpaceSqlDriveMb = spaceInfo.AvailableSpaceMb;

        string dbDrivePartDescription = sqlInstalledLocally ? dbDrive : dbDrive + " of " + configs.SQLServerHost;
        result.DriveNameDb = dbDrivePartDescription;
        // Unlike the new-install path, the free space is kept without truncation.
        result.AvailableDbsSpaceMb = freeSpaceSqlDriveMb;

        if (string.IsNullOrEmpty(dbDrive))
            throw new InvalidOperationException("DRATAVO Connect DB not found on " + configs.SQLServerHost +
                                                ". Cannot check disk usage.");

        // V25.3 - Fix DRATAVO-194543 Possible that domain user is forcefully disconnected due to lack of space.
        // V23.3 For remote SQL DB scenario we can Required Extra Space = BackupDBSize + SqlFilesBufferSize
        if (!sqlInstalledLocally ||
            !string.Equals(dbDrive, result.DriveNameAppFiles, StringComparison.OrdinalIgnoreCase))
        {
            // Continuing the example, 1300 MB of databases plus the 1000 MB buffer gives a
            // requirement of 2300 MB. This replaces the default set at the start of the method.
            result.RequiredDbSpaceMb = existingDbSizesTotal + upgradeBufferMb;
            if (!result.EnoughSpaceForDb)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// The argument order matches the placeholder order in SpaceIssueLogMessage, with the drive
    /// name first, because the template values are bound by position.
    /// </summary>
    private static void LogSpaceIssue(string requiredSpaceMb, string availableSpaceMb, string driveName)
    {
        Log.Warning(
            SpaceIssueLogMessage,
            driveName, requiredSpaceMb, availableSpaceMb);
    }
}
