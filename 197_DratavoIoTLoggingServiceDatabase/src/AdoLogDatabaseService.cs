/*
 * Stores and queries log entries in a SQL Server Logs table, and keeps related settings and
 * connection certificates in the same database. The read paths (FindLogsAsync,
 * CountLogsByLevelAsync, ZipLogsAsync) all use BuildWhereClause. It binds filter values as
 * parameters on the caller's SqlCommand and returns the matching WHERE text, so that text only
 * works with the command it was built against. InsertLogsAsync fills a DataTable shaped by
 * CreateDataTable and bulk-copies it under one Polly retry policy, and ReIndexAsync uses a second
 * policy. Settings are JSON strings in dbo.Settings keyed by name, read either through plain
 * ADO.NET or through the SqExpress database that CreateSqDatabase builds. No connection is kept
 * between calls; each database operation creates its own connection from the stored connection
 * string.
 */
using log4net;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using Polly;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Archival;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common.Databases;
using Dratavo.IoT.Common.Encryption;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.LoggingService.Database.Ado.SqTables;
using Dratavo.IoT.LoggingService.Models;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;
using SqExpress;
using SqExpress.DataAccess;
using SqExpress.QueryBuilders.Merge;
using SqExpress.QueryBuilders.RecordSetter;
using SqExpress.SqlExport;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Data.Common;

namespace Dratavo.IoT.LoggingService.Database.Ado
{
    /// <summary>
    /// The only instance state is the connection string fields; the logger, the table descriptor,
    /// the setting names and both retry policies are static and shared by all instances.
    /// </summary>
    public class AdoLogDatabaseService : ILogDatabaseService
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Descriptor of the Logs table, used only by ValidateDatabaseSchemaAsync.
        /// </summary>
        private static readonly TruncationTableInfo LogsTable = new TruncationTableInfo("Logs");
        private readonly string connectionString;
        private readonly string loggableConnectionString;
        /// <summary>
        /// Values matched against the name column of dbo.Settings: GetSyslogConfig reads the first,
        /// and the truncation config methods read and write the second.
        /// </summary>
        private const string SyslogConfigName = "SyslogConfig";
        private const string TruncationsParamsConfigName = "TruncationsParams";

        /// <summary>
        /// After the first attempt, retries any exception up to three times, waiting 3^attempt
        /// seconds: 3, 9, then 27. A call that keeps failing makes four attempts and waits about 39
        /// seconds in total before ReIndexAsync gives up.
        /// </summary>
        private static readonly Polly.Retry.AsyncRetryPolicy ReIndexRetryPolicy =
            Policy.Handle<Exception>().WaitAndRetryAsync(
                3,
                attempt => TimeSpan.FromSeconds(Math.Pow(3, attempt)),
                (exception, timeSpan, retryCount, context) =>
                {
                    // Runs once per retry, before its wait, so a fully failing call logs three
                    // errors.
                    Log.Error(
                        $"re-index failure. Retry {retryCount} after {timeSpan.Seconds} seconds due to exception",
                        exception);
                });

        /// <summary>
        /// Uses the same 3, 9, 27 second schedule but handles only SqlException and
        /// InvalidOperationException. Any other exception ends InsertLogsAsync on its first throw.
        /// </summary>
        private static readonly Polly.Retry.AsyncRetryPolicy BulkInsertRetryPolicy =
            Policy.Handle<SqlException>().Or<InvalidOperationException>().WaitAndRetryAsync(
                3,
                attempt => TimeSpan.FromSeconds(Math.Pow(3, attempt)),
                (exception, timeSpan, retryCount, context) =>
                {
                    Log.Warn($"Retry {retryCount} after {timeSpan.Seconds} seconds due to exception");
                    // One of these two cases always matches, because the policy handles no other
                    // exception types.
                    switch (exception)
                    {
                        case SqlException sqlException:
                            Log.Error("Error occurred in SQL server while bulk inserting log entries", sqlException);
                            break;
                        case InvalidOperationException invalidOperationException:
                            Log.Error("SQL connection closed while bulk inserting log entries", invalidOperationException);
                            break;
                    }
                });

