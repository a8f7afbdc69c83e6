/*
 * Writes audit events to the audit database and reads them back a page at a time. InsertLogAsync
 * inserts one AuditLogs row, reads its generated id from the OUTPUT clause, then uses the same
 * open connection to insert the event's targets into AuditTargets in batches. GetAuditEventsAsync
 * checks the paging and sort input, gets a two-statement command from AuditLoggingQueryBuilder,
 * reads the page of rows and then the total count from the second result set. Every connection
 * here uses the audit connection string from MSParameterInfo, and GetTableStatsAsync reports the
 * AuditLogs table size through SQLHelper.
 */
#nullable enable
using System.Reflection;
using Microsoft.Data.SqlClient;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.DataStructures.AuditLogging;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.AuditLogging;
using Dratavo.Connect.Common.Databases;

namespace Dratavo.Connect.ManagementServer.Services.Database.AuditLogging
{
    public class AuditLoggingDatabaseService : IAuditLoggingDatabaseService
    {
        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);
        /// <summary>
        /// nameof yields only the last identifier, so this evaluates to
        /// connect_bulkCopy_partition_lock_for_AuditLogging.
        /// </summary>
        public static readonly string PartitionSyncLockId = $"connect_bulkCopy_partition_lock_for_{nameof(AuditLogging)}";
        /// <summary>
        /// Returned instead of the stored user id for rows whose user is marked Anonymized.
        /// </summary>
        private const int AnonymousUserId = -1;
        private const string AnonymousUsername = "Anonymous";

        /// <summary>
        /// Sort names accepted by ValidateSortProperty, compared case-insensitively. The query
        /// builder writes the sort property straight into the ORDER BY text, so this check must
        /// pass before a command is built.
        /// </summary>
        private static readonly string[] AllowedSortProperties =
        [
            "timestamp",
            "userName",
            "source",
            "action",
            "description",
            "userId"
        ];
        /// <summary>
        /// Passed to BatchingHelper.SliceBatches as the batch size. Each batch becomes one INSERT
        /// with four parameters per tuple, so a full batch carries 800 parameters.
        /// </summary>
        private const int AuditTargetInsertBatchSize = 200;

        /// <summary>
        /// The caller owns the returned open connection and must dispose it.
        /// </summary>
        public async Task<SqlConnection> CreateAndOpenConnectionAsync(string connStr)
        {
            var conn = new SqlConnection(connStr);
            await conn.OpenAsync().ConfigureAwait(false);
            return conn;
        }
        public async Task InsertLogAsync(AuditLogEvent logEvent, IEnumerable<AuditTarget>? targets)
        {
            using var conn = new SqlConnection(MSParameterInfo.SqlConnectionStringAudit.connectionStringUseable);
            await conn.OpenAsync().ConfigureAwait(false);
            using var command = conn.CreateCommand();
            command.CommandText =
                "INSERT INTO [AuditLogs] (Timestamp, UserId, Action, Source, IpAddress, Description, OldValue, NewValue) " +
                " OUTPUT INSERTED.ID " +
                "VALUES (@timestamp, @userId, @action, @source, @ipAddress, @description, @oldValues, @newValues)";
            command.Parameters.AddWithValue("@timestamp", logEvent.Timestamp);
            command.Parameters.AddWithValue("@userId", logEvent.UserId);
            command.Parameters.AddWithValue("@action", (int)logEvent.Action);
            command.Parameters.AddWithValue("@source", (int)logEvent.Source);
            // A null ADO.NET parameter value is treated as not supplied, so nullable fields are
            // sent as DBNull to store SQL NULL.
            command.Parameters.AddWithValue("@ipAddress", (object)logEvent.IpAddress ?? DBNull.Value);
            command.Parameters.AddWithValue("@description", logEvent.Decription);
            command.Parameters.AddWithValue("@oldValues", (object)logEvent.OldValue ?? DBNull.Value);
            command.Parameters.AddWithValue("@newValues", (object)logEvent.NewValue ?? DBNull.Value);

            // The scalar is the OUTPUT INSERTED.ID value. The cast to long assumes the ID column
            // is bigint, and it throws if the value has another type.
            long logId = (long)(await command.ExecuteScalarAsync().ConfigureAwait(false))!;

            // A null or empty target sequence writes the log row only.
            if (targets is not null && targets.Any())
            {
                // Runs synchronously on the connection that is still open, and every target row
                // gets the log event's timestamp.
                InsertAuditTargets(conn, logId, targets, logEvent.Timestamp);
            }
        }

