/*
 * Declares the log service behind the web endpoints. It streams queried log entries, or a zipped
 * log download, straight into an HttpResponse. It also reads and sets the log level, the syslog
 * forwarding settings and the log database truncation settings.
 */
using System.Net.WebSockets;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.Services;

public interface ILogService
{
    /// <summary>
    /// Pages with skip and take, which give 20 entries from offset 0 when omitted; a null sortField
    /// leaves the ordering to the implementation.
    /// </summary>
    Task<IActionResult> PushLogEntriesToResponseAsync(
        HttpResponse response,
        ApplicationDbContext context,
        LogQueryView logQueryView,
        int skip = 0,
        int take = 20,
        string sortField = null,
        bool sortAsc = true);

    void SetLogLevel(string logLevel);
    Task<string> GetLogLevelAsync();
    Task SetSyslogConfigAsync(SyslogConfig config);
    Task<SyslogConfig> GetSyslogConfigAsync();
    Task<SyslogConnectionStatus> TestSyslogConnectionAsync(SyslogConfig config);
    Task<IActionResult> PushDownloadLogsZipToResponseAsync(HttpResponse response, ApplicationDbContext context, LogQueryView logQueryView);
    Task<LogDatabaseTruncationConfig> GetDatabaseTruncationConfigAsync();
    Task SetDatabaseTruncationConfigAsync(LogDatabaseTruncationConfig config);
    
}
