namespace Dratavo.CloudLink.Abstractions.Logger
{
    /// <summary>
    /// Defines the log level for log message.
    /// </summary>
    public enum ServiceLogLevel
    {
        /// <summary>
        /// Error is 0, the enum default, so an unset level means Error.
        /// </summary>
        Error,
        Information,
    }
}
