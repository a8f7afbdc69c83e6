namespace Dratavo.Connect.Installer.Common.Configuration
{
    /// <summary>
    /// Enum to represent the rollback steps.
    /// </summary>
    internal enum RollbackSteps
    {
        /// <summary>
        /// No rollback is needed
        /// </summary>
        NothingToRollback,

        /// <summary>
        /// Start services back
        /// </summary>
        StartServicesBack,

        /// <summary>
        /// Install services back
        /// </summary>
        InstallServicesBack,

        /// <summary>
        /// Restore database
        /// </summary>
        RestoreDatabase,

        /// <summary>
        /// Clean temp folder
        /// </summary>
        CleanTmpFolder,

        /// <summary>
        /// Restore Program Files
        /// </summary>
        RestoreProgramFiles,

        /// <summary>
        /// Restore Program Data
        /// </summary>
        RestoreProgramData
    }
}
