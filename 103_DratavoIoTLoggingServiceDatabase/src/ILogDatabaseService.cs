/*
 * Contract for a log store that covers reading, counting, exporting and inserting log entries,
 * along with the service's stored settings and its server certificates. Three methods take the
 * same time, component, device and search-text filters, so one filter set can drive a page view,
 * per-level counts and an export. The remaining members read or save log level, syslog, truncation
 * and reindexing settings. Others manage certificates that are protected through an
 * IDataProtector.
 */
using Dratavo.IoT.Common.Databases;
using Dratavo.IoT.Common.Encryption;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Common.Settings;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.LoggingService.Models;
using System.Security.Cryptography.X509Certificates;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;

namespace Dratavo.IoT.LoggingService.Database
{
    public interface ILogDatabaseService
    {
        /// <summary>
        /// Pages through the results with skip and take, ordered by sortField and sortAsc. The
        /// returned LogQueryResult pairs a count with the list of entries.
        /// </summary>
        Task<LogQueryResult> FindLogsAsync(DateTimeOffset? start, DateTimeOffset? end, string[]? levels,
            string? componentId, string[]? deviceIds, string? searchText, int skip, int take,
            LogQuerySorting sortField, bool sortAsc);
        /// <summary>
        /// Takes the same filters as FindLogsAsync but has no levels, paging or sorting, and
        /// returns a count for each string key.
        /// </summary>
        Task<Dictionary<string, long>> CountLogsByLevelAsync(DateTimeOffset? start, DateTimeOffset? end,
            string? componentId, string[]? deviceIds,string? searchText);
        Task InsertLogsAsync(List<SerializableLogEntry> logEntries);
        DBTableStats GetLogsSize();
        Task<List<string>> ReIndexAsync(DatabaseReindexingConfig config);
        /// <summary>
        /// Takes the same filters as FindLogsAsync without paging or sorting, and returns the
        /// archive as a byte array.
        /// </summary>
        Task<byte[]> ZipLogsAsync(DateTimeOffset? start, DateTimeOffset? end, string[]? levels,
            string? componentId, string[]? deviceIds, string? searchText);
        string GetLoggableString();
        SyslogConfig GetSyslogConfig();
        Task SaveLogLevelAsync(string level);
        Task<string> GetLogLevelAsync();
        Task ValidateDatabaseSchemaAsync();
        Task<LogDatabaseTruncationConfig> GetDatabaseTruncationConfigAsync();
        Task<DatabaseReindexingConfig> GetDatabaseReindexingConfigAsync();
        Task SetDatabaseTruncationConfigAsync(LogDatabaseTruncationConfig config);
        X509Certificate2 GetServerCertificate(IDataProtector dataProtector);
        bool InsertCertificate(byte[] certData, DateTime expiryDate, CertificateBase64Dto certificate, IDataProtector dataProtector);
        /// <summary>
        /// Takes both the new thumbprint and the old one, and reports the outcome as a bool.
        /// </summary>
        bool ActivateCertificate(string newCertificateThumbprint, string oldCertificateThumbprint);

        Task<string?> GetActiveServerCertificateThumbprintAsync();
    }
}