        /// <summary>
        /// Only stores the string; a bad connection string surfaces on the first call that opens a
        /// connection.
        /// </summary>
        public AdoLogDatabaseService(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>
        /// Returns one page of matching rows and the total match count from a single two-statement
        /// batch. Any failure, including an unsupported sort field, is logged and swallowed, so
        /// callers receive whatever was read before the error.
        /// </summary>
        public async Task<LogQueryResult> FindLogsAsync(DateTimeOffset? start, DateTimeOffset? end, string[] levels, string componentId, string[] deviceIds, string searchText, int skip, int take, LogQuerySorting sortField, bool sortAsc)
        {
            var sw = Stopwatch.StartNew();
            var queryResult = new LogQueryResult();

            try
            {
                using var sqlConnection = new SqlConnection(connectionString);
                using var sqlCommand = new SqlCommand();
                sqlCommand.CommandType = CommandType.Text;
                sqlCommand.Connection = sqlConnection;

                var command = @"SELECT * FROM Logs ";

                // The parameters are bound on sqlCommand, and the same clause text is appended
                // again for the count statement, so both statements in the batch share one
                // parameter set.
                var whereClause = BuildWhereClause(sqlCommand, start, end, levels, componentId, deviceIds, searchText);
                command += whereClause;

                var sqlExpression = BuildOrderByExpression(sortField, sortAsc);
                command += "ORDER BY " + TSqlExporter.Default.ToSql(sqlExpression) + " ";

                // for paging
                if (skip >= 0 && take >= 1)
                {
                    // Example: skip 50 and take 25 return the 51st to 75th rows in the chosen
                    // order. A negative skip, or a take below 1, drops paging and returns every
                    // match. OFFSET needs an ORDER BY, which is always appended above.
                    command += $"OFFSET {skip} ROWS ";
                    command += $"FETCH NEXT {take} ROWS ONLY";
                }

                // counter
                command += @"; SELECT count(*) FROM Logs " + whereClause;
                Log.Debug("Querying database: " + command);

                // The second statement counts over the same filter without OFFSET/FETCH, so
                // totalCount is the size of the full match, not of the page.
                sqlCommand.CommandText = command;
                await sqlConnection.OpenAsync().ConfigureAwait(false);

                var dataReader = await sqlCommand.ExecuteReaderAsync().ConfigureAwait(false);

                while (await dataReader.ReadAsync().ConfigureAwait(false))
                {
                    // Column values go through ToString, so a NULL column reads as an empty
                    // string, and TimeStamp is parsed back from that string form. TransactionId is
                    // the only field that keeps NULL as null.
                    queryResult.serializableLogEntries.Add(new SerializableLogEntry
                    {
                        ComponentId = dataReader["ComponentId"].ToString()!,
                        Domain = dataReader["Domain"].ToString()!,
                        ExceptionString = dataReader["Exception"].ToString()!,
                        Identity = dataReader["Identity"].ToString()!,
                        Level = dataReader["Level"].ToString()!,
                        LoggerName = dataReader["LoggerName"].ToString()!,
                        Message = dataReader["Message"].ToString()!,
                        ThreadName = dataReader["ThreadName"].ToString()!,
                        TimeStamp = DateTimeOffset.Parse(dataReader["TimeStamp"].ToString()!),
                        UserName = dataReader["UserName"].ToString()!,
                        TransactionId = dataReader["TransactionId"] == DBNull.Value ? (int?)null : (int?)dataReader["TransactionId"],
                        MessageId = dataReader["MessageId"].ToString()!,
                        DeviceId = dataReader["DeviceId"].ToString()!,
                        DeviceTypeId = dataReader["DeviceTypeId"].ToString()!,
                        ProtocolId = dataReader["ProtocolId"].ToString()!,
                        ProtocolInstanceId = dataReader["ProtocolInstanceId"].ToString()!
                    });
                }

                // Moves to the count result set; if it is missing, totalCount keeps its default
                // value.
                if (await dataReader.NextResultAsync().ConfigureAwait(false))
                {
                    await dataReader.ReadAsync().ConfigureAwait(false);
                    queryResult.totalCount = Convert.ToInt64(dataReader[0]);
                }

                dataReader.Close();
            }
            catch (Exception e)
            {
                // Rows already added stay in queryResult, so a mid-read failure returns a partial
                // page with no error for the caller.
                Log.Error("Exception occurred when finding logs", e);
            }

            Log.Debug($"Retrived {queryResult.serializableLogEntries.Count} logs out of {queryResult.totalCount} total in {sw.ElapsedMilliseconds}ms");
            return queryResult;
        }

        /// <summary>
        /// Maps the sort option to a column on an Alias.Empty table so the exported text names bare
        /// columns, which matches the unaliased FROM Logs it is appended to. ComponentId throws
        /// NotImplementedException and unknown enum values throw ArgumentOutOfRangeException;
        /// inside FindLogsAsync both land in its catch.
        /// </summary>
        private static SqExpress.Syntax.Select.ExprOrderBy BuildOrderByExpression(LogQuerySorting sortField, bool sortAsc)
        {
            var tLogs = AllTables.GetLogs(SqExpress.Alias.Empty);

            SqExpress.Syntax.Names.ExprColumn column;
            switch (sortField)
            {
                case LogQuerySorting.TimeStamp:
                    column = tLogs.TimeStamp;
                    break;
                case LogQuerySorting.ComponentId:
                    throw new NotImplementedException("Sorting by ComponentId has not been implemented yet");
                case LogQuerySorting.LogLevel:
                    column = tLogs.TimeStamp;
                    break;
                case LogQuerySorting.Level:
                    column = tLogs.Level;
                    break;
                case LogQuerySorting.Message:
                    column = tLogs.Message;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(sortField), sortField, null);
            }

            return sortAsc ? SqQueryBuilder.Asc(column) : SqQueryBuilder.Desc(column);
        }

