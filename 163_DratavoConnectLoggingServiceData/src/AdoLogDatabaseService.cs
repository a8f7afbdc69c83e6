/*
 * Stores and queries log entries in a SQL Server Logs table, and keeps settings and server
 * certificates in the same database. FindLogsAsync, CountLogsByLevelAsync and ZipLogsAsync share
 * one builder, BuildWhereClause, which adds the filter parameters to the caller's command and
 * returns the WHERE text. The raw SQL then runs through ADO.NET readers. InsertLogsAsync builds a
 * DataTable and writes it with SqlBulkCopy under a retry policy and a shared partition lock.
 * Settings are JSON strings in dbo.Settings, read with ADO.NET or through CreateSqDatabase and
 * written with a MERGE. Each database call opens its own connection from the constructor's string,
 * and no connection is kept in a field.
 */
using System.Data;
using System.Diagnostics;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using Polly;
using Polly.Retry;
using Serilog;
using SqExpress;
using SqExpress.DataAccess;
using SqExpress.Syntax.Boolean;
using SqExpress.Syntax.Names;
using SqExpress.SqlExport;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Common.Settings;
using Dratavo.Connect.LoggingService.Database.Ado.SqTables;
using Dratavo.Connect.LoggingService.Models;
using Dratavo.Connect.Common.Databases;
using Dratavo.Connect.Common.Archival;
using SqExpress.Syntax.Select;
using System.Threading.Tasks;
using System.Data.Common;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;

using System;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Collections.Generic;

// ReSharper disable AccessToDisposedClosure

namespace Dratavo.Connect.LoggingService.Database.Ado
{
    /// <summary>
    /// Instance state is two readonly strings. The retry policies and logger are static, and every
    /// connection and command is created inside the call that uses it.
    /// </summary>
    public class AdoLogDatabaseService : ILogDatabaseService
    {
        /// <summary>
        /// Used unchanged for every SqlConnection and passed to the SQL helpers.
        /// </summary>
        private readonly string connectionString;
        /// <summary>
        /// Returned by GetLoggableString and written to the debug log before each bulk insert in
        /// place of connectionString.
        /// </summary>
        private readonly string loggableConnectionString;

        /// <summary>
        /// Value of the name column of the dbo.Settings row whose JSON is read as a SyslogConfig.
        /// </summary>
        private const string SyslogConfigName = "SyslogConfig";

        /// <summary>
        /// Settings row for the truncation config. It is the only config here that is both read and
        /// written.
        /// </summary>
        private const string TruncationsParamsConfigName = "TruncationsParams";

        /// <summary>
        /// Settings row for the reindexing config, which is only read here.
        /// </summary>
        private const string DatabaseReindexingConfigName = "DatabaseReindexingConfig";

        /// <summary>
        /// The source context comes from the declaring type found by reflection, so every entry
        /// from this class is tagged with it.
        /// </summary>
        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Describes the Logs table to the sliding-window helper when ValidateDatabaseSchemaAsync
        /// checks for the partition function.
        /// </summary>
        private static readonly TruncationTableInfo LogsTable = new TruncationTableInfo("Logs");

        /// <summary>
        /// Retries any exception up to 3 times after the first try, waiting 3^attempt seconds. That
        /// gives waits of 3, 9 and 27 seconds, so at most four runs and 39 seconds of waiting.
        /// </summary>
        private static readonly AsyncRetryPolicy ReIndexRetryPolicy = Policy.Handle<Exception>().WaitAndRetryAsync(
                   3,
                   attempt => TimeSpan.FromSeconds(Math.Pow(3d, attempt)),
                   (exception, timeSpan, retryCount, context) =>
                   {
                       // Runs before each wait and gets the retry number (1 to 3) and the coming
                       // delay.
                       Log.Error(exception, "re-index failure. Retry {RetryCount} after {TimeSpanSeconds} seconds due to exception",
                               retryCount, timeSpan.Seconds);
                   });

        /// <summary>
        /// Same 3, 9 and 27 second backoff, but only for SqlException and
        /// InvalidOperationException. Any other exception, or a fourth failure, is thrown out of
        /// ExecuteAsync to the caller of InsertLogsAsync.
        /// </summary>
        private static readonly AsyncRetryPolicy BulkInsertRetryPolicy = Policy.Handle<SqlException>()
            .Or<InvalidOperationException>().WaitAndRetryAsync(
                3,
                attempt => TimeSpan.FromSeconds(Math.Pow(3d, attempt)),
                (exception, timeSpan, retryCount, context) =>
                {
                    // The warning goes out first, then a second entry carries the exception,
                    // worded by its type.
                    Log.Warning("Retry {RetryCount} after {TimeSpanSeconds} seconds due to exception", retryCount, timeSpan.Seconds);
                    // Only the two handled exception types can reach this switch, so there is no
                    // default branch.
                    switch (exception)
                    {
                        case SqlException sqlException:
                            Log.Error(sqlException, "Error occurred in SQL server while bulk inserting log entries");
                            break;
                        case InvalidOperationException invalidOperationException:
                            Log.Error(invalidOperationException, "SQL connection closed while bulk inserting log entries");
                            break;
                    }
                });

