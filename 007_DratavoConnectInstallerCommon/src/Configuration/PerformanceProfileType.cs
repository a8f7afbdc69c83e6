namespace Dratavo.Connect.Installer.Common.Configuration
{
    /// <summary>
    /// Specifies the performance profile type for database truncation.
    /// </summary>
    public enum PerformanceProfileType
    {
        /// <summary>
        /// Small deployment profile - limited database size.
        /// </summary>
        Small,

        /// <summary>
        /// Large deployment profile - extended database capacity.
        /// </summary>
        Large,

        /// <summary>
        /// Distributed deployment profile - multi-tier setup.
        /// </summary>
        Distributed
    }
}
