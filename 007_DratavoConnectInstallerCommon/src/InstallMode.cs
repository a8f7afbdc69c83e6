namespace Dratavo.Connect.Installer.Common
{
    /// <summary>
    /// Defines an installed service or DRATAVO Connect instance management mode.
    /// </summary>
    public enum InstallMode
    {
        /// <summary>
        /// Installs or reinstalls service and/or DRATAVO Connect instance.
        /// </summary>
        Install = 0,

        /// <summary>
        /// Uninstalls a DRATAVO Connect instance or a separate module.
        /// </summary>
        Uninstall,

        /// <summary>
        /// Updates DRATAVO Connect instance configuration without functional updates.
        /// </summary>
        UpdateConfig,

        /// <summary>
        /// Updates DRATAVO Connect instance and configuration.
        /// </summary>
        UpdateVersion,

        /// <summary>
        /// Installs a new leader node of a failover cluster.
        /// </summary>
        FailoverInstall,

        /// <summary>
        /// Installs a new follower node of the failover cluster.
        /// </summary>
        FailoverSynchronize,

        /// <summary>
        /// Changes the SQL access string (ConnectionStrings)
        /// </summary>
        ChangeDbConnStr,

        /// <summary>
        /// Backup an existing installation of DRATAVO Connect Management Server
        /// and Global Settings Database.
        /// </summary>
        CreateBackup,

        /// <summary>
        /// Updates an existing backup with DRATAVO Connect Device Management Portal..
        /// </summary>
        UpdateBackup,

        /// <summary>
        /// Restores DRATAVO Connect Management Server and/or Global Settings Database from a backup.
        /// </summary>
        RestoreBackup,

        /// <summary>
        /// Updates all Data Transfer Definitions (the member InstallMode.2.cs adds; appended so the other values keep their numbers).
        /// </summary>
        RepairDtd,
    }

    /// <summary>
    /// Groups install modes for installer flow and UI decisions; changing a mode's group changes
    /// every caller that tests it.
    /// </summary>
    public static class InstallModeExtensions
    {
        /// <summary>
        /// Is <see cref="InstallMode"/> targetted to update/reinstall DRATAVO Connect.
        /// </summary>
        public static bool IsUpdate(this InstallMode installMode)
        {
            // ChangeDbConnStr and the backup modes do not count as updates, although
            // ShortTitleName shows ChangeDbConnStr as "Update".
            return installMode is InstallMode.UpdateConfig or InstallMode.UpdateVersion;
        }

        /// <summary>
        /// Nice name of <see cref="InstallMode"/> for logging.
        /// </summary>
        public static string NiceName(this InstallMode installMode)
        {
            return installMode switch
            {
                InstallMode.Install => "Installation",
                InstallMode.Uninstall => "Uninstallation",
                InstallMode.UpdateConfig => "Configuration update",
                InstallMode.UpdateVersion => "Version update",
                InstallMode.FailoverInstall => "Failover installation",
                InstallMode.FailoverSynchronize => "Failover configuration synchronization",
                InstallMode.ChangeDbConnStr => "Changing of a SQL server connection settings",
                InstallMode.CreateBackup => "Backing up current installation",
                InstallMode.UpdateBackup => "Append to an existing backup",
                InstallMode.RestoreBackup => "Restore backup",
                _ => installMode.ToString(),
            };
        }

        /// <summary>
        /// Returns a nice name that could be inserted into the name of a page / window.
        /// </summary>
        public static string ShortTitleName(this InstallMode installMode)
        {
            return installMode switch
            {
                InstallMode.FailoverInstall => "Install",
                InstallMode.FailoverSynchronize => "Sync",
                InstallMode.UpdateVersion or InstallMode.ChangeDbConnStr or InstallMode.UpdateConfig => "Update",
                InstallMode.CreateBackup or InstallMode.UpdateBackup => "Backup",
                InstallMode.RestoreBackup => "Restore",
                _ => installMode.ToString(),
            };
        }

        /// <summary>
        /// Is <see cref="InstallMode"/> targetted to configure failover cluster.
        /// </summary>
        public static bool IsFailoverRelatedUsecase(this InstallMode installMode)
        {
            return installMode is InstallMode.FailoverInstall or InstallMode.FailoverSynchronize;
        }

        /// <summary>
        /// Does <see cref="InstallMode"/> select should be checked for diskspace.
        /// </summary>
        public static bool RequireSpaceChecking(this InstallMode installMode)
        {
            // Every mode except Uninstall checks disk space, including backup and restore.
            return InstallMode.Uninstall != installMode;
        }

        /// <summary>
        /// Specifies whether the installer should navigate the user to the default login page after the installation .
        /// </summary>
        public static bool IsShowBrowserLinkAtFinish(this InstallMode installMode)
        {
            return installMode switch
            {
                InstallMode.Uninstall => false,
                InstallMode.FailoverInstall => false,
                InstallMode.FailoverSynchronize => false,

                InstallMode.CreateBackup => false,
                InstallMode.UpdateBackup => false,
                InstallMode.RestoreBackup => false,

                _ => true
            };
        }

        /// <summary>
        /// Does <see cref="InstallMode"/> select populate last one instance hostname from appsettings.
        /// </summary>
        public static bool IsPopulateInstanceHostName(this InstallMode installMode)
        {
            switch (installMode)
            {
                case InstallMode.UpdateVersion:
                case InstallMode.UpdateConfig:
                // Restore counts here because the restored appsettings hold the previous instance
                // host name.
                case InstallMode.RestoreBackup:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Does <see cref="InstallMode"/> select populate last one cluster hostname from appsettings.
        /// </summary>
        public static bool ShouldPopulateClusterHostName(this InstallMode installMode)
        {
            switch (installMode)
            {
                case InstallMode.UpdateVersion:
                // Unlike the instance host name, failover modes also read the cluster host name.
                case InstallMode.FailoverInstall:
                case InstallMode.FailoverSynchronize:
                case InstallMode.UpdateConfig:
                case InstallMode.RestoreBackup:
                    return true;
            }

            return false;
        }
    }
}
