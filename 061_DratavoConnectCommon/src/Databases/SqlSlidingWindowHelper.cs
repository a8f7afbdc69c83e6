/*
 * Manages a SQL Server sliding window over partitioned tables and archives rows into zipped CSV
 * files. The static helpers read partition metadata, add a partition by splitting the function's
 * range, truncate a partition and merge its boundary away, and find the newest timestamp in a
 * partition. Split and merge steps run in a synchronization context obtained from
 * BulkCopyPartitionSynchronizationHelper by lock id. Archiving goes through the nested
 * ArchivingProcess, which pages through rows in (TimeStamp, Id) order and writes each one to the
 * current CSV entry. It starts a new zip when a size limit or a predefined split id is reached,
 * and returns the first Id of each file.
 */
using Microsoft.Data.SqlClient;
using Serilog;
using Dratavo.Connect.Common.Archival;
using Dratavo.Connect.Common.Extensions;
using System.Data;
using System.IO.Compression;
using SysData = System.Data;

namespace Dratavo.Connect.Common.Databases;

/// <summary>
/// All members are static; run state lives only in ArchivingProcess instances, one per archive run.
/// </summary>
public class SqlSlidingWindowHelper
{
    /// <summary>
    /// Logger tagged with this type; the nested ArchivingProcess logs through it as well.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(typeof(SqlSlidingWindowHelper));