        /// <summary>
        /// Nothing is opened here. The string is only checked when a method first connects.
        /// </summary>
        public AdoLogDatabaseService(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>
        /// Sends one batch with two statements: the page of matching rows, then a count over the
        /// same WHERE. totalCount therefore ignores skip and take. Any exception is logged and
        /// swallowed, and the caller gets the result as filled so far, which may be an empty list.
        /// </summary>
        public async Task<LogQueryResult> FindLogsAsync(DateTimeOffset? start, DateTimeOffset? end, string[] levels,
            string componentId, string[] deviceIds, string searchText, int skip, int take,
            LogQuerySorting sortField, bool sortAsc)
        {
            // Times connection opening, both statements and all row reading, for the closing debug
            // entry.
            var sw = Stopwatch.StartNew();
            var result = new LogQueryResult();

            try
            {
                using (SqlConnection con = new SqlConnection(connectionString))
                using (var cmd = new SqlCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.Connection = con;
                    // SELECT * is read by column name below, so every column named in the mapping
                    // must exist in Logs.
                    var queryString = "SELECT * FROM Logs ";
                    // Returns "" or "WHERE ... " with a trailing space, and adds the matching
                    // parameters to cmd. The text is only valid with this cmd.
                    var whereClause = BuildWhereClause(cmd, start, end, levels, componentId, deviceIds, searchText);
                    queryString += whereClause;

                    // T-SQL allows OFFSET/FETCH only after ORDER BY, so the ordering is always
                    // added even when no page is requested.
                    queryString += $"ORDER BY {TSqlExporter.Default.ToSql(BuildOrderByExpression(sortField, sortAsc))} ";
                    // Paging applies only when skip >= 0 and take >= 1. With skip 20 and take 10
                    // you get matches 21 to 30. With take 0, every matching row comes back.
                    if (skip >= 0 && take >= 1)
                    {
                        // skip and take are ints written into the text; only filter values travel
                        // as parameters.
                        queryString += $"OFFSET {skip} ROWS ";
                        queryString += $"FETCH NEXT {take} ROWS ONLY";
                    }

                    // Both statements are one batch on one command, so the count reuses the same
                    // parameters as the page query.
                    queryString += "; SELECT count(*) FROM Logs " + whereClause;
                    Log.Debug("Querying database: {QueryString}", queryString);
                    cmd.CommandText = queryString;

                    await con.OpenAsync().ConfigureAwait(false);
                    // The first result set is the page of rows, and the second is the single count
                    // row.
                    var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false);
                    while (await reader.ReadAsync().ConfigureAwait(false))
                    {
                        // TransactionId becomes null for DBNull and is otherwise unboxed as int,
                        // so the column must hold int. TimeStamp is read back by parsing its
                        // string form.
                        result.serializableLogEntries.Add(new SerializableLogEntry
                        {
                            ComponentId = reader["ComponentId"].ToString(),
                            Domain = reader["Domain"].ToString(),
                            ExceptionString = reader["Exception"].ToString(),
                            Identity = reader["Identity"].ToString(),
                            Level = reader["Level"].ToString(),
                            LoggerName = reader["LoggerName"].ToString(),
                            Message = reader["Message"].ToString(),
                            ThreadName = reader["ThreadName"].ToString(),
                            TimeStamp = DateTimeOffset.Parse(reader["TimeStamp"].ToString()),
                            UserName = reader["UserName"].ToString(),
                            TransactionId = reader["TransactionId"] != DBNull.Value ? (int?)reader["TransactionId"] : null,
                            MessageId = reader["MessageId"].ToString(),
                            DeviceId = reader["DeviceId"].ToString(),
                            DeviceTypeId = reader["DeviceTypeId"].ToString(),
                            ProtocolId = reader["ProtocolId"].ToString(),
                            ProtocolInstanceId = reader["ProtocolInstanceId"].ToString()
                        });
                    }
                    // Moves to the count statement's result. If it is missing, totalCount keeps
                    // its initial value.
                    if (await reader.NextResultAsync().ConfigureAwait(false))
                    {
                        await reader.ReadAsync().ConfigureAwait(false);
                        // Convert.ToInt64 accepts the int that count(*) returns.
                        result.totalCount = Convert.ToInt64(reader[0]);
                    }
                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                // Failures from BuildOrderByExpression also land here. Sorting by Domain, for
                // example, logs a NotImplementedException and returns no rows.
                Log.Error(ex, "Exception occurred when finding logs");
            }
            
            // Runs on both success and failure, so the counts show what was actually read.
            Log.Debug("Retrived {I} logs out of {QueryResultTotalCount} total in {StopwatchElapsedMilliseconds}ms",
                    result.serializableLogEntries.Count, result.totalCount, sw.ElapsedMilliseconds);
            return result;
        }

        /// <summary>
        /// Maps the sort enum to a SqExpress column and direction. TimeStamp and Default both sort
        /// by TimeStamp. Domain throws NotImplementedException, and any value not listed throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static ExprOrderBy BuildOrderByExpression(LogQuerySorting sortField, bool sortAsc)
        {
            // Alias.Empty renders the column with no alias prefix, matching the unaliased FROM
            // Logs in the raw text.
            TblLogs tLogs = AllTables.GetLogs(Alias.Empty);

            ExprColumn field;

            switch (sortField)
            {
                // Default (the former DEPRECATED_ID) falls through to the timestamp sort, so older callers still get a
                // valid ordering.
                case LogQuerySorting.TimeStamp:
                //This case used to be component ID, but ordering by that is terrible for performance, and already coded to do this instead
                case LogQuerySorting.Default:
                    field = tLogs.TimeStamp;
                    break;
                case LogQuerySorting.Domain:
                    throw new NotImplementedException("Sorting by Domain has not been implemented yet");
                case LogQuerySorting.Level:
                    field = tLogs.Level;
                    break;
                case LogQuerySorting.Message:
                    field = tLogs.Message;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(sortField), sortField, null);
            }

            // For example, Level with sortAsc false yields a descending order on Level, which
            // FindLogsAsync renders with TSqlExporter.
            return sortAsc ? SqQueryBuilder.Asc(field) : SqQueryBuilder.Desc(field);
        }

