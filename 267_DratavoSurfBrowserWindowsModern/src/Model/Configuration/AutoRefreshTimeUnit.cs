namespace Dratavo.SurfBrowser.WindowsModern.Model.Configuration
{
    /// <summary>
    /// Specifies units of time for auto refresh intervals.
    /// </summary>
    public enum AutoRefreshTimeUnit
    {
        /// <summary>
        /// Represents seconds.
        /// </summary>
        Seconds,

        /// <summary>
        /// Represents minutes.
        /// </summary>
        Minutes,

        /// <summary>
        /// Represents an unknown time unit
        /// </summary>
        Unknown = 10
    }
}