    /// <summary>
    /// Returns true when a partition function named by tableInfo.PartitionFunctionName exists, by
    /// counting matching rows of sys.partition_functions. Any failure, such as an unreachable
    /// server, is logged and reported as false, so callers see the same result as for an
    /// unconfigured table.
    /// </summary>
    public static async Task<bool> CheckIsTableConfiguredAsync(string connectionString, TruncationTableInfo tableInfo)
    {
        try
        {
            var partitionFunctionName = tableInfo.PartitionFunctionName;
            var query = @"
                    SELECT COUNT(*)
                    FROM sys.partition_functions
                    WHERE [name] = @PartitionFunctionName   
                ";
            await using var connection = new SqlConnection(connectionString);
            connection.Open();
            await using var command = new SqlCommand(query, connection);
            command.Parameters.Add("@PartitionFunctionName", SqlDbType.NVarChar);
            command.Parameters["@PartitionFunctionName"].Value = partitionFunctionName;
            // COUNT(*) comes back as int, so the direct cast holds; a name with no match yields 0
            // and therefore false.
            var cnt = (int)await command.ExecuteScalarAsync().ConfigureAwait(false);
            return cnt > 0;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "failed to check partition configuration for {TableInfoTableName} table", tableInfo.TableName);
            return false;
        }
    }
    /// <summary>
    /// Lists every partition of the table with its boundary value and used size, ordered by
    /// partition number. Unlike the check above, failures are logged and rethrown. The caller owns
    /// and opens the connection.
    /// </summary>
    public static async Task<List<SqlSlidingWindowPartitionInfo>> GetSlidingWindowInfoAsync(SqlConnection connection, TruncationTableInfo tableInfo)
    {
        // i.type <= 1 keeps only the heap (0) or clustered index (1), giving one row per data
        // partition rather than one per nonclustered index. Partition N is joined to boundary_id
        // N, so the last partition has no range value and gets NULL.
        var query = @"
                SELECT 
                    p.partition_number AS PartitionNumber,
                    r.value AS BoundaryValue,
	                pu.PageUsed AS PageUsed
                FROM sys.tables AS t  
                JOIN sys.indexes AS i ON t.object_id = i.object_id  
                JOIN sys.partitions AS p ON i.object_id = p.object_id AND i.index_id = p.index_id   
                JOIN  sys.partition_schemes AS s ON i.data_space_id = s.data_space_id  
                JOIN sys.partition_functions AS f ON s.function_id = f.function_id  
                LEFT JOIN sys.partition_range_values AS r ON f.function_id = r.function_id and r.boundary_id = p.partition_number  
                LEFT JOIN (
	                SELECT partition_number, SUM(used_page_count) PageUsed
	                FROM sys.dm_db_partition_stats
	                WHERE object_id = OBJECT_ID(@TableName)
	                GROUP by partition_number
                ) AS pu on pu.partition_number = p.partition_number
                WHERE i.type <= 1 AND t.name = @TableName 
                ORDER BY p.partition_number ASC;
            ";
        try
        {
            var listResult = new List<SqlSlidingWindowPartitionInfo>();
            await ExecuteReaderAsync(connection, query, reader =>
            {
                var partition = (int)reader["PartitionNumber"];
                var boundaryVal = reader["BoundaryValue"];
                // The NULL boundary of the last partition becomes a null DateTimeOffset; other
                // values are cast directly, so the function's boundary values must be
                // datetimeoffset.
                DateTimeOffset? boundary = boundaryVal == DBNull.Value ? null : (DateTimeOffset?)boundaryVal;
                // used_page_count counts 8 KB pages, 128 to a megabyte; integer division
                // truncates, so 300 pages gives 2 MB and anything under 128 pages reports 0.
                var sizeMb = (long)reader["PageUsed"] / 128;
                listResult.Add(new SqlSlidingWindowPartitionInfo(partition, boundary, sizeMb));
            }, new SqlParameter
            {
                ParameterName = "@TableName",
                SqlDbType = SysData.SqlDbType.NVarChar,
                Value = tableInfo.TableName
            }).ConfigureAwait(false);
            return listResult;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to fetch partitions information from {TableInfoTableName} table", tableInfo.TableName);
            throw;
        }
    }

    /// <summary>
    /// Adds a new partition at the given boundary. NEXT USED must run before SPLIT RANGE, because
    /// the split places the new partition on the filegroup marked next used, here PRIMARY. Scheme
    /// and function names are identifiers and go into the text; only the boundary is a parameter.
    /// </summary>
    public static async Task AddPartitionAsync(string lockId, SqlConnection connection, TruncationTableInfo tableInfo, DateTimeOffset boundary, SqlTransaction? transaction = null)
    {
        var query = $@"
                ALTER PARTITION SCHEME {tableInfo.PartitionSchemaName}  
                NEXT USED 'PRIMARY';
                
                ALTER PARTITION FUNCTION {tableInfo.PartitionFunctionName}()
                SPLIT RANGE (@Boundary);
            ";
        var boundaryParam = new SqlParameter
        {
            ParameterName = "@Boundary",
            SqlDbType = SysData.SqlDbType.DateTimeOffset,
            Value = boundary
        };
        // The split runs in the transaction supplied by the synchronization context, acquired with
        // lockId and the caller's transaction; the await using disposes the context when the
        // method returns.
        await using BulkCopyPartitionSynchronizationHelper.SynchronizationContext syncContext = await BulkCopyPartitionSynchronizationHelper
           .SynchronizePartitionOperationTryReuseTransactionAsync(lockId, connection, transaction);
        await ExecuteNonQueryAsync(connection, query, syncContext.Transaction,
                boundaryParam).ConfigureAwait(false);
    }
        
    /// <summary>
    /// Archives one partition into zip files under destinationDirectory on a connection the caller
    /// owns. The returned queue holds the Id of the first row of each file written, in order, and
    /// has the same type as predefinedArchiveSplits, whose head values force file splits when
    /// compared against predefinedSplitIdColumnName.
    /// </summary>
    public static async Task<Queue<long>> ArchivePartitionAsync(SqlConnection connection, TruncationTableInfo tableInfo, string destinationDirectory, int partitionNumber, CancellationToken cancellationToken, string? predefinedSplitIdColumnName = null, Queue<long>? predefinedArchiveSplits = null)
    {
        var process = new ArchivingProcess(connection, tableInfo, destinationDirectory, partitionNumber, cancellationToken, predefinedSplitIdColumnName, predefinedArchiveSplits);
        return await process.StartArchivingAsync().ConfigureAwait(false);
    }
    /// <summary>
    /// Archives the whole table on its own connection, opened here and disposed at the end; with no
    /// partition number every row is read, and the returned split ids are discarded.
    /// </summary>
    public static async Task ArchiveTableAsync(string connectionString, TruncationTableInfo tableInfo, string destinationDirectory, CancellationToken cancellationToken)
    {
        await using var connection = new SqlConnection(connectionString);
        await connection.OpenAsync().ConfigureAwait(false);
        var process = new ArchivingProcess(connection, tableInfo, destinationDirectory, null, cancellationToken, null);
        await process.StartArchivingAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Empties one partition and removes its boundary in a single batch. Truncating first means the
    /// merge combines an empty partition with its neighbour and moves no rows. Both statements run
    /// in the synchronization context's transaction.
    /// </summary>
    public static async Task TruncatePartitionAsync(string lockId, SqlConnection connection, TruncationTableInfo tableInfo, int partitionNumber, DateTimeOffset boundary, SqlTransaction? transaction = null)
    {
        var query = $@"
                TRUNCATE TABLE {tableInfo.TableName}
                WITH (PARTITIONS (@PartitionNumber));

                ALTER PARTITION FUNCTION {tableInfo.PartitionFunctionName}() MERGE RANGE (@Boundary);
            ";
        var boundaryParam = new SqlParameter
        {
            ParameterName = "@Boundary",
            SqlDbType = SysData.SqlDbType.DateTimeOffset,
            Value = boundary
        };
        var partitionNumberParam = new SqlParameter
        {
            ParameterName = "@PartitionNumber",
            SqlDbType = SysData.SqlDbType.Int,
            Value = partitionNumber
        };
        await using BulkCopyPartitionSynchronizationHelper.SynchronizationContext syncContext = await BulkCopyPartitionSynchronizationHelper
            .SynchronizePartitionOperationTryReuseTransactionAsync(lockId, connection, transaction);
        await ExecuteNonQueryAsync(connection, query, syncContext.Transaction, boundaryParam, partitionNumberParam).ConfigureAwait(false);
    }

    /// <summary>
    /// Truncates the same partition number in several tables, then merges the boundary once per
    /// distinct partition function. Tables sharing a function share its boundaries, so merging per
    /// table would try to remove a boundary the first merge already removed.
    /// </summary>
    public static async Task TruncatePartitionInMultipleTablesAsync(string lockId, SqlConnection connection, IEnumerable<TruncationTableInfo> tableInfos, int partitionNumber, DateTimeOffset boundary, SqlTransaction? transaction = null)
    {
        // The truncations run on the caller's transaction, before the synchronization context
        // below is acquired; only the merges use the context's transaction.
        foreach (var tableInfo in tableInfos)
        {
            var truncateQuery = $@"
                TRUNCATE TABLE {tableInfo.TableName}
                WITH (PARTITIONS (@PartitionNumber));
            ";
            var partitionNumberParam = new SqlParameter
            {
                ParameterName = "@PartitionNumber",
                SqlDbType = SysData.SqlDbType.Int,
                Value = partitionNumber
            };
            await ExecuteNonQueryAsync(connection, truncateQuery, transaction, partitionNumberParam).ConfigureAwait(false);
        }
        await using BulkCopyPartitionSynchronizationHelper.SynchronizationContext syncContext = await BulkCopyPartitionSynchronizationHelper
            .SynchronizePartitionOperationTryReuseTransactionAsync(lockId, connection, transaction);
        // Keeps the first table of each partition function group. Example: tables A and B on
        // function pfA and table C on pfB give two merges, not three.
        var partitionFunctions = tableInfos.GroupBy(x => x.PartitionFunctionName).SelectMany(x => x.Take(1)).ToArray();

        foreach (var tableInfo in partitionFunctions)
        {
            var query = $@"
                ALTER PARTITION FUNCTION {tableInfo.PartitionFunctionName}() MERGE RANGE (@Boundary);
            ";

            var boundaryParam = new SqlParameter
            {
                ParameterName = "@Boundary",
                SqlDbType = SysData.SqlDbType.DateTimeOffset,
                Value = boundary
            };
            await ExecuteNonQueryAsync(connection, query, syncContext.Transaction, boundaryParam).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Returns the newest value of the partitioning column in the given partition, or null when the
    /// partition is empty. $PARTITION applies the partition function to each row's column value to
    /// get its partition number.
    /// </summary>
    public static async Task<DateTimeOffset?> GetYoungestRecordDateOfPartitionAsync(SqlConnection connection, int partitionNumber, TruncationTableInfo tableInfo)
    {
        var query = $@"
                SELECT TOP(1) [{tableInfo.PartitioningColumnName}] AS TimeStamp FROM {tableInfo.TableName}
                WHERE $PARTITION.{tableInfo.PartitionFunctionName}([{tableInfo.PartitioningColumnName}]) = @PartitionNumber
                order by [{tableInfo.PartitioningColumnName}] desc
                ";
        var paramPartitionNumer = new SqlParameter
        {
            ParameterName = "@PartitionNumber",
            SqlDbType = SysData.SqlDbType.Int,
            Value = partitionNumber
        };
        // This holds the newest timestamp, because the query orders descending.
        DateTimeOffset? youngestDate = null;
        await ExecuteReaderAsync(connection, query, reader =>
        {
            // Runs at most once because of TOP(1); the cast requires the partitioning column to be
            // datetimeoffset.
            youngestDate = (DateTimeOffset)reader["TimeStamp"];
        }, paramPartitionNumer).ConfigureAwait(false);
        return youngestDate;
    }

    /// <summary>
    /// Runs a statement that returns no rows. A command on a connection with an open transaction
    /// must be enlisted in it, so Transaction is set whenever one is given.
    /// </summary>
    private static async Task ExecuteNonQueryAsync(SqlConnection connection, string query, SqlTransaction? transaction = null, params SqlParameter[] sqlParameters)
    {
        await using var cmd = new SqlCommand(query, connection);
        if (transaction != null)
        {
            cmd.Transaction = transaction;
        }
        if (sqlParameters?.Length > 0)
        {
            cmd.Parameters.AddRange(sqlParameters);
        }
        await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Executes a query and hands each row to the callback while the reader is open, so the
    /// callback must read its values before returning. With a null callback the loop ends after the
    /// first Read.
    /// </summary>
    private static async Task ExecuteReaderAsync(SqlConnection connection, string query, Action<SqlDataReader>? rowReadCallback, params SqlParameter[] sqlParameters)
    {
        await using var cmd = new SqlCommand(query, connection);
        if (sqlParameters?.Length > 0)
        {
            cmd.Parameters.AddRange(sqlParameters);
        }
        await using var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false);
        while (reader.Read() && rowReadCallback != null)
        {
            rowReadCallback(reader);
        }
    }

    /// <summary>
    /// Writer for one archive run: the fields at the end hold the paging keyset, the open zip and
    /// its CSV writer, and the split ids seen so far. State carries over between calls, so a second
    /// StartArchivingAsync on the same instance would append to the same split queue.
    /// </summary>
    class ArchivingProcess
    {
        /// <summary>
        /// Rows per query; a page that comes back full signals that more rows may follow.
        /// </summary>
        const int PageSize = 10000;

        private readonly TruncationTableInfo tableInfo;
        private readonly string destinationDirectory;
        /// <summary>
        /// Null means the whole table is archived with no partition filter.
        /// </summary>
        private readonly int? partitionNumber;
        private readonly SqlConnection connection;
        private readonly CancellationToken cancellationToken;
        private readonly string? predefinedSplitIdColumnName;
        /// <summary>
        /// The caller's own queue, dequeued in place as files are opened.
        /// </summary>
        private readonly Queue<long>? predefinedSplitIds;

        public ArchivingProcess(SqlConnection connection, TruncationTableInfo tableInfo, string destinationDirectory, int? partitionNumber, CancellationToken cancellationToken, string? predefinedSplitIdColumnName = null, Queue<long>? predefinedSplitIds = null)
        {
            this.tableInfo = tableInfo;
            this.destinationDirectory = destinationDirectory;
            this.partitionNumber = partitionNumber;
            this.connection = connection;
            this.cancellationToken = cancellationToken;
            this.predefinedSplitIdColumnName = predefinedSplitIdColumnName;
            this.predefinedSplitIds = predefinedSplitIds;
        }

        /// <summary>
        /// Creates the destination directory if needed, reads the first page, then keeps requesting
        /// pages while the last one was full and cancellation is not requested. Example: 25,000
        /// rows give pages of 10,000, 10,000 and 5,000; exactly 20,000 rows lead to a third query
        /// that returns none. The finally block flushes and disposes the open zip on success,
        /// failure or cancellation.
        /// </summary>
        public async Task<Queue<long>> StartArchivingAsync()
        {
            Log.Information("Archiving process is started for {TableInfoTableName} table (partition = {NotDefined}) into {DestinationDirectory}",tableInfo.TableName, partitionNumber?.ToString() ?? "not defined", destinationDirectory);
            if (!Directory.Exists(destinationDirectory))
            {
                Log.Information("Destination directory for archival {DestinationDirectory} does not exist and needs to be created", destinationDirectory);
                try
                {
                    Directory.CreateDirectory(destinationDirectory);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Could not create destination directory {DestinationDirectory} for archival for table {TableInfoTableName} with exception", destinationDirectory,tableInfo.TableName);
                    throw;
                }
            }
            // The table name forms each zip file name, so a blank one stops the run before any
            // query.
            if (string.IsNullOrWhiteSpace(tableInfo.TableName))
            {
                throw new Exception("Table name is null for archival and CSV file cannot be created");
            }

            try
            {
                await ProcessFirstPageAsync(connection).ConfigureAwait(false);

                while (pageRowsCount >= PageSize && !this.cancellationToken.IsCancellationRequested)
                {
                    await ProcessNextPageAsync(connection).ConfigureAwait(false);
                }
            }
            finally
            {
                await CleanUpCurrentFileStreamWriterAsync().ConfigureAwait(false);
            }
                
            // With no rows at all no zip is created and the queue is empty.
            return actualZipSplitIds;
        }
            
        /// <summary>
        /// The first page has no keyset offset yet, so it takes the lowest PageSize rows by
        /// (TimeStamp, Id), optionally limited to one partition. This ordering must match the
        /// paging query so that keyset paging skips and repeats no row.
        /// </summary>
        private async Task ProcessFirstPageAsync(SqlConnection connection)
        {
            var parameters = new List<SqlParameter>{
                new() {
                    ParameterName = "@PageSize",
                    SqlDbType = SysData.SqlDbType.Int,
                    Value = PageSize
                }};
            
            string query;
            if (partitionNumber.HasValue)
            {
                query = $@"
                        SELECT TOP(@PageSize) * FROM {tableInfo.TableName}
                        WHERE $PARTITION.{tableInfo.PartitionFunctionName}([TimeStamp]) = @PartitionNumber
                        order by [TimeStamp], [Id]
                        ";
                parameters.Add(
                    new() {
                        ParameterName = "@PartitionNumber",
                        SqlDbType = SysData.SqlDbType.BigInt,
                        Value = partitionNumber
                    });
            }
            else
            {
                query = $@"
                        SELECT TOP(@PageSize) * FROM {tableInfo.TableName}
                        order by [TimeStamp], [Id]
                        ";
            }
            // Resolves to this class's ExecuteReaderAsync, which hides the outer static one and
            // writes each row to the archive.
            await ExecuteReaderAsync(connection, query, parameters.ToArray()).ConfigureAwait(false);
        }

        /// <summary>
        /// Fetches the page after the last row read, using (TimeStamp, Id) as a keyset: rows with a
        /// later timestamp, or the same timestamp and a larger Id. Example: a page ending at
        /// timestamp T with Id 42 continues with rows at T with Id 43 or more before any later
        /// time. pageIdOffset has a value because the loop only calls this after a full page.
        /// </summary>
        private async Task ProcessNextPageAsync(SqlConnection connection)
        {
            var parameters = new List<SqlParameter>{
                new() {
                    ParameterName = "@PageSize",
                    SqlDbType = SysData.SqlDbType.Int,
                    Value = PageSize
                }, 
                new(){
                    ParameterName = "@TimeOffset",
                    SqlDbType = SysData.SqlDbType.DateTimeOffset,
                    Value = currentRowTimeStamp
                },
                new()
                {
                    ParameterName = "@IdOffset",
                    SqlDbType = SysData.SqlDbType.BigInt,
                    Value = pageIdOffset!.Value
                }};

            string query;
            if (partitionNumber.HasValue)
            {
                // The inner query narrows to the partition and to timestamps not before the
                // offset; the outer filter then breaks ties on Id.
                query = $@"
                        SELECT TOP(@PageSize) * 
                        FROM
                        (
	                        SELECT *
	                        FROM {tableInfo.TableName}
	                        WHERE  ($PARTITION.{tableInfo.PartitionFunctionName}([TimeStamp]) = @PartitionNumber)
			                        AND 
			                        ([TimeStamp] >= @TimeOffset)
                        ) as innerResult
                        where
                            ([TimeStamp] = @TimeOffset AND [Id] > @IdOffset) 
                            OR 
                            ([TimeStamp] > @TimeOffset)
                        order by [TimeStamp], [Id]
                        ";
                parameters.Add(
                    new() {
                        ParameterName = "@PartitionNumber",
                        SqlDbType = SysData.SqlDbType.BigInt,
                        Value = partitionNumber
                    });
            }
            else
            {
                query = $@"
                        SELECT TOP(@PageSize) * 
                        FROM {tableInfo.TableName}
                        where
                            ([TimeStamp] = @TimeOffset AND [Id] > @IdOffset) 
                            OR 
                            ([TimeStamp] > @TimeOffset)
                        order by [TimeStamp], [Id]
                        ";
            }
            await ExecuteReaderAsync(connection, query, parameters.ToArray()).ConfigureAwait(false);
        }

        /// <summary>
        /// Resets the page counter and Id offset before each page, so the outer loop sees only this
        /// page's count. Rows are written as they are read, and reading stops early on
        /// cancellation.
        /// </summary>
        private async Task ExecuteReaderAsync(SqlConnection connection, string query, params SqlParameter[] sqlParameters)
        {
            pageRowsCount = 0;
            pageIdOffset = null;
            await using var cmd = new SqlCommand(query, connection);
            if (sqlParameters?.Length > 0)
            {
                cmd.Parameters.AddRange(sqlParameters);
            }
            await using var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false);
            while (reader.Read() && !this.cancellationToken.IsCancellationRequested)
            {
                await ProcessRowAsync(reader).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Handles one row: opens a new zip when none is open, when the head of the predefined
        /// split queue has been reached, or, only when no predefined queue was given, when the
        /// current entry has grown past the size limit. The split check comes before the header
        /// write so the header lands in the new file.
        /// </summary>
        private async Task ProcessRowAsync(SqlDataReader reader)
        {
            // These two values become the keyset offset for the next page. Id is read as long here
            // and sent as a BigInt parameter in ProcessNextPageAsync.
            currentRowTimeStamp = (DateTimeOffset)reader["TimeStamp"];
            pageIdOffset = (long)reader["Id"];
            if (zipFileOpened == false || ShouldCreateNewByPredefinedIds(reader) || (predefinedSplitIds == null && CheckCurrentZipFileTooBig()))
            {
                await FlushCurrentZipCreateNewWithTimeAsync(currentRowTimeStamp).ConfigureAwait(false);
                // Records the Id of the first row in each new file; this queue is what
                // StartArchivingAsync returns.
                actualZipSplitIds.Enqueue(pageIdOffset.Value);
                // The first file also dequeues one predefined id, if any, when it opens, whether or not
                // that id was reached. A caller's queue is mutated in place.
                predefinedSplitIds?.TryDequeue(out _);
            }
            // Each new file takes its column names from the current row's schema and writes them
            // as the CSV header line; columnsInfo is refreshed for the conversions below.
            if (isNewFile)
            {
                this.columnsInfo = GetColumnInfos(reader);
                var columnNames = this.columnsInfo.Select(x => x.Name).ToArray();
                CSVBuilder.GenerateCSVString(this.zipStreamWriter!, columnNames);
                isNewFile = false;
            }
            // Values are converted by column index, matching the order of columnsInfo.
            string?[] values = new string?[reader.FieldCount];

            for (int i = 0; i < values.Length; i++)
            {
                var value =  reader.GetValue(i);
                values[i] = ConvertColumnValue(i, value);
            }
            CSVBuilder.GenerateCSVString(this.zipStreamWriter!, values);
            pageRowsCount++;
        }
        /// <summary>
        /// Builds (name, SqlDbType) pairs from the reader's schema table in column order.
        /// ProviderType holds the SqlDbType as an int; when it cannot be read the column is typed
        /// Variant, which makes ConvertColumnValue fall back to ToString. A reader without a schema
        /// yields an empty array.
        /// </summary>
        private (string Name, SqlDbType Type)[] GetColumnInfos(IDataReader? reader)
        {
            var queue = new List<(string, SqlDbType)>();
            var rows = reader?.GetSchemaTable()?.Rows;
            if (rows == null)
            {
                return queue.ToArray();
            }
            foreach (DataRow row in rows)
            {
                var name = (string)row["ColumnName"];
                SqlDbType type;
                try
                {
                    type = (SqlDbType)(int)row["ProviderType"];
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to determine ProviderType for {Name} column", name);
                    type = SqlDbType.Variant;
                }
                queue.Add(new(name, type));
            }
            return queue.ToArray();
        }

        /// <summary>
        /// Closes any open zip and opens a new one named after the table and the first row's time
        /// to the second, holding one CSV entry with the same base name. Two files starting in the
        /// same second share a base name, which GetAvailableFileName resolves with a suffix.
        /// isNewFile is set so the next row writes a header.
        /// </summary>
        private async Task FlushCurrentZipCreateNewWithTimeAsync(DateTimeOffset firstRecordTime)
        {
            await CleanUpCurrentFileStreamWriterAsync().ConfigureAwait(false);
            var fileNameOriginal = $"{tableInfo.TableName}_{firstRecordTime:yyyyMMdd_HHmmss}";
            var (fileName, filePath) = GetAvailableFileName(destinationDirectory, fileNameOriginal, "zip");
            var zipFileName = $"{fileName}.zip";
            try
            {
                this.zipFile = ZipFile.Open(filePath, ZipArchiveMode.Create);
                Log.Debug("Archive file is created: {FilePath}", filePath);
                var csvEntryName = $"{fileName}.csv";
                var entry = this.zipFile.CreateEntry(csvEntryName, CompressionLevel.Fastest);
                this.zipStream = entry.Open();
                var stream = this.zipStream;
                this.zipStreamWriter = new StreamWriter(stream);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to create new zip file with name = {ZipFileName}", zipFileName);
                throw;
            }
            isNewFile = true;
            zipFileOpened = true;
        }

        /// <summary>
        /// Flushes the writer so its buffered text reaches the entry stream before the archive is
        /// disposed, then clears every reference so the next split opens a fresh file. Does nothing
        /// when no zip is open, so the finally block can call it even when no row was read.
        /// </summary>
        private async Task CleanUpCurrentFileStreamWriterAsync()
        {
            if (zipFileOpened)
            {
                await zipStreamWriter!.FlushAsync().ConfigureAwait(false);
                zipStreamWriter = null;
                zipStream = null;
                zipFile!.Dispose();
                zipFile = null;
                zipFileOpened = false;
            }
        }

        /// <summary>
        /// Compares the entry stream position, the uncompressed bytes handed to it so far, with 100
        /// * 1024 * 1024 = 104,857,600 bytes. Text still buffered in the StreamWriter is not
        /// counted, and the check runs before each row, so a file ends somewhat past the limit.
        /// </summary>
        bool CheckCurrentZipFileTooBig()
        {
            const int UncompressedContentMaxSizeBytes = 100 * 1024 * 1024;
            var currentFileSize = this.zipStream!.Position;
            return currentFileSize >= UncompressedContentMaxSizeBytes;
        }

        const int MaxFilesWithSameName = 99;
        /// <summary>
        /// Returns the first free name: the plain name, then suffixes _01 through _99 formatted
        /// with D2, then a GUID suffix in N format as a last resort. Example: if Orders_x.zip and
        /// Orders_x_01.zip exist, the result is Orders_x_02.
        /// </summary>
        private (string fileNameWithoutExtension, string fileFullPath) GetAvailableFileName(string targetDirectory, string fileNameNoExtensionOriginal, string fileExtension)
        {
            var fileNameNoExtension = fileNameNoExtensionOriginal;
            var filePath = Path.Combine(targetDirectory, fileNameNoExtension + "." + fileExtension);
            if (File.Exists(filePath))
            {
                var suffix = 0;
                while (File.Exists(filePath) && suffix < MaxFilesWithSameName)
                {
                    suffix++;
                    fileNameNoExtension = $"{fileNameNoExtensionOriginal}_{suffix:D2}";
                    filePath = Path.Combine(targetDirectory, fileNameNoExtension + "." + fileExtension);
                }
                if (File.Exists(filePath))
                {
                    Log.Warning("The max file name counter reached. Resorting to Guid suffix");
                    fileNameNoExtension = $"{fileNameNoExtensionOriginal}_{Guid.NewGuid():N}";
                    filePath = Path.Combine(targetDirectory, fileNameNoExtension + "." + fileExtension);
                }
            }
            return (fileNameNoExtension, filePath);
        }

        /// <summary>
        /// Turns a column value into CSV text. NULL and DBNull become an empty string; DateTime,
        /// DateTime2 and DateTimeOffset columns go through ToStringISO; all others, including Date
        /// and SmallDateTime, use ToString. The type comes from columnsInfo, so that array must
        /// match the current file's columns.
        /// </summary>
        private string? ConvertColumnValue(int colunIndex, object sqlVal)
        {
            string? result = null;

            if (sqlVal != null && sqlVal != DBNull.Value)
            {
                var colInfo = columnsInfo[colunIndex];
                if (colInfo.Type == SqlDbType.DateTime || colInfo.Type == SqlDbType.DateTime2)
                {
                    result = ((DateTime)sqlVal).ToStringISO();
                }
                else if (colInfo.Type == SqlDbType.DateTimeOffset)
                {
                    result = ((DateTimeOffset)sqlVal).ToStringISO();
                }
                else
                {
                    result = sqlVal.ToString();
                }
            }
            return result ?? String.Empty;
        }

        /// <summary>
        /// Signals a split when the queue head is less than or equal to the current row's value in
        /// predefinedSplitIdColumnName. Example: with 900 at the head, the row holding 900, or the
        /// first one above it, starts a new file, and opening it dequeues 900 so the next value
        /// becomes the threshold. A missing column or a value that is not a bigint is logged and
        /// treated as no split, on every row.
        /// </summary>
        bool ShouldCreateNewByPredefinedIds(SqlDataReader reader)
        {
            if(string.IsNullOrWhiteSpace(predefinedSplitIdColumnName) || predefinedSplitIds == null || predefinedSplitIds.Count == 0)
            {
                return false;
            }

            try
            {
                var readerIdentifier = (long)reader[predefinedSplitIdColumnName]; 
                return predefinedSplitIds.Peek() <= readerIdentifier;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Column '{PredefinedSplitIdColumnName}' does not exist in table {TableInfoTableName}. Cannot evaluate archive predefined splits.", predefinedSplitIdColumnName, tableInfo.TableName);
                return false;
            }
        }

        /// <summary>
        /// Rows read in the current page; the loop in StartArchivingAsync compares it with
        /// PageSize.
        /// </summary>
        int pageRowsCount = 0;
        /// <summary>
        /// Timestamp of the last row read; the keyset time for the next page and the name time for
        /// a new file.
        /// </summary>
        DateTimeOffset currentRowTimeStamp;
        /// <summary>
        /// First Id of each zip opened, in opening order.
        /// </summary>
        Queue<long> actualZipSplitIds = new Queue<long>();
        /// <summary>
        /// Id of the last row read; null until the current page yields a row.
        /// </summary>
        long? pageIdOffset;
        /// <summary>
        /// True from FlushCurrentZipCreateNewWithTimeAsync until
        /// CleanUpCurrentFileStreamWriterAsync.
        /// </summary>
        bool zipFileOpened = false;
        ZipArchive? zipFile;
        Stream? zipStream;
        StreamWriter? zipStreamWriter;
        /// <summary>
        /// Starts true and is set again with each new file, so the header goes before that file's
        /// first data row.
        /// </summary>
        bool isNewFile = true;
        (string Name, SqlDbType Type)[] columnsInfo;
    }
}