        /// <summary>
        /// Each filter is optional. The time range applies only when both start and end have values
        /// (one alone is ignored); levels applies when the array is non-empty; componentId and
        /// searchText apply when not null; deviceIds applies when not null and not empty. The
        /// result is "" when nothing applies, otherwise "WHERE a AND b " with a trailing space so
        /// callers can append ORDER BY or GROUP BY directly.
        /// </summary>
        private static string BuildWhereClause(SqlCommand sqlCommand, DateTimeOffset? start, DateTimeOffset? end, string[] levels, string componentId, string[] deviceIds, string searchText)
        {
            var whereClauses = new List<string>();

            if (start.HasValue && end.HasValue)
            {
                // BETWEEN includes both ends, so rows stamped exactly at start or end match.
                sqlCommand.Parameters.Add("@Start", SqlDbType.DateTimeOffset).Value = start;
                sqlCommand.Parameters.Add("@End", SqlDbType.DateTimeOffset).Value = end;
                whereClauses.Add("TimeStamp BETWEEN @Start AND @End");
            }

            // levels has no null check, unlike deviceIds, so callers pass an empty array to skip
            // this filter, as CountLogsByLevelAsync does.
            if (levels.Length > 0)
            {
                var param = new List<string>(levels.Length);
                for (var i = 0; i < levels.Length; i++)
                {
                    var level = levels[i];
                    // Numbered placeholders keep parameter names unique: ["ERROR","WARN"] binds
                    // @Level0 and @Level1 and yields "Level in (@Level0,@Level1)".
                    param.Add("@Level" + i);
                    sqlCommand.Parameters.Add("@Level" + i, SqlDbType.VarChar).Value = level;
                }
                whereClauses.Add("Level in (" + string.Join(",", param) + ")");
            }

            if (componentId != null)
            {
                sqlCommand.Parameters.Add("@ComponentId", SqlDbType.VarChar).Value = componentId;
                whereClauses.Add("ComponentId = @ComponentId");
            }

            if (searchText != null)
            {
                // Wrapping in % matches the text anywhere in Message: "disk" is bound as "%disk%".
                sqlCommand.Parameters.Add("@SearchText", SqlDbType.VarChar).Value = $"%{searchText}%";
                whereClauses.Add("Message LIKE @SearchText");
            }

            // The null-conditional makes a null array skip the filter. Ids are trimmed and bound
            // as NVarChar(100), while the other string filters use VarChar.
            if (deviceIds?.Count() > 0)
            {
                var param = new List<string>(deviceIds.Length);
                for (var i = 0; i < deviceIds.Length; i++)
                {
                    param.Add("@DeviceId" + i);
                    sqlCommand.Parameters.Add("@DeviceId" + i, SqlDbType.NVarChar, 100).Value = deviceIds[i].Trim();
                }
                whereClauses.Add("DeviceId in (" + string.Join(",", param) + ")");
            }

            var command = "";
            if (whereClauses.Count > 0)
            {
                command += "WHERE ";
                command += string.Join(" AND ", whereClauses) + " ";
            }

            return command;
        }

