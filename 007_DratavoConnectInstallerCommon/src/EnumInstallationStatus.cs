namespace Dratavo.Connect.Installer.Common
{
    /// <summary>
    /// The installation status.
    /// </summary>
    public enum EnumInstallationStatus
    {
        /// <summary>
        /// The installation succeeds.
        /// </summary>
        Success = 0,

        /// <summary>
        /// The installation partially succeeded. Some service is not installed, updated or log files not migrated.
        /// </summary>
        PartialSuccess = 1,

        /// <summary>
        /// The installation fails
        /// </summary>
        Failure = 2,

        /// <summary>
        /// The installation is rolled back to the original version.
        /// </summary>
        Rollback = 3,

        /// <summary>
        /// The installation failed to rollback to the original version.
        /// </summary>
        RollbackFailed = 4,

        /// <summary>
        /// Changing sql connection string failed.
        /// </summary>
        SqlConfigUpdateFiled = 5,

        /// <summary>
        /// Unknown error during changing connection string
        /// </summary>
        SqlConfigUpdateUnknown = 6,

        /// <summary>      
        /// Changing sql connection string failed, but some actions with ms where done so to save ms stale state updated
        /// </summary>
        SqlConfigUpdateNotUpdated = 7,

        /// <summary>
        /// Changing sql connection string success, but standby ms not updated
        /// </summary>
        SqlConfigStandbyUpdateFailed = 8,

        /// <summary>
        /// Data contracts migration to the latest version failed.
        /// </summary>
        DtdMigrationFailed = 9,

        /// <summary>
        /// The ManagementServer installation was cancelled by the user and a bundle archive
        /// of the previous installation (DratavoConnect directory tree, the ManagementServer/ConfigurationTool
        /// registry keys, and - if it existed - the DisasterRecoveryTool registry key) was
        /// created so the environment can be restored later.
        /// </summary>
        CloneArchiveCreated = 10
    }
}
