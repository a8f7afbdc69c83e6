using log4net.Core;

namespace Dratavo.Connect.LoggingService.Client.Buffer
{
    /// <summary>
    /// Maps an instance of <see cref="LoggingEvent"/>.
    /// </summary>
    public interface ILoggingEventMapper
    {
        /// <summary>
        /// Maps an instance of <see cref="LoggingEvent"/> into a <see cref="LoggingEvent"/> and <see cref="string"/> tuple that stores associated "user name" info, which is provided later on.
        /// </summary>
        /// <param name="loggingEvent">The <see cref="LoggingEvent"/> to map.</param>
        /// <returns>The resulting tuple.</returns>
        /// <remarks>
        /// This is done because the user name is only available after the appender is created, and thus it's not available when the appender resolves the instance of the logger.
        /// </remarks>
        (LoggingEvent LoggingEvent, string? UserName) Map(LoggingEvent loggingEvent);
    }
}