        /// <summary>
        /// Returns a map from level to row count under the same filters as FindLogsAsync, except
        /// the level filter. Errors are logged and an empty or partly filled map is returned.
        /// </summary>
        public async Task<Dictionary<string, long>> CountLogsByLevelAsync(DateTimeOffset? start, DateTimeOffset? end, string componentId, string[] deviceIds, string searchText)
        {
            var mapping = new Dictionary<string, long>();
            var sw = Stopwatch.StartNew();

            using var sqlConnection = new SqlConnection(connectionString);
            try
            {
                var sqlCommand = new SqlCommand();
                sqlCommand.CommandType = CommandType.Text;
                sqlCommand.Connection = sqlConnection;
                // 120 seconds, four times SqlCommand's default of 30, for a grouping query that
                // scans every matching row.
                sqlCommand.CommandTimeout = 120;

                var command = @"SELECT [Level], count(*) as [Count] FROM Logs ";

                // The empty level array drops the level filter, so every level present among the
                // filtered rows gets its own group.
                var whereClause = BuildWhereClause(sqlCommand, start, end, new string[0], componentId, deviceIds, searchText);
                command += whereClause;
                command += @"GROUP BY Level";

                sqlCommand.CommandText = command;
                Log.Debug($"Querying database: {command}");

                await sqlConnection.OpenAsync().ConfigureAwait(false);
                var reader = await sqlCommand.ExecuteReaderAsync().ConfigureAwait(false);
                while (await reader.ReadAsync().ConfigureAwait(false))
                {
                    // The reader's indexer falls back to a case-insensitive lookup, so "level" and
                    // "count" find the [Level] and [Count] columns. Each count passes through
                    // Int32 before being stored as a long.
                    mapping[reader["level"].ToString()!] = Convert.ToInt32(reader["count"]);
                }
                Log.Debug($"got level counts in {sw.ElapsedMilliseconds}ms");
            }
            catch (Exception e)
            {
                Log.Error("Exception occurred counting logs", e);
            }

            return mapping;
        }

        /// <summary>
        /// Delegates the size lookup for the Logs table to SQLHelper with the stored connection
        /// string.
        /// </summary>
        public DBTableStats GetLogsSize()
        {
            return SQLHelper.GetTableSizeGb(connectionString, "Logs");
        }

        /// <summary>
        /// ExecuteAndCaptureAsync turns the final failure into a null return instead of an
        /// exception. Each attempt logs every message the rebuild returns, so a retried run can log
        /// messages more than once.
        /// </summary>
        public async Task<List<string>?> ReIndexAsync()
        {
            var output = await ReIndexRetryPolicy.ExecuteAndCaptureAsync(async () =>
            {
                var result = await SQLHelper.CallRebuildIndexAsync(connectionString);
                foreach (var message in result)
                {
                    Log.Info("re-index: " + message);
                }
                return result;
            });
            return output.Outcome == OutcomeType.Successful ? output.Result : null;
        }

