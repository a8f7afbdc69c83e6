/*
 * Builds one SQL Server command that returns a sorted, paged slice of audit log entries joined to
 * their users, followed by a count of all entries that match the same filters. Each filter is
 * appended to both statements in step and bound once as a shared parameter, so one execution
 * yields both result sets.
 */
using System.Reflection;
using System.Text;

using Microsoft.Data.SqlClient;

using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.ManagementServer.DataStructures.AuditLogging;

using Serilog;

namespace Dratavo.IoT.ManagementServer.Services.Database.AuditLogging;

public static class AuditLoggingQueryBuilder
{
    private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod().DeclaringType);

    public static SqlCommand BuildQueryLogCommand(AuditLogEventPageOptions pageOptions)
    {
        StringBuilder columns = new();
        StringBuilder count = new();
        SqlCommand command = new();
        // The users table lives in another database named by MSParameterInfo.SqlDbMsName, and the
        // inner join drops log rows whose user is not found there.
        columns.Append($"SELECT log.*, u.UserName, u.Anonymized " +
                                  $"FROM [dbo].[AuditLogs] log " +
                                  $"INNER JOIN [{MSParameterInfo.SqlDbMsName}].[dbo].[SecurityUsers] u " +
                                  "ON log.userId = u.id ");
        count.Append($"SELECT count(log.id) as total " +
                                 $"FROM [dbo].[AuditLogs] log " +
                                 $"INNER JOIN [{MSParameterInfo.SqlDbMsName}].[dbo].[SecurityUsers] u " +
                                 "ON log.userId = u.id ");
        // Deleted users are those anonymized or disabled, so an anonymized user who is still
        // enabled matches both branches.
        if (pageOptions.DeletedUsersOnly == false)
        {
            columns.Append("WHERE u.isEnabled = 1 ");
            count.Append("WHERE u.isEnabled = 1 ");
        }
        else
        {
            columns.Append("WHERE (u.Anonymized = 1 OR u.isEnabled = 0) ");
            count.Append("WHERE (u.Anonymized = 1 OR u.isEnabled = 0) ");
        }

        // Each filter can start with AND because a WHERE clause is always opened just above.
        if (pageOptions.UserId.HasValue)
        {
            columns.Append("AND log.userId = @userId ");
            count.Append("AND log.userId = @userId ");
            _ = command.Parameters.AddWithValue("@userId", pageOptions.UserId);
        }

        if (pageOptions.FromDate.HasValue)
        {
            columns.Append("AND log.timestamp >= @fromDate ");
            count.Append("AND log.timestamp >= @fromDate ");
            _ = command.Parameters.AddWithValue("@fromDate", pageOptions.FromDate);
        }

        if (pageOptions.ToDate.HasValue)
        {
            columns.Append("AND log.timestamp <= @toDate ");
            count.Append("AND log.timestamp <= @toDate ");
            _ = command.Parameters.AddWithValue("@toDate", pageOptions.ToDate);
        }

        if (pageOptions.Source.HasValue)
        {
            columns.Append("AND log.source = @source ");
            count.Append("AND log.source = @source ");
            _ = command.Parameters.AddWithValue("@source", (int)pageOptions.Source.Value);
        }

        // Writing the default back changes the caller's pageOptions, which then reports sorting by
        // timestamp, newest first.
        if (string.IsNullOrWhiteSpace(pageOptions.SortProperty))
        {
            pageOptions.SortProperty = "timestamp";
            pageOptions.SortAsc = false;
        }

        // Doubling any ] keeps the sort property one bracketed column name. Sorting and paging go
        // only on the row query, since the count needs neither.
        columns.Append($"ORDER BY [{pageOptions.SortProperty.Replace("]", "]]")}] {(pageOptions.SortAsc ? "ASC" : "DESC")} ");
        columns.Append($"OFFSET {pageOptions.Skip} ROWS " + $"FETCH NEXT {pageOptions.Take} ROWS ONLY ");
        // The semicolon splits the statements: the first result set is the page and the second is
        // a single total row.
        command.CommandText = $"{columns}; {count}";
        
        Log.Debug("AuditLog query: {QueryCommandCommandText}", command.CommandText);

        return command;
    }
}
