/*
 * Builds one SqlCommand that holds two statements joined by a semicolon: a sorted, paged select of
 * AuditLogs joined to SecurityUsers in the database named by MSParameterInfo.SqlDbMsName, and a
 * count over the same join and filters. Each filter is appended to both builders in the same step,
 * so the total matches the filtered set. Parameters are added once and shared by both statements.
 * The sort column and the paging numbers are written in as text, and the command has no
 * connection, so the caller attaches one.
 */
using System.Reflection;
using System.Text;
using Microsoft.Data.SqlClient;
using Serilog;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.ManagementServer.DataStructures.AuditLogging;

namespace Dratavo.Connect.ManagementServer.Services.Database.AuditLogging
{
    public static class AuditLoggingQueryBuilder
    {
        private static readonly Serilog.ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);

        public static SqlCommand BuildQueryLogCommand(AuditLogEventPageOptions pageOptions)
        {
            // query is dynamic based on input pageOptions.DeletedUsersOnly
            StringBuilder queryBuilder = new StringBuilder();
            // Gets the same FROM, JOIN and WHERE text as the page query but no ORDER BY or OFFSET,
            // so it counts every matching row.
            StringBuilder totalCountBuilder = new StringBuilder();
            SqlCommand queryCommand = new SqlCommand();

            queryBuilder.Append(
                    $"SELECT log.*, u.UserName, u.Anonymized FROM [dbo].[AuditLogs] log " +
                    $"INNER JOIN [{MSParameterInfo.SqlDbMsName}].[dbo].[SecurityUsers] u ON log.userId = u.id ");
            totalCountBuilder.Append($"SELECT count(log.id) as total FROM [dbo].[AuditLogs] log " +
                                     $"INNER JOIN [{MSParameterInfo.SqlDbMsName}].[dbo].[SecurityUsers] u ON log.userId = u.id ");

            // Filter based on existence of SecurityUsers entry
            if (!pageOptions.DeletedUsersOnly) // audit trail is queried for current users and not for users that are anonymized or deleted
            {
                queryBuilder.Append("WHERE u.isEnabled = 1 ");
                totalCountBuilder.Append("WHERE u.isEnabled = 1 ");
            }
            else // audit trail is queried for users that are anonymized or deleted
            {
                queryBuilder.Append("WHERE (u.Anonymized = 1 OR u.isEnabled = 0) ");
                totalCountBuilder.Append("WHERE (u.Anonymized = 1 OR u.isEnabled = 0) ");
            }

            // Each optional filter is ANDed onto the WHERE clause above, and only set options add
            // a parameter.
            if (pageOptions.UserId is not null)
            {
                queryBuilder.Append("AND log.userId = @userId ");
                totalCountBuilder.Append("AND log.userId = @userId ");
                queryCommand.Parameters.AddWithValue("@userId", pageOptions.UserId);
            }

            if (pageOptions.FromDate is not null)
            {
                // Both date bounds are inclusive, and either one can be given alone.
                queryBuilder.Append($"AND log.timestamp >= @fromDate ");
                totalCountBuilder.Append($"AND log.timestamp >= @fromDate ");
                queryCommand.Parameters.AddWithValue("@fromDate", pageOptions.FromDate);
            }
            if (pageOptions.ToDate is not null)
            {
                queryBuilder.Append($"AND log.timestamp <= @toDate ");
                totalCountBuilder.Append($"AND log.timestamp <= @toDate ");
                queryCommand.Parameters.AddWithValue("@toDate", pageOptions.ToDate);
            }
            if (pageOptions.Source is not null)
            {
                queryBuilder.Append($"AND log.source = @source ");
                totalCountBuilder.Append($"AND log.source = @source ");
                // Compared as an int because that is how InsertLogAsync stores the source.
                queryCommand.Parameters.AddWithValue("@source", (int)pageOptions.Source.Value);
            }

            // sort if needed
            if (string.IsNullOrWhiteSpace(pageOptions.SortProperty))
            {
                // Writes the default back into pageOptions, so the caller sees timestamp
                // descending afterwards.
                pageOptions.SortProperty = "timestamp";
                pageOptions.SortAsc = false; // default sorting is by decreasing timestamp
            }
            // The property name goes into brackets as a column identifier. It is not a parameter,
            // so it relies on the caller's allow-list check.
            queryBuilder.Append($"ORDER BY [{pageOptions.SortProperty}] {(pageOptions.SortAsc ? "ASC" : "DESC")} ");

            // take and skip
            queryBuilder.Append($"OFFSET {pageOptions.Skip} ROWS FETCH NEXT {pageOptions.Take} ROWS ONLY ");

            // combined query
            queryCommand.CommandText = queryBuilder.Append("; ").Append(totalCountBuilder).ToString();
            Log.Debug("AuditLog query: {QueryCommandCommandText}", queryCommand.CommandText);

            return queryCommand;
        }
    }
}