        /// <summary>
        /// Writes every matching row, newest first, as one text line into a single logs.txt entry
        /// of an in-memory zip, and returns the zip bytes. There is no paging and no catch, so
        /// query and zip errors reach the caller.
        /// </summary>
        public async Task<byte[]> ZipLogsAsync(DateTimeOffset? start, DateTimeOffset? end, string[] levels, string componentId, string[] deviceIds, string searchText)
        {
            using var sqlConnection = new SqlConnection(connectionString);
            using var sqlCommand = new SqlCommand();
            sqlCommand.CommandType = CommandType.Text;
            sqlCommand.Connection = sqlConnection;

            // NOLOCK reads without waiting on locks held by concurrent writes, so the export can
            // include uncommitted rows.
            var command = @"SELECT Timestamp, Level, ThreadName, Domain, Message FROM Logs WITH (NOLOCK) ";

            var whereClause = BuildWhereClause(sqlCommand, start, end, levels, componentId, deviceIds, searchText);
            command += whereClause;

            command += "ORDER BY TimeStamp DESC ";

            Log.Debug("Querying database: " + command);

            sqlCommand.CommandText = command;
            await sqlConnection.OpenAsync().ConfigureAwait(false);

            var dataReader = await sqlCommand.ExecuteReaderAsync().ConfigureAwait(false);
            var numRows = 0L;
            using var zipMemoryStream = new MemoryStream();

            // leaveOpen true keeps zipMemoryStream usable after the archive is disposed. Disposing
            // the archive at the end of this block writes the zip's central directory, so the copy
            // below must come after the block.
            using (var zip = new ZipArchive(zipMemoryStream, ZipArchiveMode.Create, true))
            {
                var zipArchiveEntry = zip.CreateEntry("logs.txt");
                using var entryStream = zipArchiveEntry.Open();
                // These using declarations end with the block, so the writer flushes and the entry
                // stream closes before the archive itself is disposed.
                using var writer = new StreamWriter(entryStream);

                while (await dataReader.ReadAsync().ConfigureAwait(false))
                {
                    var timestamp = dataReader["TimeStamp"].ToString()!;
                    // Padding aligns columns: level "INFO" becomes "INFO " and thread "7" becomes
                    // " 7", giving lines like "<timestamp> [INFO ] [ 7] [domain] message".
                    var level = dataReader["Level"].ToString()!.PadRight(5);
                    var thread = dataReader["ThreadName"].ToString()!.PadLeft(2);
                    var domain = dataReader["Domain"].ToString()!;
                    var message = dataReader["Message"].ToString()!;

                    await writer.WriteLineAsync($"{timestamp} [{level}] [{thread}] [{domain}] {message}");
                    numRows++;
                }
            }

            Log.Debug($"{numRows} rows written to file");

            using var outputMemoryStream = new MemoryStream();
            // Rewinds to the start of the finished archive so the copy takes the whole zip.
            zipMemoryStream.Seek(0, SeekOrigin.Begin);
            await zipMemoryStream.CopyToAsync(outputMemoryStream);

            return outputMemoryStream.ToArray();
        }

        /// <summary>
        /// Builds the in-memory shape that InsertLogsAsync fills row by row for the bulk copy. Id
        /// is declared, but InsertLogsAsync never assigns it, so it stays DBNull in every row.
        /// </summary>
        private static DataTable CreateDataTable()
        {
            var datatable = new DataTable
            {
                Columns =
                {
                    new DataColumn("Id", typeof(long)),
                    new DataColumn("ComponentId", typeof(string)),
                    new DataColumn("Domain", typeof(string)),
                    new DataColumn("Exception", typeof(string)),
                    new DataColumn("Identity", typeof(string)),
                    new DataColumn("Level", typeof(string)),
                    new DataColumn("LoggerName", typeof(string)),
                    new DataColumn("Message", typeof(string)),
                    new DataColumn("ThreadName", typeof(string)),
                    new DataColumn("TimeStamp", typeof(DateTimeOffset)),
                    new DataColumn("UserName", typeof(string)),
                    new DataColumn("TransactionId", typeof(int)),
                    new DataColumn("DeviceId", typeof(string)),
                    new DataColumn("DeviceTypeId", typeof(string)),
                    new DataColumn("MessageId", typeof(string)),
                    new DataColumn("ProtocolId", typeof(string)),
                    new DataColumn("ProtocolInstanceId", typeof(string))
                }
            };
            return datatable;
        }

