using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Dratavo.IoT.Common.Databases;
using Dratavo.IoT.ManagementServer.DataStructures.AuditLogging;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities.AuditLogging;

namespace Dratavo.IoT.ManagementServer.Services.Database.AuditLogging;

/// <summary>
/// Audit logging reaches the database through raw SqlClient connections rather than the shared
/// Entity Framework context. For that reason none of these methods take an ApplicationDbContext.
/// </summary>
public interface IAuditLoggingDatabaseService
{
    /// <summary>
    /// Returns a connection that is already open. The caller owns it and must dispose it.
    /// </summary>
    Task<SqlConnection> CreateAndOpenConnectionAsync(string connStr);

    /// <summary>
    /// Writes one audit event together with the targets it refers to. An empty targets sequence
    /// records the event without any target rows.
    /// </summary>
    Task InsertLogAsync(AuditLogEvent logEvent, IEnumerable<AuditTarget> targets);

    /// <summary>
    /// Reads one page of audit events, with the filter and paging taken from pageOptions.
    /// </summary>
    Task<PaginatedItems<AuditLogEventView>> GetAuditEventsAsync(AuditLogEventPageOptions pageOptions);

    /// <summary>
    /// Retrieves the length of each of the database tables in MBytes to help update the trigger database size.
    /// </summary>
    /// <returns>the size of each of the database tables.</returns>
    ValueTask<DBTableStats> GetTableStatsAsync();
}
