using log4net.Core;

namespace Dratavo.Connect.LoggingService.Serialization
{
    /// <summary>
    /// Contracts on serializing log messages into strings.
    /// </summary>
    public interface ILogFileSerializer
    {
        /// <summary>
        /// Serializes log message as a logging event of a log4net system.
        /// </summary>
        /// <param name="loggingEvent">Logging event.</param>
        /// <param name="userName">Name of the user.</param>
        /// <returns>Serialized log message.</returns>
        string SerializeAsLogEntry(LoggingEvent loggingEvent, string userName = null);
    }
}