        /// <summary>
        /// Builds and runs one multi-row INSERT per batch. Each tuple holds the log id, target id,
        /// target type as an int, and the shared timestamp.
        /// </summary>
        private static void InsertAuditTargets(SqlConnection conn, long logId, IEnumerable<AuditTarget> targets, DateTimeOffset timeStamp)
        {
            var batches = BatchingHelper.SliceBatches(targets, AuditTargetInsertBatchSize);

            foreach (var batch in batches)
            {
                ParameterizedQueryBuilder queryBuilder = new ParameterizedQueryBuilder();
                queryBuilder.AddStatement("INSERT into [AuditTargets](AuditLogId, TargetId, TargetType, TimeStamp) VALUES ");
                // This flag is true once the first tuple is written, so a comma
                // precedes every tuple after the first.
                bool hasPreviousTuple = false;

                foreach (AuditTarget auditTarget in batch)
                {
                    if (hasPreviousTuple)
                    {
                        queryBuilder.AddStatement(",");
                    }

                    hasPreviousTuple = true;
                    queryBuilder.AddStatement("(@p0, @p1, @p2, @p3)")
                        .WithParameters(logId, auditTarget.TargetId, (int)auditTarget.TargetType, timeStamp);
                }

                // Runs each batch as soon as it is built, so if a later batch fails, the earlier
                // batches stay inserted.
                queryBuilder.Exec(conn);
            }
        }

        public async Task<PaginatedItems<AuditLogEventView>> GetAuditEventsAsync(AuditLogEventPageOptions pageOptions)
        {
            // Take must be at least 1 and Skip at least 0. These values are written as numbers
            // into the OFFSET/FETCH clause.
            if (pageOptions.Take < 1)
            {
                throw new InvalidArgumentException(ErrorCode.InvalidTakeParameter, "Take");
            }

            if (pageOptions.Skip < 0)
            {
                throw new InvalidArgumentException(ErrorCode.InvalidSkipParameter, "Skip");
            }

            // A blank sort property passes here, and the query builder then sorts by timestamp
            // descending.
            if (!ValidateSortProperty(pageOptions.SortProperty))
            {
                throw new InvalidArgumentException(ErrorCode.InvalidSortProperty, "SortProperty");
            }

            // The command is built without a connection and gets one once the connection is open.
            // Building it can overwrite pageOptions.SortProperty and SortAsc.
            SqlCommand queryCommand = AuditLoggingQueryBuilder.BuildQueryLogCommand(pageOptions);
            int totalCount = 0;
            List<AuditLogEventView> eventLogs = [];

            try
            {
                using (SqlConnection conn = new SqlConnection(MSParameterInfo.SqlConnectionStringAudit.connectionStringUseable))
                {
                    await conn.OpenAsync().ConfigureAwait(false);
                    queryCommand.Connection = conn;

                    using (var reader = await queryCommand.ExecuteReaderAsync().ConfigureAwait(false))
                    {
                        // When the page result set is empty, the count result set is never read
                        // and TotalCount stays 0.
                        if (reader.HasRows)
                        {
                            // Get audit event log
                            while (await reader.ReadAsync().ConfigureAwait(false))
                            {
                                var eventLog = new AuditLogEventView
                                {
                                    Timestamp = (DateTimeOffset)reader["timestamp"],
                                };

                                // For anonymized users the stored id and name are replaced with
                                // the anonymous placeholders.
                                bool anonymized = (bool)reader["Anonymized"];
                                eventLog.UserId = anonymized ? AnonymousUserId : (int)reader["userId"];
                                eventLog.UserName = anonymized ? AnonymousUsername : (string)reader["UserName"];
                                // Stored numbers that no enum member defines are mapped to Unknown
                                // rather than cast to an undefined enum value.
                                eventLog.Source = Enum.IsDefined(typeof(AuditSource), reader["source"])
                                    ? (AuditSource)reader["source"]
                                    : AuditSource.Unknown;
                                eventLog.Action = Enum.IsDefined(typeof(AuditAction), reader["action"])
                                    ? (AuditAction)reader["action"]
                                    : AuditAction.Unknown;
                                eventLog.Description = (string)reader["description"];

                                eventLogs.Add(eventLog);
                            }

                            // Get total count 
                            if (await reader.NextResultAsync().ConfigureAwait(false) && await reader.ReadAsync().ConfigureAwait(false))
                            {
                                // SQL count() returns int, which matches this cast.
                                totalCount = (int)reader["total"];
                            }
                            else
                            {
                                Log.Warning("Missing result about total row count");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while connecting or reading is wrapped as an internal server error.
                // The validation exceptions above are thrown before the try block and are not
                // wrapped.
                throw new InvalidStateException(ErrorCode.InternalServerError, "Exception retrieving audit logs", ex);
            }

            return new PaginatedItems<AuditLogEventView> { Items = eventLogs, TotalCount = totalCount };
        }

        /// <summary>
        /// Returns true for null, empty or whitespace input, and otherwise only for a
        /// case-insensitive match in AllowedSortProperties.
        /// </summary>
        private static bool ValidateSortProperty(string sortProperty) =>
            string.IsNullOrWhiteSpace(sortProperty) ||
            AllowedSortProperties.Any(x => string.Equals(sortProperty, x, StringComparison.InvariantCultureIgnoreCase));

       
        public async ValueTask<DBTableStats> GetTableStatsAsync()
        {
            // since we have connection string, we can directly call the method without initiating a connection.
            return await SQLHelper.GetTableSizeGbAsync(MSParameterInfo.SqlConnectionStringAudit.connectionStringUseable, "AuditLogs");
        }
    }
}
