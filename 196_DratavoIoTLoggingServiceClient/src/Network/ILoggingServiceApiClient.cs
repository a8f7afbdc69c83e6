/*
 * Declares the asynchronous contract for a client of a logging service, covering log upload,
 * querying and export, system log level, syslog configuration and testing, log table size,
 * truncation, reindexing, CSV archival, certificate deployment and activation, and truncation
 * settings. It holds no state and fixes no call order.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.IoT.LoggingService.Models;
using Dratavo.IoT.NetStandardCommon.Archival;
using Dratavo.IoT.NetStandardCommon.Certificate;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;

namespace Dratavo.IoT.LoggingService.Client.Network
{
    public interface ILoggingServiceApiClient
    {
        Task<string> UploadLogFileAsync(string fileName);

        /// <summary>
        /// Returns the raw HttpResponseMessage rather than parsed entries, so the caller reads its
        /// status and body itself; skip and take page the results.
        /// </summary>
        Task<HttpResponseMessage> GetLogEntriesAsync(
            DateTimeOffset? start, DateTimeOffset? end, string[] level, string componentId,
            string[] deviceIds, string searchText, int skip, int take, LogQuerySorting sortField,
            bool sortAsc);

        /// <summary>
        /// Every other member returns a Task, so this call alone gives callers nothing to await.
        /// </summary>
        void SetSystemLogLevel(string logLevel);

        Task<string> GetSystemLogLevelAsync();

        Task ReloadSyslogConfig();

        Task<SyslogConnectionStatus> TestSyslogConnectionAsync(SyslogConfig config);

        Task<NetStandardCommon.Databases.DBTableStats> GetLogsSizeAsync();

        Task<TruncationStatusCode> TruncateAsync(double maxSizeInGb, int timeValue);

        Task<List<string>> ReIndexAsync();

        /// <summary>
        /// Takes the same filters as GetLogEntriesAsync, without paging or sorting.
        /// </summary>
        Task<HttpResponseMessage> DownloadLogsZipAsync(DateTimeOffset? start, DateTimeOffset? end,
            string[] levels, string componentId, string[] deviceIds, string searchText);

        Task<HttpResponseMessage> GetComponentEntriesAsync();

        Task<List<ArchivalStatusCode>> TryArchiveSqlDataToCsvAsync(string jsonContent);

        /// <summary>
        /// This member and ActivateCertificateAsync are the only ones that accept a
        /// CancellationToken.
        /// </summary>
        Task<bool> DeployCertificatesAsync(CertificateBase64Dto certificate, CancellationToken cancellationToken);

        Task<bool> ActivateCertificateAsync(string serverHttpCertificateThumbprint, CancellationToken cancellationToken);

        Task<LogDatabaseTruncationConfig> GetDatabaseTruncationConfigAsync();

        Task SetDatabaseTruncationConfigAsync(LogDatabaseTruncationConfig config);
    }
}