        /// <summary>
        /// Builds the whole batch into one DataTable, then hands it to
        /// BulkCopyPartitionSynchronizationHelper together with a second connection and the
        /// partition lock id. An exception the policy does not handle, or the last one after three
        /// retries, propagates to the caller. The connection is disposed in finally either way.
        /// </summary>
        public async Task InsertLogsAsync(List<SerializableLogEntry> logEntries)
        {
            Log.Debug($"Bulk inserting {logEntries.Count} log entries");
            var sw = new Stopwatch();
            sw.Start();
            // Not a using declaration; the finally block disposes it, which also covers a failure
            // in OpenAsync.
            var sqlConnection = new SqlConnection(connectionString);
            try
            {
                Log.Debug($"Opening SQL connection with: {loggableConnectionString}");
                await sqlConnection.OpenAsync().ConfigureAwait(false);

                var dataTable = CreateDataTable();
                foreach (var logEntry in logEntries)
                {
                    var row = dataTable.NewRow();
                    row["ComponentId"] = logEntry.ComponentId;
                    row["Domain"] = logEntry.Domain;
                    row["Exception"] = logEntry.ExceptionString;
                    row["Identity"] = logEntry.Identity;
                    row["Level"] = logEntry.Level;
                    row["LoggerName"] = logEntry.LoggerName;
                    row["Message"] = logEntry.Message;
                    row["ThreadName"] = logEntry.ThreadName;
                    row["TimeStamp"] = logEntry.TimeStamp;
                    row["UserName"] = logEntry.UserName;
                    // A null TransactionId is left unassigned so the column stays DBNull.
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
                // Each attempt copies the same filled DataTable again and opens a fresh sync
                // connection, while the bulk-copy connection opened above is reopened when an
                // earlier attempt left it closed.
                await BulkInsertRetryPolicy.ExecuteAsync(async () =>
                {
                    if (sqlConnection.State != ConnectionState.Open)
                    {
                        sqlConnection.Close();
                        await sqlConnection.OpenAsync().ConfigureAwait(false);
                    }
                    using (var syncConnection = new SqlConnection(connectionString))
                    {
                        await syncConnection.OpenAsync();
                        await BulkCopyPartitionSynchronizationHelper.RunSynchronizedBulkCopyAsync(
                            LogDatabaseConstants.PartitionSyncLockId,
                            sqlConnection,
                            syncConnection,
                            "Logs",
                            dataTable);
                    }
                    // The stopwatch started with the method, so this time includes building the
                    // rows and any retry waits.
                    Log.Debug($"Inserted {logEntries.Count} logs in to SQL in {sw.ElapsedMilliseconds}ms");
                });
            }
            finally
            {
                sqlConnection?.Dispose();
            }
        }

        public string GetLoggableString()
        {
            return loggableConnectionString;
        }

        /// <summary>
        /// Synchronous read through GetSetting; null when no SyslogConfig row exists or its JSON is
        /// blank.
        /// </summary>
        public SyslogConfig? GetSyslogConfig()
        {
            return GetSetting<SyslogConfig>(SyslogConfigName);
        }

        /// <summary>
        /// Failures are only logged; the caller cannot tell whether the level was saved.
        /// </summary>
        public async Task SaveLogLevelAsync(string level)
        {
            try
            {
                await SQLHelper.SetLoggingServiceLogLevelAsync(connectionString, level).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                Log.Error("Fail to save log level to db", exception);
            }
        }

        /// <summary>
        /// Returns null when the lookup throws, as well as whenever SQLHelper itself returns null.
        /// </summary>
        public async Task<string?> GetLogLevelAsync()
        {
            string? level = null;
            try
            {
                level = await SQLHelper.GetLoggingServiceLogLevelAsync(connectionString).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                Log.Error("Fail to get log level from db", exception);
            }

            return level;
        }

        /// <summary>
        /// When the check returns false, logs the message as fatal and throws a plain Exception
        /// carrying the same text.
        /// </summary>
        public async Task ValidateDatabaseSchemaAsync()
        {
            var isTableConfigured = await SqlSlidingWindowHelper.CheckIsTableConfiguredAsync(connectionString, LogsTable).ConfigureAwait(false);
            if (!isTableConfigured)
            {
                var errorMessage =
                    $"{LogsTable.TableName} table does not contain required partition function," +
                    $" most likely database is not updated and can not be used by a partitions based algorithms";
                Log.Fatal(errorMessage);
                throw new Exception(errorMessage);
            }
        }

        /// <summary>
        /// Reads through the SqExpress path; null when no row exists or its JSON is blank.
        /// </summary>
        public async Task<LogDatabaseTruncationConfig?> GetDatabaseTruncationConfigAsync()
        {
            return await GetSettingAsync<LogDatabaseTruncationConfig>(TruncationsParamsConfigName);
        }

        /// <summary>
        /// Upserts under the TruncationsParams name, so repeated saves overwrite one row.
        /// </summary>
        public async Task SetDatabaseTruncationConfigAsync(LogDatabaseTruncationConfig config)
        {
            await SetSettingAsync(TruncationsParamsConfigName, config);
        }
        /// <summary>
        /// Synchronous ADO.NET read of a JSON setting. TOP(1) has no ORDER BY, so if several rows
        /// share a name, which one is read is unspecified. Returns null when no row exists or the
        /// JSON is blank or whitespace. A NULL json column makes GetString throw instead of
        /// returning null.
        /// </summary>
        private T? GetSetting<T>(string name) where T : class
        {
            const string sql = "SELECT TOP(1) json FROM dbo.Settings WHERE name = @name";

            using var connection = new SqlConnection(connectionString);
            using var cmd = new SqlCommand(sql, connection);
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.Add("@name", SqlDbType.NVarChar).Value = name;

            connection.Open();

            using var reader = cmd.ExecuteReader();
            if (reader.Read())
            {
                var configString = reader.GetString(0);
                if (!string.IsNullOrWhiteSpace(configString))
                {
                    return JsonConvert.DeserializeObject<T>(configString);
                }
            }
            return default;
        }

        /// <summary>
        /// Same lookup as GetSetting, but through SqExpress. The handler runs once per returned
        /// row, and TOP(1) limits that to at most one run.
        /// </summary>
        private async Task<T?> GetSettingAsync<T>(string name) where T : class
        {
            var tSettings = AllTables.GetSettings();
            string? config = null;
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
                return JsonConvert.DeserializeObject<T>(config!);
            }
            return null;
        }

