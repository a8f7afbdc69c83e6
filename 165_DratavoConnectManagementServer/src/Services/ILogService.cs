/*
 * Declares the contract for log administration. It covers paged log queries and zip downloads
 * written to an HTTP response, the runtime log level, syslog forwarding settings with a connection
 * test, and database truncation settings.
 */
using Microsoft.AspNetCore.Mvc;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services;

public interface ILogService
{
    /// <summary>
    /// Paging defaults to the first 20 entries, and sortField may be null. The caller passes the
    /// HTTP response to write into, alongside the action result that comes back.
    /// </summary>
    Task<IActionResult> PushLogEntriesToResponseAsync(HttpResponse response, ApplicationDbContext context, LogQueryView logQueryView, int skip = 0, int take = 20, string? sortField = null, bool sortAsc = true);
    void SetLogLevel(string logLevel);
    Task<string> GetLogLevelAsync();
    Task SetSyslogConfigAsync(SyslogConfig config);
    Task<SyslogConfig> GetSyslogConfigAsync();
    /// <summary>
    /// Takes the config as an argument, so a setting can be tried without first storing it through
    /// SetSyslogConfigAsync.
    /// </summary>
    Task<SyslogConnectionStatus> TestSyslogConnectionAsync(SyslogConfig config);
    Task<IActionResult> PushDownloadLogsZipToResponseAsync(HttpResponse response, ApplicationDbContext context, LogQueryView logQueryView);
    
    Task<LogDatabaseTruncationConfig> GetDatabaseTruncationConfigAsync();
    Task SetDatabaseTruncationConfigAsync(LogDatabaseTruncationConfig config);
}
