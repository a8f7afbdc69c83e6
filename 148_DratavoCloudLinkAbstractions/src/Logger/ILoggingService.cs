namespace Dratavo.CloudLink.Abstractions.Logger
{
    /// <summary>
    /// Defines an interface for a logging service.
    /// </summary>
    public interface ILoggingService
    {
        /// <summary>
        /// Logs a message with the specified log level, format string, and optional parameters.
        /// </summary>
        /// <param name="logLevel">The log level indicating the severity of the message.</param>
        /// <param name="message">The format string for the log message.</param>
        /// <param name="param">Optional parameters to be inserted into the format string.</param>
        void Log(ServiceLogLevel logLevel, string message, params object[]? param);
    }
}