        /// <summary>
        /// Serializes value with Newtonsoft's default settings, then runs a MERGE keyed on name. An
        /// existing row gets its Json replaced; otherwise a new row is inserted with both name and
        /// Json.
        /// </summary>
        private async Task SetSettingAsync<T>(string name, T value) where T : class
        {
            var valueJson = JsonConvert.SerializeObject(value);

            var tSettings = AllTables.GetSettings();
            using (var db = CreateSqDatabase())
            {
                await SqQueryBuilder
                    .MergeDataInto(tSettings, new[] { name })
                    .MapDataKeys((x) => x.Set(x.Target.Name, x.Source))
                    .WhenMatchedThenUpdate()
                    .AlsoSet(s => s.Set(s.Target.Json, valueJson))
                    .WhenNotMatchedByTargetThenInsert()
                    .AlsoInsert(s => s.Set(s.Target.Json, valueJson))
                    .Done()
                    .Exec(db).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// ExecuteScalar gives null when no active row exists and DBNull when its Thumbprint is
        /// NULL; both become null.
        /// </summary>
        public async Task<string?> GetActiveServerCertificateThumbprintAsync()
        {
            await using var connnection = new SqlConnection(connectionString);
            await using var cmd = new SqlCommand("SELECT TOP (1) [Thumbprint] FROM [ConnectCertificates] WHERE [IsActive] = 1", connnection);

            await connnection.OpenAsync().ConfigureAwait(false);
            var result = await cmd.ExecuteScalarAsync().ConfigureAwait(false);
            return result is DBNull ? null : result?.ToString();
        }

        /// <summary>
        /// Reads only the first active row, and with no ORDER BY, which row that is among several
        /// active ones is unspecified. Content and Password are stored encrypted by
        /// InsertCertificate and are decrypted in CertificateContentToX509.
        /// </summary>
        public X509Certificate2? GetServerCertificate(IDataProtector dataProtector)
        {
            const string sql = "SELECT [Content], [Password] FROM [ConnectCertificates] WHERE [IsActive] = 1";

            using var connection = new SqlConnection(connectionString);
            using var cmd = new SqlCommand(sql, connection);
            cmd.CommandType = CommandType.Text;

            connection.Open();

            using var reader = cmd.ExecuteReader();
            if (reader.Read())
            {
                var certContent = (byte[])reader["Content"];
                var password = reader.GetString(reader.GetOrdinal("Password"));
                return CertificateContentToX509(certContent, password, true, dataProtector);
            }
            return null;
        }

        /// <summary>
        /// The new row is inserted with IsActive 0, so the active-certificate readers ignore it
        /// until ActivateCertificate switches it on. Password and Content are encrypted with
        /// dataProtector before storage, and Label repeats FileName. Returns true when the insert
        /// affects at least one row.
        /// </summary>
        public bool InsertCertificate(byte[] certData, DateTime expiryDate, CertificateBase64Dto certificate, IDataProtector dataProtector)
        {
            const string sql = @"Insert into dbo.ConnectCertificates (CertificateType, FileName, Password, UploadedTimeStamp, IsActive, ExpiryDate, Thumbprint, Label, Protocol, RootCertificateThumbprint, Content) VALUES (@CertificateType, @FileName, @Password, @UploadedTimeStamp, @IsActive, @ExpiryDate, @Thumbprint, @Label, @Protocol, @RootCertificateThumbprint, @Content)";

            using var connection = new SqlConnection(connectionString);
            using var cmd = new SqlCommand(sql, connection);
            cmd.CommandType = CommandType.Text;

            connection.Open();
            cmd.Parameters.AddWithValue("@CertificateType", certificate.CertificateType.ToString());
            cmd.Parameters.AddWithValue("@FileName", certificate.FileName.ToString());
            cmd.Parameters.AddWithValue("@Password", dataProtector.Encrypt(certificate.Password)); //encrypted password
            // The upload time is taken here in UTC, not from the dto.
            cmd.Parameters.AddWithValue("@UploadedTimeStamp", DateTimeOffset.UtcNow);
            cmd.Parameters.AddWithValue("@IsActive", 0);
            cmd.Parameters.AddWithValue("@ExpiryDate", expiryDate);
            cmd.Parameters.AddWithValue("@Thumbprint", certificate.Thumbprint);
            cmd.Parameters.AddWithValue("@Label", certificate.FileName);
            cmd.Parameters.AddWithValue("@Protocol", certificate.Protocol.ToString());
            cmd.Parameters.AddWithValue("@RootCertificateThumbprint", certificate.RootCertificateThumbprint);
            cmd.Parameters.AddWithValue("@Content", dataProtector.Encrypt(certData)); //encrypted content
            if (cmd.ExecuteNonQuery() > 0)
            {
                Log.Debug("Certificate inserted successfully!");
                return true;
            }
            
            Log.Error("Certificate Insertion failed.");
            return false;
        }

        /// <summary>
        /// Runs two separate UPDATEs on one connection without a transaction: first the old
        /// thumbprint is set inactive, then the new one is set active. Returns false as soon as
        /// either update matches no row. A false from the second step comes after the old
        /// certificate has already been set inactive.
        /// </summary>
        public bool ActivateCertificate(string newCertificateThumbprint, string oldCertificateThumbprint)
        {
            const string sql = "Update dbo.ConnectCertificates SET IsActive = @IsActive WHERE Thumbprint = @Thumbprint";

            using var connection = new SqlConnection(connectionString);

            using (var cmd = new SqlCommand(sql, connection))
            {
                cmd.CommandType = CommandType.Text;

                connection.Open();
                cmd.Parameters.AddWithValue("@IsActive", 0);
                cmd.Parameters.AddWithValue("@Thumbprint", oldCertificateThumbprint);

                if (cmd.ExecuteNonQuery() == 0)
                {
                    Log.Debug("Certificate inserted successfully!");
                    return false;
                }
            }

            // Same statement text with fresh parameters; the connection opened in the first block
            // is still open here.
            using (var cmd = new SqlCommand(sql, connection))
            {
                cmd.CommandType = CommandType.Text;

                cmd.Parameters.AddWithValue("@IsActive", 1);
                cmd.Parameters.AddWithValue("@Thumbprint", newCertificateThumbprint);

                if (cmd.ExecuteNonQuery() == 0)
                {
                    Log.Debug("Certificate inserted successfully!");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Decrypts the stored password string and content bytes with the same protector used at
        /// insert time. includePrivateKey picks Exportable, so the private key can be exported
        /// later, over DefaultKeySet; the only caller passes true.
        /// </summary>
        private X509Certificate2 CertificateContentToX509(byte[] certContent, string password, bool includePrivateKey, IDataProtector dataProtector)
        {
            var decryptedPassword = dataProtector.Decrypt(password);
            var decryptedContent = dataProtector.Decrypt(certContent);
            var flags = includePrivateKey ? X509KeyStorageFlags.Exportable : X509KeyStorageFlags.DefaultKeySet;
            return new X509Certificate2(decryptedContent, decryptedPassword, flags);
        }

        /// <summary>
        /// Each call wraps a new SqlConnection in an SqDatabase that renders queries with
        /// TSqlExporter and turns the text into commands through the lambda. Callers own the result
        /// and dispose it, as GetSettingAsync and SetSettingAsync do with using.
        /// </summary>
        public SqExpress.DataAccess.ISqDatabase CreateSqDatabase()
        {
            var query = new SqDatabase<DbConnection>(new SqlConnection(connectionString),
                (conn, sql) =>
                {
                    var command = conn.CreateCommand();
                    command.CommandText = sql;
                    return command;
                },
                TSqlExporter.Default, true);
            return query;
        }
    }
}
