using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.LoggingService.Models;

namespace Dratavo.Connect.LoggingService.Syslog
{
    /// <summary>
    /// The consumer reconnects on demand, so TryInitializeClient and DisposeClient are also used
    /// internally after errors and config changes.
    /// </summary>
    public interface ISyslogClientService
    {
        /// <summary>
        ///     Enqueues all log entries to be processed by the Syslog server.
        /// </summary>
        /// <param name="logEntries">the log entries to be sent to the Syslog server</param>
        Task EnqueueLogsAsync(List<SerializableLogEntry> logEntries);

        /// <summary>
        ///     Attempts to initialize the syslog client for sending logs.
        /// </summary>
        bool TryInitializeClient();

        /// <summary>
        ///     Close the existing connection with the server.
        /// </summary>
        void DisposeClient();

        /// <summary>
        ///     Test the connection to the syslog server.
        /// </summary>
        /// <param name="config">SyslogConfig used</param>
        /// <returns>SyslogConnectionStatus for the connection</returns>
        Task<SyslogConnectionStatus> TestConnectionAsync(SyslogConfig config);
    }
}
