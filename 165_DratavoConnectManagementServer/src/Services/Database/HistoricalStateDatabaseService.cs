/*
 * Stores and reads device state history in a separate SQL Server database reached through the
 * historical connection string. Writes go through AddEntryAsync, which keeps an in-memory two-way
 * map of property ids and names, filled by InitAsync and reloaded whenever an unknown name
 * appears, and sends the values as a table-valued parameter to a stored procedure. Reads first
 * resolve the ids of sort properties, then build SQL text with HistoricalDataQueryBuilder and run
 * it on a connection that also holds a session temp table of the devices the user may see.
 * Maintenance asks a stored procedure how far to delete, then archives and deletes in id batches;
 * other methods remove history by device or by property name.
 */
using Dratavo.Connect.Common.Extensions;
namespace Dratavo.Connect.ManagementServer.Services.Database;

using System.Data;
using System.Reflection;

using Common;
using Common.Archival;
using Common.Databases;
using Common.DataStructures;
using Common.LocalSettings;

using ErrorHandling.Exceptions;

using HistoricalData;

using ManagementServer.Database;
using DataStructures.SystemComponentEntities;
using Helpers;
using SchedulerJobs;

using Serilog;

using WebEntities;
using WebEntities.Settings;
using WebEntities.ReportEntities;

using DbConnection = Microsoft.Data.SqlClient.SqlConnection;
using DbCommand = Microsoft.Data.SqlClient.SqlCommand;
using DbParameter = Microsoft.Data.SqlClient.SqlParameter;
using DbDataReader = Microsoft.Data.SqlClient.SqlDataReader;