        private static string BuildWhereClause(SqlCommand cmd, DateTimeOffset? start, DateTimeOffset? end,
            string[] levels, string componentId, string[] deviceIds, string searchText)
        {
            List<string> whereClauses = new List<string>();

            // The time filter needs both bounds. With only start or only end there is no time
            // filter. BETWEEN includes both ends.
            if (start != null && end != null)
            {
                cmd.Parameters.Add("@Start", SqlDbType.DateTimeOffset).Value = start;
                cmd.Parameters.Add("@End", SqlDbType.DateTimeOffset).Value = end;
                whereClauses.Add("TimeStamp BETWEEN @Start AND @End");
            }
            // levels must not be null here, unlike deviceIds. An empty array means no level
            // filter, which is how CountLogsByLevelAsync skips it.
            if (levels.Length > 0)
            {
                List<string> lvls = new List<string>(levels.Length);
                for (int i = 0; i < levels.Length; i++)
                {
                    var level = levels[i];
                    // Numbered names keep each value separate. ["ERROR","WARN"] becomes "Level in
                    // (@Level0,@Level1)" with two parameters.
                    lvls.Add("@Level" + i);
                    cmd.Parameters.Add("@Level" + i, SqlDbType.VarChar).Value = level;
                }
                whereClauses.Add("Level in (" + string.Join(",", lvls) + ")");
            }
            // null means no filter, but an empty string still filters for ComponentId = ''.
            if (componentId != null)
            {
                cmd.Parameters.Add("@ComponentId", SqlDbType.VarChar).Value = componentId;
                whereClauses.Add("ComponentId = @ComponentId");
            }
            if (searchText != null)
            {
                // The % wrapping makes it a contains match. A % or _ typed in searchText still
                // acts as a LIKE wildcard.
                cmd.Parameters.Add("@SearchText", SqlDbType.VarChar).Value = "%" + searchText + "%";
                whereClauses.Add("Message LIKE @SearchText");
            }
            // A null or empty array adds no device filter. Each id is trimmed and sent as
            // NVarChar(100).
            if (deviceIds != null && deviceIds.Count() > 0)
            {
                List<string> deviceIdNames = new List<string>(deviceIds.Length);
                for (int i = 0; i < deviceIds.Length; i++)
                {
                    deviceIdNames.Add("@DeviceId" + i);
                    // Trimming makes " dev1 " match a stored "dev1".
                    cmd.Parameters.Add("@DeviceId" + i, SqlDbType.NVarChar, 100).Value = deviceIds[i].Trim();
                }
                whereClauses.Add("DeviceId in (" + string.Join(",", deviceIdNames) + ")");
            }

            // Stays "" when no filter applies, so callers append ORDER BY or GROUP BY directly
            // after FROM Logs.
            var whereClause = "";
            if (whereClauses.Count > 0)
            {
                whereClause += "WHERE ";
                whereClause += string.Join(" AND ", whereClauses) + " ";
            }
            return whereClause;
        }

