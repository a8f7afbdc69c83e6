using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.LoggingService.Models;

namespace Dratavo.IoT.LoggingService.Syslog;

/// <summary>
/// Interface for methods related to syslog client.
/// </summary>
public interface ISyslogClientService
{
    /// <summary>
    /// Enqueues the list of log entries to be sent to syslog server.
    /// </summary>
    /// <param name="logEntries">List of log entries to be pushed to syslog.</param>
    Task EnqueueLogsAsync(List<SerializableLogEntry> logEntries);

    /// <summary>
    /// Initializes the syslog client.
    /// </summary>
    /// <returns>A boolean indicating whether syslog client was initialized.</returns>
    bool TryInitializeClient();

    /// <summary>
    /// Disposes the syslog client.
    /// </summary>
    void DisposeClient();

    /// <summary>
    /// This method tests the syslog connection with the given configuration.
    /// </summary>
    /// <param name="config">Syslog configuration to be tested.</param>
    /// <returns>The connection status.</returns>
    Task<SyslogConnectionStatus> TestConnectionAsync(SyslogConfig config);
}
