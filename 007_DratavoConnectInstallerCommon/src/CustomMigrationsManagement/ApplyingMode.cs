namespace Dratavo.Connect.Installer.Common.CustomMigrationsManagement
{
    /// <summary>
    /// Enum to represent type of the applied migration
    /// </summary>
    public enum ApplyingMode
    {
        /// <summary>
        /// Fresh installation
        /// </summary>
        FreshInstall = 0,

        /// <summary>
        /// Update existing installation
        /// </summary>
        Update = 1
    }
}
