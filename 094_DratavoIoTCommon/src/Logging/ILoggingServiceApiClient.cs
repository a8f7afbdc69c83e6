/*
 * Declares the client for the logging service found at Address. It covers uploading log files and
 * querying, paging and downloading log entries. It also reads and sets the system log level,
 * reloads and tests the syslog settings, and sizes, truncates, reindexes and archives the log
 * database. Finally it reads and writes the truncation config, deploys and activates certificates,
 * and reports health. Most calls return tasks, but SetSystemLogLevel and SetRootCertificate are
 * synchronous. The enums that follow give the sort field for entry queries, the outcome of a
 * syslog connection test, and the syslog message format and transport choices.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.IoT.Common.Archival;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common.HealthCheck;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;
using Dratavo.IoT.Common.Settings;
using Dratavo.IoT.Common.Databases;

namespace Dratavo.IoT.Common.Logging;

public interface ILoggingServiceApiClient
{
    string Address { get; }

    Task<string> UploadLogFileAsync(Stream fileStream);
    /// <summary>
    /// Every filter except skip and take is nullable or an array. skip and take page the results,
    /// and sortAsc picks ascending order on sortField.
    /// </summary>
    Task<HttpResponseMessage> GetLogEntriesAsync(DateTimeOffset? start, DateTimeOffset? end, string[] level, 
        string componentId, string[] deviceIds, string searchText, int skip, int take, LogQuerySorting sortField, bool sortAsc);
    void SetSystemLogLevel(string logLevel);
    Task<string> GetSystemLogLevelAsync();
    Task ReloadSyslogConfig();
    Task<SyslogConnectionStatus> TestSyslogConnectionAsync(SyslogConfig config);
    Task<DBTableStats> GetLogsSizeAsync();
    /// <summary>
    /// Takes a size limit in gigabytes and a bare time value, and reports the result as a
    /// TruncationStatusCode.
    /// </summary>
    Task<TruncationStatusCode> TruncateAsync(double maxSizeInGb, int timeValue);
    Task<List<string>> ReIndexAsync();
    /// <summary>
    /// Takes the same filters as GetLogEntriesAsync but has no paging or sorting, and returns the
    /// raw HTTP response.
    /// </summary>
    Task<HttpResponseMessage> DownloadLogsZipAsync(DateTimeOffset? start, DateTimeOffset? end, string[] levels,
        string componentId, string[] deviceIds, string searchText);
    Task<HttpResponseMessage> GetComponentEntriesAsync();
    Task<List<ArchivalStatusCode>> TryArchiveSqlDataToCsvAsync(string jsonContent);
    Task<bool> DeployCertificatesAsync(CertificateBase64Dto certificate, CancellationToken cancellationToken);
    Task<bool> ActivateCertificateAsync(string serverHttpCertificateThumbprint, CancellationToken cancellationToken);
    Task<LogDatabaseTruncationConfig> GetDatabaseTruncationConfigAsync();
    Task SetDatabaseTruncationConfigAsync(LogDatabaseTruncationConfig config);
    /// <summary>
    /// Returns the health state and its reason text together as a tuple.
    /// </summary>
    Task<(HealthCheckState state, string healthCheckReason)> GetHealthCheckStateAsync(CancellationToken cancellation);
    void SetRootCertificate(X509Certificate2 rootCertificate);
}

public enum LogQuerySorting
{
    Default,
    Domain,
    TimeStamp,
    Level,
    Message
}

/// <summary>
/// The result of TestSyslogConnectionAsync, which keeps configuration errors apart from TLS
/// handshake failures.
/// </summary>
public enum SyslogConnectionStatus
{
    Connected,
    Disconnected,
    ConfigError,
    TlsHandshakeError
}

public enum SyslogMessageFormat
{
    RFC_3164,
    RFC_5424
}

public enum SyslogProtocol
{
    UDP,
    TCP,
    SECURE_TCP
}