public class HistoricalStateDatabaseService : IHistoricalStateDatabaseService
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    /// SQL Server error 207 means an invalid column name; GetHistoricalDataEntries reports it as an
    /// invalid sort property instead of a generic failure.
    /// </summary>
    private static readonly int SqlInvalidColumnErrorCode = 207;

    /// <summary>
    /// Timeouts are in seconds: CommandTimeout serves reads and CalculateArchiveInfo, while Min and
    /// Max bound the scaled cleanup timeout to the range 60 to 480.
    /// </summary>
    private static readonly int CommandTimeout = 180;
    private static readonly int MinCommandTimeout = 60;
    private static readonly int MaxCommandTimeout = 8 * 60;

    private static readonly int LimitDeleteBySizeMb = 4000;
    /// <summary>
    /// How many history ids each archive-and-delete round moves its upper bound forward.
    /// </summary>
    private static readonly int ArchiveAndDeleteBatchSize = 5000;

    /// <summary>
    /// Maps ids of DeviceStateHistoryProperties rows to their names. AddEntryAsync looks names up
    /// by the second key, both to find unknown names and to turn names into ids.
    /// PopulatePropertiesDictionaryAsync replaces its whole content.
    /// </summary>
    private BiDictionary<int, string> PropertyIdToPropertyName;

    private IUserRolesFilteringHelper UserRolesFilteringHelper { get; }
    private IArchivalUtilities ArchivalUtilities { get; }

    private readonly string StateHistoryTable = "DeviceStateHistory";
    private readonly object dbDeviceStatePropertiesModifyLock = new object();
    /// <summary>
    /// Reused rows for the table-valued parameter of AddEntryAsync, with columns PropertyId and
    /// Value set up in the constructor. It is cleared at the start of each call, so its rows only
    /// hold the values of the current call.
    /// </summary>
    DataTable propertyValuesTable;

    public HistoricalStateDatabaseService(IUserRolesFilteringHelper userRolesFilteringHelper, IArchivalUtilities archivalUtilities)
    {
        UserRolesFilteringHelper = userRolesFilteringHelper;
        ArchivalUtilities = archivalUtilities;

        PropertyIdToPropertyName = new BiDictionary<int, string>();
        propertyValuesTable = new DataTable();
        propertyValuesTable.Columns.Add(new DataColumn("PropertyId", typeof(int)));
        propertyValuesTable.Columns.Add(new DataColumn("Value", typeof(string)));
    }

    /// <summary>
    /// Loads the map so names already stored resolve without extra queries. Without it the first
    /// AddEntryAsync treats every name as new; the IF NOT EXISTS insert then skips them and the
    /// reload fills the map anyway.
    /// </summary>
    public async Task InitAsync()
    {
        using var dbContext = await GetDatabaseConnectionContextAsync();
        await PopulatePropertiesDictionaryAsync(dbContext.Connection);
    }

    /// <summary>
    /// Returns an already opened connection; the caller owns the context and must dispose it, as
    /// InitAsync does with using.
    /// </summary>
    public async Task<DatabaseConnectionContext> GetDatabaseConnectionContextAsync()
    {
        DbConnection historicalCon = new DbConnection(MSParameterInfo.SqlConnectionStringHistorical.connectionStringUseable);

        await historicalCon.OpenAsync();
        return new DatabaseConnectionContext(historicalCon);
    }

    /// <summary>
    /// Records one state entry for a device on the caller's connection. Unknown property names are
    /// inserted first and the map is reloaded, so every key can be turned into an id. Null values
    /// are dropped, longer values are cut, and the timestamp is the UTC time of this call rather
    /// than a time supplied by the caller.
    /// </summary>
    public async Task AddEntryAsync(DatabaseConnectionContext dbContext, 
        IDevice device, 
        Dictionary<string, string> properties,
        bool isSnapshot)
    {
        List<string> newPropertyNames = new List<string>();

        foreach (var property in properties.Keys)
        {
            // The check is against the in-memory map only; no query runs when every name is
            // already known.
            if (!PropertyIdToPropertyName.ContainsBySecond(property))
            {
                newPropertyNames.Add(property);
            }
        }

        DbConnection con = dbContext.Connection;

        if (newPropertyNames.Count > 0)
        {
            var queryBuilder = new ParameterizedQueryBuilder();
            foreach (var propertyName in newPropertyNames)
            {
                // IF NOT EXISTS skips a name that another writer stored after the map was loaded;
                // all statements are joined with ";" and run as one batch.
                var add = "IF NOT EXISTS (SELECT Id FROM [DeviceStateHistoryProperties] WHERE Name = @p0) INSERT into [DeviceStateHistoryProperties] VALUES(@p0)";
                queryBuilder.AddStatement(add).WithParameters(propertyName).AddStatement(";");
            }
            await queryBuilder.ExecAsync(con);

            // Reloads the whole map so the ids the database gave the new names are known; without
            // it GetBySecond below would find no entry for them.
            await PopulatePropertiesDictionaryAsync(con);

        }

        propertyValuesTable.Clear();
        foreach (var entry in properties)
        {
            // A null value gets no row, so that property is absent from this entry rather than
            // stored as empty.
            if (entry.Value == null)
            {
                continue;
            }
            string shortValue = entry.Value;
            // A value longer than 4000 characters is cut; for example a 5000 character value is
            // stored as its first 4000.
            if (shortValue.Length > 4000)
            {
                shortValue = shortValue.Substring(0, 4000);
            }

            var newRow = propertyValuesTable.NewRow();
            // Every key with a non-null value is in the map at this point, because unknown names
            // were inserted and the map reloaded above.
            newRow[0] = PropertyIdToPropertyName.GetBySecond(entry.Key);
            newRow[1] = shortValue;
            propertyValuesTable.Rows.Add(newRow);
        }

        using (var cmd = new DbCommand("StateHistoryInsertAllInOneDelta", con))
        {
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@TimeStamp", System.Data.SqlDbType.DateTimeOffset).Value = DateTimeOffset.UtcNow;
            cmd.Parameters.Add("@DeviceId", System.Data.SqlDbType.Int).Value = device.Id;
            cmd.Parameters.Add("@DeviceTypeId", System.Data.SqlDbType.Int).Value = device.DeviceTypeId;
            cmd.Parameters.Add("@IsSnapshot", System.Data.SqlDbType.Bit).Value = isSnapshot;
            cmd.Parameters.Add("@valuesTable", System.Data.SqlDbType.Structured).Value = propertyValuesTable;

            await cmd.ExecuteNonQueryAsync();
        }
    }

    /// <summary>
    /// Runs synchronously on its own connection, since the temp table of allowed devices lives only
    /// in that session. Paging by skip and take is done inside the built query. count stays -1
    /// unless getCount is set and the query returns a second result set.
    /// </summary>
    public List<HistoricalDataEntryView> GetHistoricalDataEntries(ApplicationDbContext context, 
        HistoricalDataQueryView queryView, 
        int skip,
        int take,
        bool getCount, 
        out long count)
    {
        var sw = new System.Diagnostics.Stopwatch();
        sw.Start();

        count = -1;

        var result = new List<HistoricalDataEntryView>();

        try
        {
            using (var historicalCon = new DbConnection(MSParameterInfo.SqlConnectionStringHistorical.connectionStringUseable))
            {
                historicalCon.Open();
                // Sort property ids are needed as arguments to the query builder, so they are
                // resolved before the query text is built.
                var (customProperty, property) = QueryPropertyIds(queryView, historicalCon);

                string query = HistoricalDataQueryBuilder.BuildQuery(queryView, customProperty, property, skip, take, getCount);

                Log.Information("Getting Historical Data with query {Query}", query);
                // A # temp table is visible only within the session that created it, so it is
                // created on historicalCon, the same connection the query runs on.
                CreateAllowedDevicesTempTable(historicalCon, context, queryView.DeviceIds);

                using (var cmd = new DbCommand(query, historicalCon))
                {
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.CommandTimeout = CommandTimeout;
                    // The count is taken from the second result set below, not from this output
                    // parameter.
                    cmd.Parameters.Add("@TotalCount", SqlDbType.Int).Direction = ParameterDirection.Output;

                    using (var reader = cmd.ExecuteReader())
                    {
                        // Rows come one per property value, and consecutive rows with the same Id
                        // are grouped into one entry. For example rows with Ids 7, 7, 9 give two
                        // entries, the first holding two properties; an Id that came back after
                        // another Id would start a new entry.
                        long cur = -1;
                        int devId;
                        DateTimeOffset dateTime;
                        List<PropertyLiteView> propList = null;

                        while (reader.Read())
                        {
                            long histId = Convert.ToInt64(reader["Id"]);
                            if (histId != cur)
                            {
                                //new entry datetime serial number
                                devId = Convert.ToInt32(reader["DeviceId"]);
                                dateTime = reader.GetDateTimeOffset(reader.GetOrdinal("TimeStamp"));
                                //new collection of properties
                                propList = new List<PropertyLiteView>();
                                var hdEntry = new HistoricalDataEntryView(propList, dateTime, devId);
                                result.Add(hdEntry);
                                cur = histId;
                            }
                            // ToString turns a DBNull value into an empty string, so missing
                            // values appear as "".
                            propList.Add(new PropertyLiteView(reader["Name"].ToString(), reader["Value"].ToString()));
                        }

                        // second result set is the count
                        if (getCount && reader.NextResult())
                        {
                            reader.Read();
                            count = Convert.ToInt64(reader["count"]);
                        }
                        reader.Close();
                    }
                }
            }
        }
        catch (Microsoft.Data.SqlClient.SqlException sqlEx) when (sqlEx.Number == SqlInvalidColumnErrorCode)
        {
            throw new InvalidArgumentException(ErrorCode.InvalidSortProperty, "queryView", $"Failed to get historical data from database {sqlEx}");
        }
        catch (Exception ex)
        {
            throw new FailedOperationException(ErrorCode.HistoricalDataGetFromDbFailed, "Failed to get historical data count from database", ex);
        }

        Log.Information("DB Get HistoricalData took {SwElapsedMilliseconds} ms. Count = {Count}", sw.ElapsedMilliseconds, count);
        return result;
    }

    /// <summary>
    /// Returns (null, null) when the builder gives no queries. The first query's first value
    /// becomes customProperty. When sorting by synthetic#device_status with two queries, both run
    /// as one batch; if the second result set also has a row, the first value moves to property and
    /// the second becomes customProperty. For example 12 then 30 gives (30, 12); without that sort
    /// only the first query runs, giving (12, null).
    /// </summary>
    private static (int? customProperty, int? property) QueryPropertyIds(HistoricalDataQueryView queryView, DbConnection con)
    {
        int? customPropertyId = null;
        int? propertyId = null;

        var queries = HistoricalDataQueryBuilder.BuildQueryPropertyIds(queryView);

        if (queries is { })
        {
            string firstQuery = queries[0];
            if (queryView.SortByField.Any(f => f.PropertyId == "synthetic#device_status") && queries.Length == 2)
            {
                firstQuery = firstQuery + ";" + queries[1];
            }

            using (var cmd = new DbCommand(firstQuery, con))
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandTimeout = CommandTimeout;
                using (var reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        customPropertyId = reader.GetInt32(0);

                        //check whether multiple property name is matching and pick hist property id accordingly
                        if (queries.Length == 2 && reader.NextResult() && reader.Read())
                        {
                            propertyId = customPropertyId;
                            customPropertyId = reader.GetInt32(0);
                        }
                    }
                }
            }
        }
        return (customPropertyId, propertyId);
    }

    /// <summary>
    /// Reports the size of the DeviceStateHistory table through SQLHelper.
    /// </summary>
    public async ValueTask<DBTableStats> GetTableStats()
    {
        return await SQLHelper.GetTableSizeGbAsync(MSParameterInfo.SqlConnectionStringHistorical.connectionStringUseable, StateHistoryTable);
    }

    /// <summary>
    /// Truncation runs through the scheduler, then old archive files are compressed and deleted,
    /// whatever the truncation result was. A failure in either file step sets GenericArchivalError,
    /// replacing Success or ArchivalNotRequired. An exception adds a profiler checkpoint and is
    /// rethrown, and the profiler timings are logged in every case.
    /// </summary>
    public async Task<ArchivalStatusCode> DBCleanupAsync(DatabaseTruncationConfigView truncationConfig, IDatabaseOperationScheduler scheduler)
    {
        ArchivalStatusCode archivalStatusCode = ArchivalStatusCode.Success;

        Profiler profiler = Profiler.StartNew();
        try
        {
            // archivalStatusCode is set from inside the lambda when the scheduler runs it; until
            // then it keeps Success.
            await scheduler.ScheduleAsync(async () => archivalStatusCode = await MakeTablesTruncationAsync(truncationConfig, profiler));

            var archiveWholePath = Paths.GetPathForArchive(StateHistoryTable);

            //compress old archived files based on configuration (if enabled), parameter false for device history
            var compressionCompleted = ArchivalUtilities.CompressOlderArchivedFiles(archiveWholePath, false);
            if (!compressionCompleted)
            {
                Log.Error("Could not compress device history archived csv files");
                archivalStatusCode = ArchivalStatusCode.GenericArchivalError;
            }
            profiler.CheckPoint("archived data compressed");

            //deletes archived files if needed
            var deleteArchivesCompleted = ArchivalUtilities.DeleteArchivedFiles(
                truncationConfig.DeleteArchives, 
                DatabaseMaintenanceJob.GetActualDaysFromTimeUnit(truncationConfig.DeleteArchivesTimeUnit), 
                truncationConfig.DeleteArchivesTimeValue, 
                truncationConfig.DeleteArchivesTimeUnit.ToString(),
                archiveWholePath);
            if (!deleteArchivesCompleted)
            {
                Log.Error("Could not delete device history archived zip files");
                archivalStatusCode = ArchivalStatusCode.GenericArchivalError;
            }
            profiler.CheckPoint("delete old archives");
        }
        catch
        {
            profiler.CheckPoint("Exception happened");
            throw;
        }
        finally
        {
            Log.Information(profiler.ToString());
        }

        return archivalStatusCode;
    }

    /// <summary>
    /// If the user check fails, nothing is deleted and the method returns quietly. Ids go to the
    /// stored procedure as comma-separated text in chunks of 1000, each chunk on its own
    /// connection; for example 2500 ids make three calls of 1000, 1000 and 500.
    /// </summary>
    public void DeleteHistoricalDataByDeviceIds(ApplicationDbContext context, params int[] deviceIds)
    {
        Log.Information("Deleting historical data for device ids: " + deviceIds.ToCommaSeparated());
        if (!UserRolesFilteringHelper.CheckDeviceIdsAreAllowed(context, deviceIds))
        {
            Log.Debug("Can't delete data about device, as it's not allowed for current user");
            return;
        }

        var grouping = deviceIds.Chunk(1000);
        foreach (IEnumerable<int> deviceIdsSet in grouping)
        {
            using (var historicalCon = new DbConnection(MSParameterInfo.SqlConnectionStringHistorical.connectionStringUseable))
            using (var cmd = new DbCommand("DeleteHistoricalDataByDeviceId", historicalCon))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@DeviceIds", SqlDbType.NVarChar).Value = deviceIdsSet.ToCommaSeparated();
                historicalCon.Open();
                cmd.ExecuteNonQuery();
            }
        }
    }

    /// <summary>
    /// Returns false when none of the names exist, because RecordExistsByIds treats a null or empty
    /// id list as no records.
    /// </summary>
    public bool AnyHistoricalDataForProperties(List<string> propertyNames)
    {
        var foundHistoricalProperties = GetHistoricalIdByNames(propertyNames);
        return RecordExistsByIds(foundHistoricalProperties);
    }

    public bool RecordExistsByIds(List<int> propertyIds)
    {
        if (propertyIds.IsNullOrEmpty())
        {
            return false;
        }

        using (var historicalCon = new DbConnection(MSParameterInfo.SqlConnectionStringHistorical.connectionStringUseable))
        {
            var parameters = propertyIds.Select((id, i) =>
            {
                var parameter = new DbParameter($"@id{i}", SqlDbType.Int) { Value = id };
                return parameter;
            }).ToArray();

            var inClause = string.Join(", ", parameters.Select(p => p.ParameterName));

            using (var cmd = new DbCommand($"SELECT TOP 1 [PropertyId] FROM [DeviceStateHistoryValues] WHERE [PropertyId] IN ({inClause})", historicalCon))
            {
                cmd.Parameters.AddRange(parameters);
                {
                    historicalCon.Open();
                    var hasAny = cmd.ExecuteReader().HasRows;
                    return hasAny;
                }
            }
        }
    }

    /// <summary>
    /// Takes property names, turns them into ids and does nothing when no name matches.
    /// </summary>
    public void DeleteHistoricalDataByPropertyIds(List<string> propertyNames)
    {
        var propertyNamesString = string.Join(", ", propertyNames);
        var foundHistoricalProperties = GetHistoricalIdByNames(propertyNames);
        if (foundHistoricalProperties.IsNullOrEmpty())
        {
            Log.Debug("No historical data to remove for custom properties " + propertyNamesString);
            return;
        }

        DeleteByPropertyIds(foundHistoricalProperties, propertyNamesString);
    }

    /// <summary>
    /// Turns the settings into a size limit in MB, where 2.5 GB gives 2560 MB and the cast drops
    /// any fraction, and into a cutoff date that many days back. CalculateArchiveInfo returns one
    /// row with the highest id to delete, the current size and the lowest history id. A null
    /// IdToDelete means ArchivalNotRequired; otherwise ids are processed from MinHistoryId upward
    /// in steps of 5000.
    /// </summary>
    public async Task<ArchivalStatusCode> MakeTablesTruncationAsync(DatabaseTruncationConfigView truncationConfig, Profiler profiler)
    {
        ArchivalStatusCode archivalStatusCode = ArchivalStatusCode.Success;

        var deviceHistorySettings = truncationConfig.DeviceHistory;
        int dbLimitDeleteSizeMb = (int)(truncationConfig.DeviceHistory.SizeInGb * 1024);
        int dbDeviceHistoryConversion = DatabaseMaintenanceJob.GetDbTimeUnitConversion(deviceHistorySettings.TimeUnit, deviceHistorySettings.TimeValue);
        var dbDeviceHistoryOlderThanDateUtc = DateTimeOffset.UtcNow.AddDays(-dbDeviceHistoryConversion);

        long? maxIdToDelete = null;
        long? currentDbSizeMb = null;
        long? minHistoryId = null;

        using (var con = new DbConnection(MSParameterInfo.SqlConnectionStringHistorical.connectionStringUseable))
        using (var cmd = new DbCommand("CalculateArchiveInfo", con))
        {
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.CommandTimeout = CommandTimeout;
            cmd.Parameters.Add("@DeleteOlderThan", System.Data.SqlDbType.DateTimeOffset).Value = dbDeviceHistoryOlderThanDateUtc;
            cmd.Parameters.Add("@DeleteLargerThanMB", System.Data.SqlDbType.Int).Value = dbLimitDeleteSizeMb;
            cmd.Parameters.Add("@LimitDeleteBySizeMb", System.Data.SqlDbType.Int).Value = LimitDeleteBySizeMb;

            await con.OpenAsync();
            using var reader = await cmd.ExecuteReaderAsync();

            // Only the first row of the result is read.
            await reader.ReadAsync();
            Log.Debug(SQLHelper.ReaderToString(reader));

            if (reader["IdToDelete"] != DBNull.Value)
            {
                maxIdToDelete = Convert.ToInt64(reader["IdToDelete"]);
            }

            if (reader["CurrentDbSizeMb"] != DBNull.Value)
            {
                currentDbSizeMb = Convert.ToInt64(reader["CurrentDbSizeMb"]);
            }

            if (reader["MinHistoryId"] != DBNull.Value)
            {
                minHistoryId = Convert.ToInt64(reader["MinHistoryId"]);
            }

            if (maxIdToDelete == null)
            {
                Log.Debug("Historical data cleanup not needed.");
            }
        }
        profiler.CheckPoint("Calculate Info");

        if (maxIdToDelete != null)
        {
            // deleteSize is only used in the log line: a current size of 2500 gives 2500, 9000
            // gives 4000, and an unknown size gives 4000.
            long deleteSize = currentDbSizeMb == null ? LimitDeleteBySizeMb : Math.Min(LimitDeleteBySizeMb, currentDbSizeMb.Value);
            int scaledTimeout = GetDbCleanupQueryTimeout(currentDbSizeMb);
            Log.Information("Using timeout value of {ScaledTimeout}sec for clean up queries with {DeleteSize}Mb out of total {CurrentDbSizeMb}Mb of data", scaledTimeout, deleteSize, currentDbSizeMb);

            using (var con = new DbConnection(MSParameterInfo.SqlConnectionStringHistorical.connectionStringUseable))
            {
                await con.OpenAsync();
                long idToDelete = minHistoryId.Value;
                // Each round passes a growing upper id bound to the procedures. For example min
                // 1000 and max 12000 give bounds 6000, 11000 and 12000, so three rounds; archiving
                // runs before cleanup with the same bound.
                while (idToDelete < maxIdToDelete)
                {
                    idToDelete = idToDelete + ArchiveAndDeleteBatchSize;
                    // The last step is clamped so the bound never goes past the id reported by
                    // CalculateArchiveInfo.
                    if (idToDelete >= maxIdToDelete)
                    {
                        idToDelete = maxIdToDelete.Value;
                    }

                    if (deviceHistorySettings.Archive)
                    {
                        using (var cmd = new DbCommand("StateHistoryFetchForArchive", con))
                        {
                            cmd.CommandType = System.Data.CommandType.StoredProcedure;
                            cmd.CommandTimeout = scaledTimeout;
                            cmd.Parameters.Add("@HistoryIdToDelete", System.Data.SqlDbType.BigInt).Value = idToDelete;
                            using var reader = await cmd.ExecuteReaderAsync();
                            await ArchivalUtilities.DumpSqlDataReaderToCSVFileAsync(reader, StateHistoryTable);
                            reader.Close();
                        }
                    }

                    using (var cmd = new DbCommand("StateHistoryCleanup", con))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandTimeout = scaledTimeout;
                        cmd.Parameters.Add("@HistoryIdToDelete", System.Data.SqlDbType.BigInt).Value = idToDelete;

                        using var reader = await cmd.ExecuteReaderAsync();

                        // The cleanup result row, if there is one, is only logged.
                        if (reader.HasRows)
                        {
                            await reader.ReadAsync();
                            Log.Debug(SQLHelper.ReaderToString(reader));
                        }
                        reader.Close();
                    }

                }
            }

            if (deviceHistorySettings.Archive)
            {
                profiler.CheckPoint("Clean and Archive Data");
            }
            else
            {
                profiler.CheckPoint("Clean Data");
            }
        }
        else
        {
            archivalStatusCode = ArchivalStatusCode.ArchivalNotRequired;
        }

        return archivalStatusCode;
    }

    /// <summary>
    /// Returns null for null or empty input and otherwise a list that may be empty; names missing
    /// from the table simply yield no id.
    /// </summary>
    private List<int> GetHistoricalIdByNames(List<string> propertyNames)
    {
        if (propertyNames.IsNullOrEmpty())
        {
            return null;
        }

        using (var historicalCon = new DbConnection(MSParameterInfo.SqlConnectionStringHistorical.connectionStringUseable))
        {
            var parameters = propertyNames.Select((name, i) =>
            {
                var parameter = new DbParameter($"@name{i}", SqlDbType.NVarChar) { Value = name };
                return parameter;
            }).ToArray();

            var inClause = string.Join(", ", parameters.Select(p => p.ParameterName));

            using (var cmd = new DbCommand($"SELECT [Id] FROM [DeviceStateHistoryProperties] WHERE [Name] IN ({inClause})", historicalCon))
            {
                cmd.Parameters.AddRange(parameters);

                historicalCon.Open();
                var reader = cmd.ExecuteReader();
                List<int> result = new List<int>();
                while (reader.Read())
                {
                    result.Add(reader.GetInt32(0));
                }
                return result;
            }
        }
    }

    /// <summary>
    /// Deletes value rows in batches of 100000 until a batch removes fewer. For example 250000 rows
    /// take batches of 100000, 100000 and 50000; exactly 200000 takes a third batch that removes
    /// none. Values go before their property rows so no value is left pointing at a removed id, and
    /// DeleteEmptyDeviceStateHistory runs last.
    /// </summary>
    private void DeleteByPropertyIds(List<int> propertyIds, string propertyNames)
    {
        if (propertyIds.IsNullOrEmpty())
        {
            return;
        }

        Log.Debug("Removing historical data for custom properties {PropertyNames}", propertyNames);

        using (var historicalCon = new DbConnection(MSParameterInfo.SqlConnectionStringHistorical.connectionStringUseable))
        {
            historicalCon.Open();
            int batchSize = 100000;
            int recordsAffected;
            int totalRecordsAffected = 0;
            do
            {
                // Parameters are rebuilt for each command because a SqlParameter can belong to
                // only one parameter collection at a time.
                var parameters = propertyIds.Select((id, i) => 
                {
                    var parameter = new DbParameter($"@id{i}", SqlDbType.Int) { Value = id };
                    return parameter;
                }).ToArray();

                var inClause = string.Join(", ", parameters.Select(p => p.ParameterName));
                using (var cmd = new DbCommand($"DELETE TOP (@batchSize) FROM [DeviceStateHistoryValues] WHERE [PropertyId] IN ({inClause})", historicalCon))
                {
                    cmd.Parameters.Add(new DbParameter("@batchSize", SqlDbType.Int) 
                    { 
                        Value = batchSize
                    });
                    cmd.Parameters.AddRange(parameters);

                    recordsAffected = cmd.ExecuteNonQuery();
                    totalRecordsAffected += recordsAffected;
                }
            }
            while (recordsAffected == batchSize);

            Log.Debug("Removed {TotalRecordsAffected} historical values for {PropertyNames}", totalRecordsAffected, propertyNames);

            var parametersIdWhere = propertyIds.Select((id, i) => 
            { 
                var parameter = new DbParameter($"@id{i}", SqlDbType.Int) { Value = id };
                return parameter; 
            }).ToArray();

            var parametersInClauseWhere = string.Join(", ", parametersIdWhere.Select(p => p.ParameterName));

            using (var cmd = new DbCommand($"DELETE FROM [DeviceStateHistoryProperties] WHERE [Id] IN ({parametersInClauseWhere})", historicalCon))
            {
                cmd.Parameters.AddRange(parametersIdWhere);
                cmd.ExecuteNonQuery();
                Log.Debug("Removed custom properties {PropertyNames} from historical data", propertyNames);

                using (var cmd2 = new DbCommand("DeleteEmptyDeviceStateHistory", historicalCon))
                {
                    cmd2.CommandType = CommandType.StoredProcedure;
                    cmd2.ExecuteNonQuery();
                }
            }
        }
    }

    /// <summary>
    /// Fills propertyHistoryView.Data in place and does nothing when NumBuckets is zero or less.
    /// The bucket interval is sent as text, and each bucket time is parsed back from its string
    /// form.
    /// </summary>
    public void GetPropertyHistory(PropertyHistoryView propertyHistoryView, DateTimeOffset dateTimeOffsetUtc)
    {
        // only retrieve the history if the desired time range is non zero
        if (propertyHistoryView.NumBuckets <= 0)
            return;
        using (var historicalCon = new DbConnection(MSParameterInfo.SqlConnectionStringHistorical.connectionStringUseable))
        using (var cmd = new DbCommand("PropertyHistoryFetch", historicalCon))
        {
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@deviceId", SqlDbType.Int).Value = propertyHistoryView.DeviceId;
            cmd.Parameters.Add("@stateProperty", SqlDbType.NVarChar).Value = propertyHistoryView.PropertyName;
            cmd.Parameters.Add("@bucketSize", SqlDbType.NVarChar).Value = propertyHistoryView.BucketTimeInterval;
            cmd.Parameters.Add("@numBuckets", SqlDbType.Int).Value = propertyHistoryView.NumBuckets;
            cmd.Parameters.Add("@currentDateUtc", SqlDbType.DateTimeOffset).Value = dateTimeOffsetUtc;
            historicalCon.Open();
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    propertyHistoryView.Data.Add(new DataItem()
                    {
                        timestamp = DateTimeOffset.Parse(reader["bucket"].ToString()),
                        value = reader["val"].ToString()
                    });
                }
                reader.Close();
            }
        }
    }

    /// <summary>
    /// CREATE TABLE fails if the table already exists in the session, so this runs once per
    /// connection. With no requested ids, null or empty, every device the user may see is loaded;
    /// otherwise only the requested ids the user may see. The bulk copy uses the same connection so
    /// it can reach the session temp table.
    /// </summary>
    private void CreateAllowedDevicesTempTable(DbConnection connection, ApplicationDbContext context, List<int> requestedDeviceIds)
    {
        var query = "CREATE TABLE #allowedDeviceIds (Id INT)";
        using (var command = new DbCommand(query, connection))
        {
            command.ExecuteNonQuery();
        }

        List<int> allowedDevices;
        if (requestedDeviceIds != null && requestedDeviceIds.Any())
        {
            allowedDevices = UserRolesFilteringHelper.FilterDeviceIdsAllowedForUser(context, requestedDeviceIds);
        }
        else
        {
            allowedDevices = UserRolesFilteringHelper.GetAllowedDeviceIds(context);
        }

        DataTable uploadTable = new DataTable("#allowedDeviceIds");
        DataColumn dc = new DataColumn();
        dc.DataType = Type.GetType("System.Int32");
        dc.ColumnName = "Id";
        uploadTable.Columns.Add(dc);

        foreach (var deviceId in allowedDevices)
        {
            DataRow row = uploadTable.NewRow();
            row[0] = deviceId;
            uploadTable.Rows.Add(row);
        }

        uploadTable.AcceptChanges();

        using (Microsoft.Data.SqlClient.SqlBulkCopy bulkCopy = new Microsoft.Data.SqlClient.SqlBulkCopy(connection))
        {
            bulkCopy.DestinationTableName = "#allowedDeviceIds";
            bulkCopy.WriteToServer(uploadTable);
        }
    }

    /// <summary>
    /// Replaces the whole map with the current table contents; Dictionary.Add throws if an Id
    /// appears twice.
    /// </summary>
    private async Task PopulatePropertiesDictionaryAsync(DbConnection con)
    {
        using (var cmd = new DbCommand("SELECT * FROM [DeviceStateHistoryProperties]", con))
        using (var reader = await cmd.ExecuteReaderAsync())
        {
            Dictionary<int, string> dictById = new Dictionary<int, string>();

            while (reader.Read())
            {
                int id = Convert.ToInt32(reader["Id"]);
                string name = reader["Name"].ToString();
                dictById.Add(id, name);
            }

            PropertyIdToPropertyName.ClearAndPopulate(dictById);
        }
    }

    /// <summary>
    /// Adds 30 seconds for each full 500 MB, bounded to 60 to 480. For example null gives 60, 400
    /// MB gives 0 and so 60, 5000 MB gives 300, and 9000 MB gives 540, capped to 480.
    /// </summary>
    private static int GetDbCleanupQueryTimeout(long? dataSizeMb)
    {
        if (dataSizeMb == null)
        {
            return MinCommandTimeout;
        }

        int scalingCoeff = 30;
        return (int)Math.Min(Math.Max((dataSizeMb.Value / 500) * scalingCoeff, MinCommandTimeout), MaxCommandTimeout);
    }
}
