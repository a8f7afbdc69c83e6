/*
 * Declares the contract for a log store: querying, counting, inserting and zipping log entries,
 * reading and saving settings, checking the schema, and managing server certificates. The query
 * methods take a shared filter set of an optional start and end time, levels, a component id,
 * device ids and search text. A caller can therefore page entries with FindLogsAsync and then
 * count or zip the same selection.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Databases;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Common.Settings;
using Dratavo.Connect.LoggingService.Models;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;

namespace Dratavo.Connect.LoggingService.Database
{
    public interface ILogDatabaseService
    {
        /// <summary>
        /// The skip and take values page the results, and sortField with sortAsc orders them. The
        /// returned LogQueryResult pairs that page with a separate count.
        /// </summary>
        Task<LogQueryResult> FindLogsAsync(DateTimeOffset? start, DateTimeOffset? end, string[] levels, string componentId, string[] deviceIds, string searchText, int skip, int take, LogQuerySorting sortField, bool sortAsc);
        /// <summary>
        /// Has no levels parameter and returns one long count per string key.
        /// </summary>
        Task<Dictionary<string, long>> CountLogsByLevelAsync(DateTimeOffset? start, DateTimeOffset? end, string componentId, string[] deviceIds, string searchText);

        Task InsertLogsAsync(List<SerializableLogEntry> logEntries);

        DBTableStats GetLogsSize();

        Task<List<string>> ReIndexAsync(DatabaseReindexingConfig config);

        /// <summary>
        /// Takes the FindLogsAsync filters without the paging and sorting arguments and returns the
        /// archive as a byte array.
        /// </summary>
        Task<byte[]> ZipLogsAsync(DateTimeOffset? start, DateTimeOffset? end, string[] levels, string componentId, string[] deviceIds, string searchText);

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
        bool ActivateCertificate(string newCertificateThumbprint, string oldCertificateThumbprint);
        Task<string> GetActiveServerCertificateThumbprintAsync();
    }
}
