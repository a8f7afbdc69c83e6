/*
 * Client contract for a remote logging service reached at Address. It covers log upload, querying
 * and zip download, system and syslog settings, and database size, truncation, reindexing and
 * archival. It also covers TLS certificate deployment and health checks. Query and download calls
 * return a raw HttpResponseMessage, so status handling and disposal fall to the caller. The enums
 * after the interface supply the sort fields and the syslog options.
 */
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Net.Http.Headers;
using Dratavo.Connect.Common.Archival;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Databases;
using Dratavo.Connect.Common.HealthCheck;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;

namespace Dratavo.Connect.Common.Logging;

public interface ILoggingServiceApiClient
{
    string Address { get; }
    
    Task<string> UploadLogFileAsync(Stream fileStream);
    /// <summary>
    /// skip and take page the results, and sortField with sortAsc choose the column and the
    /// direction of the order.
    /// </summary>
    Task<HttpResponseMessage> GetLogEntriesAsync(DateTimeOffset? start, DateTimeOffset? end, string[] level, string componentId, string[] deviceIds,
        string searchText, int skip, int take, LogQuerySorting sortField, bool sortAsc);

    void SetSystemLogLevel(string logLevel);

    Task<string> GetSystemLogLevelAsync();

    /// <summary>
    /// Reload current syslog configuration
    /// </summary>
    Task ReloadSyslogConfig();
    Task<SyslogConnectionStatus> TestSyslogConnectionAsync(SyslogConfig config);

    Task<DBTableStats> GetLogsSizeAsync();
    /// <summary>
    /// Takes a size limit in gigabytes and a bare integer time value with no unit, and reports the
    /// outcome as a TruncationStatusCode.
    /// </summary>
    Task<TruncationStatusCode> TruncateAsync(double maxSizeInGb, int timeValue);
    Task<List<string>> ReIndexAsync();
    Task<HttpResponseMessage> DownloadLogsZipAsync(DateTimeOffset? start, DateTimeOffset? end, string[] levels,
        string componentId, string[] deviceIds, string searchText);
    Task<HttpResponseMessage> GetComponentEntriesAsync();
    Task<List<ArchivalStatusCode>> TryArchiveSqlDataToCsvAsync(string jsonContent);

    /// <summary>
    /// Set TLS certificate for server
    /// </summary>
    Task<bool> DeployCertificatesAsync(CertificateBase64Dto certificate, CancellationToken cancellationToken);

    /// <summary>
    ///  Enable TLS business
    /// </summary>
    Task<bool> ActivateCertificateAsync(string serverHttpCertificateThumbprint, CancellationToken cancellationToken);
    Task<LogDatabaseTruncationConfig> GetDatabaseTruncationConfigAsync();
    Task SetDatabaseTruncationConfigAsync(LogDatabaseTruncationConfig config);
    Task<(HealthCheckState, string)> GetHealthCheckStateAsync(CancellationToken cancellation);
    void SetRootCertificate(X509Certificate2 rootCertificate);
}

/// <summary>
/// Default is the first member and so has value zero, the enum's default value.
/// </summary>
public enum LogQuerySorting
{
    Default,
    Domain,
    TimeStamp,
    Level,
    Message,
}

/// <summary>
/// Numeric values are explicit, so reordering these members keeps each value unchanged.
/// </summary>
public enum SyslogConnectionStatus
{
    Connected = 0,
    Disconnected = 1,
    ConfigError = 2,
    TlsHandshakeError = 3,
    unknown = 4,
}

public enum SyslogMessageFormat
{
    /// <summary>
    /// Syslog RFC 3164 format:
    /// e.g:
    /// <34>Aug 10 12:34:56 HOST TAG: MSG 
    /// </summary>
    RFC_3164,
    /// <summary>
    /// RFC 5424 - The enhanced Syslog Protocol format
    /// e.g.
    /// <165>1 2018-10-11T22:14:15.003Z mymach.it. e - ID47 [exampleSDID@32473 iut = "3" eventSource = "Application" eventId = "1011"] An application event log entry...
    /// </summary>
    RFC_5424
}

public enum SyslogProtocol
{
    UDP,
    TCP,
    SECURE_TCP
}
