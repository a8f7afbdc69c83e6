using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Databases;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Common.Settings;
using Dratavo.Connect.LoggingService.Database;
using Dratavo.Connect.LoggingService.Models;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;

namespace Dratavo.Connect.LoggingService.Api.Tests;

/// <summary>
/// Takes the place of SQL Server (not on these machines) behind ILogDatabaseService: it keeps what
/// the service writes so a test can look at it.
/// </summary>
internal sealed class TestLogDatabase : ILogDatabaseService
{
    /// <summary>
    /// Concurrent because uploads are written from request threads while the test reads.
    /// </summary>
    public ConcurrentQueue<SerializableLogEntry> InsertedLogs { get; } = new();
    public string LogLevel { get; set; }
    public SyslogConfig SyslogConfig { get; set; }
    public Exception SizeFailure { get; set; }
    /// <summary>The certificate marked active in the ConnectCertificates table.</summary>
    public X509Certificate2 ActiveCertificate { get; set; }
    /// <summary>
    /// Stays null until InsertCertificate is called, so a null shows that a rejected deployment
    /// stored nothing.
    /// </summary>
    public (byte[] Data, DateTime Expiry, CertificateBase64Dto Dto)? InsertedCertificate { get; private set; }

    public Task InsertLogsAsync(List<SerializableLogEntry> logEntries)
    {
        logEntries.ForEach(InsertedLogs.Enqueue);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Throws on every call while SizeFailure is set; otherwise rows is the number of inserted
    /// entries.
    /// </summary>
    public DBTableStats GetLogsSize() => SizeFailure != null ? throw SizeFailure : new DBTableStats { rows = InsertedLogs.Count };

    /// <summary>
    /// Shows up in the health check's database error text.
    /// </summary>
    public string GetLoggableString() => "test-sql";

    public SyslogConfig GetSyslogConfig() => SyslogConfig;

    public Task SaveLogLevelAsync(string level)
    {
        LogLevel = level;
        return Task.CompletedTask;
    }

    public Task<string> GetLogLevelAsync() => Task.FromResult(LogLevel);

    /// <summary>
    /// Always succeeds and ignores the protector, so a failed deployment has to be decided before
    /// this call.
    /// </summary>
    public bool InsertCertificate(byte[] certData, DateTime expiryDate, CertificateBase64Dto certificate, IDataProtector dataProtector)
    {
        InsertedCertificate = (certData, expiryDate, certificate);
        return true;
    }

    /// <summary>
    /// Null when no certificate is active.
    /// </summary>
    public Task<string> GetActiveServerCertificateThumbprintAsync() => Task.FromResult(ActiveCertificate?.Thumbprint);

    /// <summary>
    /// Members these tests do not use throw, so a test that reaches one fails.
    /// </summary>
    public Task<LogQueryResult> FindLogsAsync(DateTimeOffset? start, DateTimeOffset? end, string[] levels, string componentId, string[] deviceIds, string searchText, int skip, int take, LogQuerySorting sortField, bool sortAsc) => throw new NotSupportedException();
    /// <summary>
    /// Ignores all filters and groups every inserted entry by level.
    /// </summary>
    public Task<Dictionary<string, long>> CountLogsByLevelAsync(DateTimeOffset? start, DateTimeOffset? end, string componentId, string[] deviceIds, string searchText) => Task.FromResult(InsertedLogs.GroupBy(l => l.Level).ToDictionary(g => g.Key, g => g.LongCount()));
    public Task<List<string>> ReIndexAsync(DatabaseReindexingConfig config) => throw new NotSupportedException();
    public Task<byte[]> ZipLogsAsync(DateTimeOffset? start, DateTimeOffset? end, string[] levels, string componentId, string[] deviceIds, string searchText) => throw new NotSupportedException();
    public Task ValidateDatabaseSchemaAsync() => Task.CompletedTask;
    /// <summary>
    /// No truncation or reindexing settings are configured.
    /// </summary>
    public Task<LogDatabaseTruncationConfig> GetDatabaseTruncationConfigAsync() => Task.FromResult<LogDatabaseTruncationConfig>(null);
    public Task<DatabaseReindexingConfig> GetDatabaseReindexingConfigAsync() => Task.FromResult<DatabaseReindexingConfig>(null);
    public Task SetDatabaseTruncationConfigAsync(LogDatabaseTruncationConfig config) => throw new NotSupportedException();
    public X509Certificate2 GetServerCertificate(IDataProtector dataProtector) => ActiveCertificate;
    public bool ActivateCertificate(string newCertificateThumbprint, string oldCertificateThumbprint) => throw new NotSupportedException();
}
