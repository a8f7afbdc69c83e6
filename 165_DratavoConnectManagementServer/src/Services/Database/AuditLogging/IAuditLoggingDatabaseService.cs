using System.Collections.Generic;
using System.Threading.Tasks;

using Microsoft.Data.SqlClient;

using Dratavo.Connect.Common.Databases;
using Dratavo.Connect.ManagementServer.DataStructures.AuditLogging;
using Dratavo.Connect.ManagementServer.WebEntities.AuditLogging;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;

namespace Dratavo.Connect.ManagementServer.Services.Database.AuditLogging;

/// <summary>
/// A service that provides access to the MSC database for audit logging.
/// </summary>
public interface IAuditLoggingDatabaseService
{
    /// <summary>
    /// Creates and opens a <see cref="SqlConnection"/>
    /// </summary>
    /// <param name="connStr">The connection string used to connect to the db</param>
    /// <returns>The connection object</returns>
    Task<SqlConnection> CreateAndOpenConnectionAsync(string connStr);

    /// <summary>
    /// Insert log into DB
    /// </summary>
    /// <param name="logEvent">Log event</param>
    /// <param name="targets">Targets</param>
    Task InsertLogAsync(AuditLogEvent logEvent, IEnumerable<AuditTarget> targets);

    /// <summary>
    /// Gets the audit logging events.
    /// </summary>
    /// <param name="pageOptions">The page options for this page of audit logs.</param>
    /// <returns>Returns a task that contains a list of log events</returns>
    Task<PaginatedItems<AuditLogEventView>> GetAuditEventsAsync(AuditLogEventPageOptions pageOptions);

    /// <summary>
    /// Gets table statistics
    /// </summary>
    ValueTask<DBTableStats> GetTableStatsAsync();
}