        /// <summary>
        /// Counts matching rows per Level, using the same filters as FindLogsAsync except levels.
        /// Any exception is logged and the dictionary is returned as filled so far, possibly empty.
        /// </summary>
        public async Task<Dictionary<string, long>> CountLogsByLevelAsync(DateTimeOffset? start, DateTimeOffset? end,
            string componentId, string[] deviceIds, string searchText)
        {
            var mapping = new Dictionary<string, long>();
            var sw = Stopwatch.StartNew();

            using (SqlConnection con = new SqlConnection(connectionString))
            {
                try
                {
                    var cmd = new SqlCommand();
                    cmd.CommandType = CommandType.Text;
                    cmd.Connection = con;
                    // Raised from the 30-second SqlCommand default because grouping the whole
                    // filtered table can run long.
                    cmd.CommandTimeout = 120;

                    var queryString = "SELECT [Level], count(*) as [Count] FROM Logs ";
                    // An empty levels array drops the level filter, so every level gets a count.
                    var whereClause = BuildWhereClause(cmd, start, end, new string[0], componentId, deviceIds, searchText);
                    queryString += whereClause;
                    queryString += "GROUP BY Level";
                    cmd.CommandText = queryString;
                    Log.Debug("Querying database: {QueryString}", queryString);

                    await con.OpenAsync().ConfigureAwait(false);
                    var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false);
                    while (await reader.ReadAsync().ConfigureAwait(false))
                    {
                        // The lower-case names still resolve because the reader's name lookup
                        // falls back to a case-insensitive match. Count is read as Int32 and
                        // stored as long.
                        mapping[reader["level"].ToString()] = Convert.ToInt32(reader["count"]);
                    }
                    Log.Debug("got level counts in {SwElapsedMilliseconds}ms", sw.ElapsedMilliseconds);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Exception occurred counting logs");
                }
            }
            return mapping;
        }

        /// <summary>
        /// Blocks the calling thread until the async size query finishes.
        /// </summary>
        public DBTableStats GetLogsSize()
        {
            return SQLHelper.GetTableSizeGbAsync(connectionString, "Logs").ConfigureAwait(false).GetAwaiter().GetResult();
        }

        /// <summary>
        /// ExecuteAndCaptureAsync never throws here. After four failed runs the method returns
        /// null; otherwise it returns the helper's output lines.
        /// </summary>
        public async Task<List<string>> ReIndexAsync(DatabaseReindexingConfig config)
        {
            var retryResult = await ReIndexRetryPolicy.ExecuteAndCaptureAsync(async () =>
            {
                // The per-attempt timeout comes from config, and the whole rebuild repeats on each
                // retry.
                var result = await SQLHelper.CallRebuildIndexAsync(connectionString, config.ReindexingRequestTimeoutSec);
                foreach (var resultLine in result)
                {
                    // Each returned line is logged on every successful run, before the lines are
                    // returned.
                    Log.Information("re-index: {Info}", resultLine);
                }
                return result;
            });

            return retryResult.Outcome == OutcomeType.Successful ? retryResult.Result : null;
        }

