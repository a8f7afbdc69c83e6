namespace Dratavo.Connect.Installer.Common.Configuration
{
    /// <summary>
    /// Contains constants related to performance profile configuration.
    /// </summary>
    public static class PerformanceProfileConstants
    {
        /// <summary>
        /// The database key for performance profile configuration.
        /// </summary>
        public const string DbKey = "performanceProfile";

        /// <summary>
        /// The setting name for database truncation configuration.
        /// </summary>
        public const string DatabaseTruncationConfigSettingName = "DatabaseTruncationConfig";
    }
}
