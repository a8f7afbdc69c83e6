namespace Dratavo.Connect.Installer.Common
{
    /// <summary>
    /// Represents the mode of the installation.
    /// </summary>
    public enum InstallMode
    {
        /// <summary>
        /// Installation mode.
        /// </summary>
        Install = 0,

        /// <summary>
        /// Uninstallation mode.
        /// </summary>
        Uninstall = 1,

        /// <summary>
        /// Update version mode.
        /// </summary>
        UpdateVersion = 2,

        /// <summary>
        /// Installs one Management Server as failover for another one.
        /// </summary>
        FailoverInstall = 3,

        /// <summary>
        /// Synchronize services on a failover ManagementServer. Expected that the server is already configured
        /// as a failover server with the -FailoverInstall.
        /// </summary>
        FailoverSynchronize = 4,

        /// <summary>
        /// Change connection string.
        /// </summary>
        ChangeDbConnStr = 5,

        /// <summary>
        /// Update config mode.
        /// </summary>
        UpdateConfig = 6,

        /// <summary>
        /// Updates all Data Transfer Definitions.
        /// </summary>
        RepairDtd = 7,

        /// <summary>
        /// Creates a bundle containing DratavoConnect tree, ManagementServer, ConfigurationTool and DisasterRecoveryTool registry keys.
        /// </summary>
        CreateBackup = 8,

        /// <summary>
        /// Create or update bundle containing DratavoConnect tree, ManagementServer, ConfigurationTool and DisasterRecoveryTool registry keys with reporting tool binaries
        /// </summary>
        UpdateBackup = 9,

        /// <summary>
        /// Restores the DratavoConnect tree, ManagementServer, ConfigurationTool and DisasterRecoveryTool registry keys from an existing bundle schema.
        /// </summary>
        RestoreBackup = 10,
    }
}