        /// <summary>
        /// Builds a zip in memory with one entry, logs.txt, holding one line per matching row,
        /// newest first and with no paging. Failures are not caught and reach the caller. The line
        /// format is timestamp [level] [thread] [domain] message.
        /// </summary>
        public async Task<byte[]> ZipLogsAsync(DateTimeOffset? start, DateTimeOffset? end, string[] levels,
            string componentId, string[] deviceIds, string searchText)
        {
            using (SqlConnection con = new SqlConnection(connectionString))
            using (var cmd = new SqlCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.Connection = con;
                // WITH (NOLOCK) reads without waiting on writers' locks, so the export can include
                // uncommitted rows.
                string sqlCommandText =
                    "SELECT Timestamp, Level, ThreadName, Domain, Message FROM Logs WITH (NOLOCK) ";
                var whereClause = BuildWhereClause(cmd, start, end, levels, componentId, deviceIds, searchText);
                sqlCommandText += whereClause;
                sqlCommandText += "ORDER BY TimeStamp DESC ";

                Log.Debug("Querying database: {QueryString}", sqlCommandText);

                cmd.CommandText = sqlCommandText;
                await con.OpenAsync().ConfigureAwait(false);
                var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false);
                long numRows = 0;
                using (var zipMemoryStream = new MemoryStream())
                {
                    // leaveOpen is true so zipMemoryStream survives disposal of the archive.
                    // Disposing the archive writes the zip directory, so the bytes are only
                    // complete after this block.
                    using (var archive = new ZipArchive(zipMemoryStream, ZipArchiveMode.Create, true))
                    {
                        var entry = archive.CreateEntry("logs.txt");
                        // Disposing the StreamWriter flushes the text into the entry before the
                        // archive closes.
                        using (var entryStream = entry.Open())
                        using (var streamWriter = new StreamWriter(entryStream))
                        {
                            while (await reader.ReadAsync().ConfigureAwait(false))
                            {
                                string timeStamp = reader["TimeStamp"].ToString();
                                // Padding aligns columns. Level "INFO" becomes "INFO " and thread
                                // "5" becomes " 5", giving "... [INFO ] [ 5] ...".
                                string level = reader["Level"].ToString().PadRight(5);
                                string threadName = reader["ThreadName"].ToString().PadLeft(2);
                                string domain = reader["Domain"].ToString();
                                string message = reader["Message"].ToString();
                                await streamWriter.WriteLineAsync($"{timeStamp} [{level}] [{threadName}] [{domain}] {message}");
                                numRows++;
                            }
                        }
                    }
                    Log.Debug("{NumRows} rows written to file", numRows);
                    using (var outputMemoryStream = new MemoryStream())
                    {
                        // The archive leaves the position at the end, so it is rewound before
                        // copying.
                        zipMemoryStream.Seek(0, SeekOrigin.Begin);
                        await zipMemoryStream.CopyToAsync(outputMemoryStream);
                        return outputMemoryStream.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Maps every entry to a row of a DataTable shaped like Logs, then bulk copies the whole
        /// table in one attempt loop. After the retries run out the exception is thrown to the
        /// caller. An empty list still goes through the loop and sends no rows.
        /// </summary>
        public async Task InsertLogsAsync(List<SerializableLogEntry> logEntries)
        {
            Log.Debug("Bulk inserting {LogEntriesCount} log entries", logEntries.Count);

            // Started before connecting, so the logged time includes the DataTable build and any
            // retry waits.
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            using (var con = new SqlConnection(connectionString))
            {
                Log.Debug("Opening SQL connection with: {LoggableConnectionString}", loggableConnectionString);
                // Opened outside the retry. The retry body reopens it only if it is no longer
                // Open.
                await con.OpenAsync().ConfigureAwait(false);

                var dataTable = CreateDataTable();
                foreach(var logEntry in logEntries)
                {
                    var row = dataTable.NewRow();
                    row["ComponentId"] = logEntry.ComponentId;
                    row["Domain"] = logEntry.Domain;
                    row["Exception"] = logEntry.ExceptionString;
                    row["Identity"] = logEntry.Identity;
                    // The stored Level is the legacy form returned by LogLevelMapper, and that is
                    // the value FindLogsAsync's level filter compares against.
                    row["Level"] = LogLevelMapper.MapToLegacyFormat(logEntry.Level);
                    row["LoggerName"] = logEntry.LoggerName;
                    row["Message"] = logEntry.Message;
                    row["ThreadName"] = logEntry.ThreadName;
                    row["TimeStamp"] = logEntry.TimeStamp;
                    row["UserName"] = logEntry.UserName;
                    // Left unset, the cell stays DBNull. FindLogsAsync reads that back as a null
                    // TransactionId.
                    if (logEntry.TransactionId != null)
                    {
                        row["TransactionId"] = logEntry.TransactionId;
                    }
                    row["DeviceId"] = logEntry.DeviceId;
                    row["DeviceTypeId"] = logEntry.DeviceTypeId;
                    row["MessageId"] = logEntry.MessageId;
                    row["ProtocolId"] = logEntry.ProtocolId;
                    row["ProtocolInstanceId"] = logEntry.ProtocolInstanceId;
                    dataTable.Rows.Add(row);
                }

                // The DataTable is built once, outside the retry, so each attempt sends the same
                // rows. Every attempt opens its own sync connection, and con is reopened when an
                // earlier attempt left it closed.
                await BulkInsertRetryPolicy.ExecuteAsync(async () =>
                {
                    // Close before OpenAsync puts a broken connection back into the Closed state
                    // so it can be opened again.
                    if (con.State != ConnectionState.Open)
                    {
                        con.Close();
                        await con.OpenAsync().ConfigureAwait(false);
                    }
                    // Only carries the partition lock. It is disposed at the end of each attempt,
                    // which ends the lock's scope.
                    using (var syncConnection = new SqlConnection(connectionString))
                    {
                        await syncConnection.OpenAsync();
                        // Takes the lock with shared: true for
                        // LogDatabaseConstants.PartitionSyncLockId and holds it only while the
                        // rows are written.
                        await using (await BulkCopyPartitionSynchronizationHelper.SynchronizePartitionOperationTryReuseTransactionAsync(
                                LogDatabaseConstants.PartitionSyncLockId,
                                syncConnection,
                                shared: true))
                        using (var bulkCopy = new SqlBulkCopy(con) { DestinationTableName = "Logs" })
                        {
                            await bulkCopy.WriteToServerAsync(dataTable);
                        }
                    };

                    // Inside the retried lambda, so it is logged only after the attempt that
                    // succeeds.
                    Log.Debug("Inserted {LogEntriesCount} logs in to SQL in {StopwatchElapsedMilliseconds}ms",
                        logEntries.Count, stopwatch.ElapsedMilliseconds);
                });
            }
        }

        /// <summary>
        /// Gives callers the string held for logging rather than connectionString.
        /// </summary>
        public string GetLoggableString()
        {
            return this.loggableConnectionString;
        }

        /// <summary>
        /// Synchronous read. GetSetting returns null when no row matches or its JSON is blank.
        /// </summary>
        public SyslogConfig GetSyslogConfig()
        {
            return GetSetting<SyslogConfig>(SyslogConfigName);
        }

        /// <summary>
        /// Failures are logged and not rethrown, so the caller cannot tell whether the level was
        /// saved.
        /// </summary>
        public async Task SaveLogLevelAsync(string level)
        {
            try
            {
                await SQLHelper.SetLoggingServiceLogLevelAsync(connectionString, level).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Fail to save log level to db");
            }
        }

        /// <summary>
        /// Returns null when the helper throws, so null covers both a failed read and whatever null
        /// the helper itself returns.
        /// </summary>
        public async Task<string> GetLogLevelAsync()
        {
            string level = null;
            try
            {
                level = await SQLHelper.GetLoggingServiceLogLevelAsync(connectionString).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Fail to get log level from db");
            }

            return level;
        }

        /// <summary>
        /// Throws if the Logs table lacks the partition function the sliding-window helper checks
        /// for. The Fatal entry is written before the throw.
        /// </summary>
        public async Task ValidateDatabaseSchemaAsync()
        {
            var isTableConfigured = await SqlSlidingWindowHelper.CheckIsTableConfiguredAsync(connectionString, LogsTable).ConfigureAwait(false);
            if (!isTableConfigured)
            {
                var message = $"{LogsTable.TableName} table does not contain required partition function, most likely database is not updated and can not be used by a partitions based algorithms";
                Log.Fatal(message);
                throw new Exception(message);
            }
        }

        /// <summary>
        /// Null when the settings row is missing or its JSON is blank.
        /// </summary>
        public async Task<LogDatabaseTruncationConfig> GetDatabaseTruncationConfigAsync()
        {
            return await GetSettingAsync<LogDatabaseTruncationConfig>(TruncationsParamsConfigName);
        }

        public async Task<DatabaseReindexingConfig> GetDatabaseReindexingConfigAsync()
        {
            return await GetSettingAsync<DatabaseReindexingConfig>(DatabaseReindexingConfigName);
        }

        /// <summary>
        /// Inserts the row on first save and overwrites its JSON after that.
        /// </summary>
        public async Task SetDatabaseTruncationConfigAsync(LogDatabaseTruncationConfig config)
        {
            await SetSettingAsync(TruncationsParamsConfigName, config);
        }


        /// <summary>
        /// Synchronous form of GetSettingAsync. TOP(1) has no ORDER BY, so if several rows share a
        /// name, any one of them may be used. A missing row or blank JSON gives null.
        /// </summary>
        private T GetSetting<T>(string name) where T : class
        {
            const string sql = "SELECT TOP(1) json FROM dbo.Settings WHERE name = @name";

            using (var conn = new SqlConnection(connectionString))
            using (var cmd = new SqlCommand(sql, conn))
            {
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.Add("@name", SqlDbType.NVarChar).Value = name;
                conn.Open();

                using (var r = cmd.ExecuteReader())
                {
                    if (r.Read())
                    {
                        var config = r.GetString(0);
                        if (!string.IsNullOrWhiteSpace(config))
                        {
                            return JsonConvert.DeserializeObject<T>(config);
                        }
                    }
                }
            }

            return default(T);
        }

        /// <summary>
        /// The handler runs once per returned row and TOP 1 limits that to one. With no row, config
        /// stays null and the method returns null.
        /// </summary>
        private async Task<T> GetSettingAsync<T>(string name) where T : class
        {
            var tSettings = AllTables.GetSettings();

            string config = null;

            using (var db = CreateSqDatabase())
            {
                await SqQueryBuilder
                    .SelectTop(1, tSettings.Json)
                    .From(tSettings)
                    .Where(tSettings.Name == name)
                    .Query(db, handler => { config = tSettings.Json.Read(handler); });
            }

            if (!string.IsNullOrWhiteSpace(config))
            {
                return JsonConvert.DeserializeObject<T>(config);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// MERGE keyed on Name. An existing row gets its Json replaced and a missing row is
        /// inserted, so one call both creates and updates. A null value is stored as the JSON text
        /// null, which later deserializes back to null.
        /// </summary>
        private async Task SetSettingAsync<T>(string name, T value) where T : class
        {
            var valueJson = JsonConvert.SerializeObject(value);
            var tSettings = AllTables.GetSettings();

            using (var db = CreateSqDatabase())
            {
                await SqQueryBuilder
                    .MergeDataInto(tSettings, new[] {name})
                    .MapDataKeys(x => x.Set(x.Target.Name, x.Source))
                    .WhenMatchedThenUpdate()
                    .AlsoSet(s => s.Set(s.Target.Json, valueJson))
                    .WhenNotMatchedByTargetThenInsert()
                    .AlsoInsert(s => s.Set(s.Target.Json, valueJson))
                    .Done()
                    .Exec(db)
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// ExecuteScalarAsync gives null when no active row exists and DBNull when Thumbprint is
        /// NULL. Both become null.
        /// </summary>
        public async Task<string> GetActiveServerCertificateThumbprintAsync()
        {
            await using (var connnection = new SqlConnection(connectionString))
            {
                const string SqlCommand = "SELECT TOP (1) [Thumbprint] FROM [ConnectCertificates] WHERE [IsActive] = 1";
                await using (var cmd = new SqlCommand(SqlCommand, connnection))
                {
                    await connnection.OpenAsync().ConfigureAwait(false);
                    var result = await cmd.ExecuteScalarAsync().ConfigureAwait(false);
                    return result is DBNull ? null : result?.ToString();
                }
            }
        }

        /// <summary>
        /// Decrypts the first active row into a certificate with an exportable private key. With no
        /// ORDER BY, several active rows give no fixed choice. Returns null when none is active.
        /// </summary>
        public X509Certificate2 GetServerCertificate(IDataProtector dataProtector)
        {
            const string sql = "SELECT [Content], [Password] FROM [ConnectCertificates] WHERE [IsActive] = 1";

            using (var conn = new SqlConnection(connectionString))
            using (var cmd = new SqlCommand(sql, conn))
            {
                cmd.CommandType = CommandType.Text;
                conn.Open();

                using (var r = cmd.ExecuteReader())
                {
                    if (r.Read())
                    {
                        var certContent = (byte[])r["Content"];
                        var password = r.GetString(r.GetOrdinal("Password"));
                        return CertificateContentToX509(certContent, password, true, dataProtector);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The new row starts inactive (IsActive 0) until ActivateCertificate is called. The
        /// password and content are stored encrypted by dataProtector, and Label repeats FileName.
        /// Returns true when the insert affects a row.
        /// </summary>
        public bool InsertCertificate(byte[] certData, DateTime expiryDate, CertificateBase64Dto certificate, IDataProtector dataProtector)
        {
            const string sql = "Insert into dbo.ConnectCertificates (CertificateType, FileName, Password, UploadedTimeStamp, IsActive, ExpiryDate, Thumbprint, Label, Protocol, RootCertificateThumbprint, Content) VALUES (@CertificateType, @FileName, @Password, @UploadedTimeStamp, @IsActive, @ExpiryDate, @Thumbprint, @Label, @Protocol, @RootCertificateThumbprint, @Content)";

            using (var conn = new SqlConnection(connectionString))
            using (var cmd = new SqlCommand(sql, conn))
            {
                cmd.CommandType = CommandType.Text;
                conn.Open();

                cmd.Parameters.AddWithValue("@CertificateType", certificate.CertificateType.ToString());
                cmd.Parameters.AddWithValue("@FileName", certificate.FileName.ToString());
                cmd.Parameters.AddWithValue("@Password", dataProtector.Encrypt(certificate.Password));
                cmd.Parameters.AddWithValue("@UploadedTimeStamp", DateTimeOffset.UtcNow);
                cmd.Parameters.AddWithValue("@IsActive", 0);
                cmd.Parameters.AddWithValue("@ExpiryDate", expiryDate);
                cmd.Parameters.AddWithValue("@Thumbprint", certificate.Thumbprint);
                cmd.Parameters.AddWithValue("@Label", certificate.FileName);
                cmd.Parameters.AddWithValue("@Protocol", certificate.Protocol.ToString());
                cmd.Parameters.AddWithValue("@RootCertificateThumbprint", certificate.RootCertificateThumbprint);
                cmd.Parameters.AddWithValue("@Content", dataProtector.Encrypt(certData));

                if (cmd.ExecuteNonQuery() > 0)
                {
                    Log.Debug("Certificate inserted successfully!");
                    return true;
                }
                else
                {
                    Log.Error("Certificate Insertion failed.");
                    return false;
                }
            }
        }

        /// <summary>
        /// Runs two UPDATEs on one connection with no transaction. If the old thumbprint matches
        /// nothing, it returns false before touching the new one. If the new one matches nothing,
        /// the old row has already been deactivated and false is returned.
        /// </summary>
        public bool ActivateCertificate(string newCertificateThumbprint, string oldCertificateThumbprint)
        {
            const string sql = "Update dbo.ConnectCertificates SET IsActive = @IsActive WHERE Thumbprint = @Thumbprint";

            using (var conn = new SqlConnection(connectionString))
            {
                using (var cmdInActive = new SqlCommand(sql, conn))
                {
                    cmdInActive.CommandType = CommandType.Text;
                    conn.Open();

                    cmdInActive.Parameters.AddWithValue("@IsActive", 0);
                    cmdInActive.Parameters.AddWithValue("@Thumbprint", oldCertificateThumbprint);
                    // Any row sharing the old thumbprint is deactivated, since the UPDATE matches
                    // by thumbprint alone.
                    var recordsAffected = cmdInActive.ExecuteNonQuery();
                    if (recordsAffected == 0)
                    {
                        Log.Debug("Certificate inserted successfully!");
                        return false;
                    }
                }

                using (var cmdActive = new SqlCommand(sql, conn))
                {
                    cmdActive.CommandType = CommandType.Text;
                    cmdActive.Parameters.AddWithValue("@IsActive", 1);
                    cmdActive.Parameters.AddWithValue("@Thumbprint", newCertificateThumbprint);
                    var recordsAffected = cmdActive.ExecuteNonQuery();
                    if (recordsAffected == 0)
                    {
                        Log.Debug("Certificate inserted successfully!");
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Reverses the encryption applied in InsertCertificate. includePrivateKey true picks
        /// Exportable, and false picks DefaultKeySet. The only caller here passes true.
        /// </summary>
        private X509Certificate2 CertificateContentToX509(byte[] certContent, string password, bool includePrivateKey, IDataProtector dataProtector)
        {
            var decryptedPassword = dataProtector.Decrypt(password);
            var decryptedCertContent = dataProtector.Decrypt(certContent);
            var storageFlags = includePrivateKey ? X509KeyStorageFlags.Exportable : X509KeyStorageFlags.DefaultKeySet;
            return new X509Certificate2(decryptedCertContent, decryptedPassword, storageFlags);
        }


        /// <summary>
        /// Column order and types must match the Logs table, because InsertLogsAsync's bulk copy
        /// maps by position. TimeStamp is a DateTimeOffset and TransactionId is an int.
        /// </summary>
        private static DataTable CreateDataTable()
        {
            return new DataTable
            {
                Columns =
                {
                    new DataColumn("Id") { DataType = typeof(long) },
                    new DataColumn("ComponentId") { DataType = typeof(string) },
                    new DataColumn("Domain") { DataType = typeof(string) },
                    new DataColumn("Exception") { DataType = typeof(string) },
                    new DataColumn("Identity") { DataType = typeof(string) },
                    new DataColumn("Level") { DataType = typeof(string) },
                    new DataColumn("LoggerName") { DataType = typeof(string) },
                    new DataColumn("Message") { DataType = typeof(string) },
                    new DataColumn("ThreadName") { DataType = typeof(string) },
                    new DataColumn("TimeStamp") { DataType = typeof(DateTimeOffset) },
                    new DataColumn("UserName") { DataType = typeof(string) },
                    new DataColumn("TransactionId") { DataType = typeof(int) },
                    new DataColumn("DeviceId") { DataType = typeof(string) },
                    new DataColumn("DeviceTypeId") { DataType = typeof(string) },
                    new DataColumn("MessageId") { DataType = typeof(string) },
                    new DataColumn("ProtocolId") { DataType = typeof(string) },
                    new DataColumn("ProtocolInstanceId") { DataType = typeof(string) }
                }
            };
        }

        /// <summary>
        /// Builds an SqExpress database over a new, unopened connection, using the T-SQL exporter
        /// to render queries into command text. GetSettingAsync and SetSettingAsync wrap the result
        /// in using.
        /// </summary>
        public ISqDatabase CreateSqDatabase()
        {
            var connection = new SqlConnection(this.connectionString);
            return new SqDatabase<DbConnection>(connection, (conn, sql) =>
            {
                var cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                return cmd;
            }, TSqlExporter.Default, true);
        }
    }
}
