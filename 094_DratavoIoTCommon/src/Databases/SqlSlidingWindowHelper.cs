/*
 * Archives, extends and trims date-partitioned SQL Server tables that are managed as a sliding
 * window. The static methods read partition-function metadata and per-partition boundaries. They
 * also add a boundary (SPLIT) or empty and remove one (TRUNCATE plus MERGE); the boundary-changing
 * calls run inside a context from BulkCopyPartitionSynchronizationHelper that is keyed by a lock
 * id and disposed afterwards. Archiving is handled by the nested ArchivingProcess, which pages
 * through a table or one partition in (TimeStamp, Id) order. It writes the rows as CSV entries
 * inside zip files and returns the Id at which each file starts.
 */
using Microsoft.Data.SqlClient;
using Serilog;
using Dratavo.IoT.Common.Archival;
using Dratavo.IoT.Common.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.IoT.Common.Databases
{
    /// <summary>
    /// Stateless helper. Every method takes its connection or connection string from the caller and
    /// shares only the logger.
    /// </summary>
    public class SqlSlidingWindowHelper
    {
        private static readonly ILogger Log = Serilog.Log.ForContext<SqlSlidingWindowHelper>();

        /// <summary>
        /// Returns true when a partition function with the table's PartitionFunctionName exists in
        /// the database. Any failure, including connection errors, is logged and reported as false,
        /// so callers cannot tell "not configured" from "could not check".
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
                using (var connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (var cmd = new SqlCommand(query, connection))
                    {
                        cmd.Parameters.Add("@PartitionFunctionName", SqlDbType.NVarChar);
                        cmd.Parameters["@PartitionFunctionName"].Value = partitionFunctionName;
                        // COUNT(*) comes back as an int, so the scalar is cast straight to int.
                        // Zero matching functions means not configured.
                        var count = (int)await cmd.ExecuteScalarAsync().ConfigureAwait(continueOnCapturedContext: false);
                        return count > 0;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "failed to check partition configuration for {TableInfoTableName} table", tableInfo.TableName);
                return false;
            }
        }

        /// <summary>
        /// Lists every partition of the table's heap or clustered index (i.type &lt;= 1) in
        /// partition-number order, with its boundary value and used-page total. Unlike
        /// CheckIsTableConfiguredAsync, failures are logged and rethrown.
        /// </summary>
        public static async Task<List<SqlSlidingWindowPartitionInfo>> GetSlidingWindowInfoAsync(SqlConnection connection, TruncationTableInfo tableInfo)
        {
            // Boundaries are joined on boundary_id = partition_number, so partition N gets the
            // N-th boundary. With 3 boundaries there are 4 partitions, and partition 4 has no
            // matching row, which gives a NULL BoundaryValue through the LEFT JOIN.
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
                    var partitionNumber = (int)reader["PartitionNumber"];
                    var boundaryValObject = reader["BoundaryValue"];
                    // A DBNull boundary becomes a null DateTimeOffset; any other value is unboxed
                    // as DateTimeOffset, so the partition function is expected to be over
                    // datetimeoffset.
                    var boundaryVal = (DateTimeOffset?)(
                        boundaryValObject == DBNull.Value
                            ? null
                            : boundaryValObject
                        );
                    var pageUsedInBytes = ((long)reader["PageUsed"] / 128);

                    listResult.Add(new SqlSlidingWindowPartitionInfo(partitionID: partitionNumber, boundaryValue: boundaryVal, sizeInKB: pageUsedInBytes));
                }, new SqlParameter { ParameterName = "@TableName", SqlDbType = SqlDbType.NVarChar, Value = tableInfo.TableName })
                    .ConfigureAwait(false);
                return listResult;
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to fetch partitions information from {TableInfoTableName} table", tableInfo.TableName);
                throw;
            }
        }
        /// <summary>
        /// Adds a new boundary to the table's partition function. NEXT USED marks PRIMARY as the
        /// filegroup for the partition created by the SPLIT, and SPLIT RANGE inserts the boundary.
        /// Both statements run in one command on the synchronization context's transaction.
        /// </summary>
        public static async Task AddPartitionAsync(string lockId, SqlConnection connection, TruncationTableInfo tableInfo, DateTimeOffset boundary, SqlTransaction transaction = null)
        {
            // Scheme and function names cannot be parameters in DDL, so they are embedded through
            // QuoteIdentifier. The boundary value stays a typed parameter.
            var query = $@"
                ALTER PARTITION SCHEME {QuoteIdentifier(tableInfo.PartitionSchemaName)}  
                NEXT USED 'PRIMARY';
                
                ALTER PARTITION FUNCTION {QuoteIdentifier(tableInfo.PartitionFunctionName)}()
                SPLIT RANGE (@Boundary);
            ";
            var boundaryParam = new SqlParameter { ParameterName = "@Boundary", SqlDbType = SqlDbType.DateTimeOffset, Value = boundary };

            // The returned context supplies the transaction for the DDL, either the passed one or
            // one it provides. It is disposed in the finally block whether the statement succeeds
            // or throws.
            var syncContext = await BulkCopyPartitionSynchronizationHelper.SynchronizePartitionOperationTryReuseTransactionAsync(lockId, connection, transaction);
            try
            {
                await ExecuteNonQueryAsync(connection, query, syncContext.Transaction, boundaryParam)
                    .ConfigureAwait(continueOnCapturedContext: false);
            }
            finally
            {
                if (syncContext != null)
                {
                    await syncContext.DisposeAsync();
                }
            }
        }

        /// <summary>
        /// Archives one partition and returns, in file order, the Id that starts each zip file
        /// written. When predefinedArchiveSplits is given, new files start where the named column
        /// reaches the queued values instead of at a size limit.
        /// </summary>
        public static async Task<Queue<long>> ArchivePartitionAsync(
            SqlConnection connection, TruncationTableInfo tableInfo, string destinationDirectory, int partitionNumber, CancellationToken cancellationToken,
            string predefinedSplitIdColumnName = null, Queue<long> predefinedArchiveSplits = null)
        {
            var archivingProcess = new ArchivingProcess(
                connection: connection, tableInfo: tableInfo, destinationDirectory: destinationDirectory, partitionNumber: partitionNumber, cancellationToken: cancellationToken,
                predefinedSplitIdColumnName: predefinedSplitIdColumnName, predefinedSplitIds: predefinedArchiveSplits);
            return await archivingProcess.StartArchivingAsync()
                .ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Archives the whole table with no partition filter and no predefined splits. Unlike
        /// ArchivePartitionAsync, it opens and disposes its own connection, and the returned split
        /// ids are discarded.
        /// </summary>
        public static async Task ArchiveTableAsync(string connectionString, TruncationTableInfo tableInfo, string destinationDirectory, CancellationToken cancellationToken)
        {
            using (var connection = new SqlConnection(connectionString))
            {
                await connection.OpenAsync().ConfigureAwait(continueOnCapturedContext: false);
                var archivingProcess = new ArchivingProcess(
                    connection: connection, tableInfo: tableInfo, destinationDirectory: destinationDirectory, partitionNumber: null, cancellationToken: cancellationToken, null, null);
                await archivingProcess.StartArchivingAsync()
                    .ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        /// <summary>
        /// One archiving run. It keeps a keyset cursor (last TimeStamp and Id read) to page through
        /// rows, and a single open zip file whose CSV entry receives the rows. The instance is
        /// stateful and not reusable: StartArchivingAsync is the only entry point.
        /// </summary>
        private class ArchivingProcess
        {
            /// <summary>
            /// Rows per query. A page that returns fewer rows than this ends the run.
            /// </summary>
            private const int PageSize = 10000;
            /// <summary>
            /// Upper limit of the numeric suffix tried by GetAvailableFileName before it falls back
            /// to a Guid suffix.
            /// </summary>
            private const int MaxFilesWithSameName = 99;

            private readonly TruncationTableInfo tableInfo;
            private readonly string destinationDirectory;
            private readonly int? partitionNumber;
            private readonly SqlConnection connection; // We are not going to open or dispose connection as we don't own the thread - it was opened outside and will be disposed outside ...
            private readonly CancellationToken cancellationToken;
            private readonly string predefinedSplitIdColumnName;
            private readonly Queue<long> predefinedSplitIds;

            /// <summary>
            /// Size threshold, compared against the zip entry stream's position, at which a new
            /// file is started when no predefined splits are given.
            /// </summary>
            private const long UncompressedContentMaxSizeBytes = 104857600; // 100MB max per file (uncompressed)
            /// <summary>
            /// Rows handled by the current page. The paging loop in StartArchivingAsync continues
            /// only while this equals PageSize.
            /// </summary>
            private int pageRowsCount;
            /// <summary>
            /// Keyset cursor: the TimeStamp and Id of the last row written. ProcessNextPageAsync
            /// resumes strictly after this pair.
            /// </summary>
            private DateTimeOffset currentRowTimeStamp;
            private long? pageIdOffset;
            /// <summary>
            /// True while zipFile, zipStream and zipStreamWriter refer to an open archive.
            /// CleanUpCurrentFileStreamWriterAsync acts only when it is set.
            /// </summary>
            private bool zipFileOpened;
            private ZipArchive zipFile;
            private Stream zipStream;
            private StreamWriter zipStreamWriter;
            /// <summary>
            /// Set when a file is created and cleared once the CSV header line is written, so each
            /// file gets exactly one header.
            /// </summary>
            private bool isNewFile;
            /// <summary>
            /// Column names and provider types read from the schema of the reader that started the
            /// current file. ConvertColumnValue indexes it by ordinal.
            /// </summary>
            private (string, SqlDbType)[] columnsInfo;
            /// <summary>
            /// Filled with the first row's Id each time a file is started. This is the queue
            /// StartArchivingAsync returns.
            /// </summary>
            private readonly Queue<long> actualZipSplitIds = new Queue<long>();

            public ArchivingProcess(SqlConnection connection, TruncationTableInfo tableInfo, string destinationDirectory, int? partitionNumber, CancellationToken cancellationToken,
                                     string predefinedSplitIdColumnName = null, Queue<long> predefinedSplitIds = null)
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
            /// Creates the destination directory if needed, then reads the first page and keeps
            /// reading pages until a short page or cancellation. Cancellation stops the run quietly
            /// and returns the split ids gathered so far rather than throwing.
            /// </summary>
            public async Task<Queue<long>> StartArchivingAsync()
            {
                Log.Information("Archiving process is started for {TableInfoTableName} table (partition = {NotDefined}) into {DestinationDirectory}",
                                            tableInfo.TableName, partitionNumber?.ToString() ?? "not defined", destinationDirectory);
                if (!Directory.Exists(destinationDirectory))
                {
                    Log.Information("Destination directory for archival {DestinationDirectory} does not exist and needs to be created", destinationDirectory);
                    try
                    {
                        Directory.CreateDirectory(destinationDirectory);
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Could not create destination directory {DestinationDirectory} for archival for table {TableInfoTableName} with exception",
                                                        destinationDirectory, tableInfo.TableName);
                        throw;
                    }
                }

                // This check runs after the directory has been created, so a blank table name
                // still leaves the directory behind.
                if (string.IsNullOrWhiteSpace(tableInfo.TableName))
                {
                    throw new Exception("Table name is null for archival and CSV file cannot be created");
                }

                try
                {
                    await ProcessFirstPageAsync(connection)
                        .ConfigureAwait(false);

                    // Example: a page of 10000 rows continues; a page of 7412 ends the run. If the
                    // table holds exactly 20000 rows, a third query returns 0 rows and ends it.
                    while (pageRowsCount >= PageSize && !cancellationToken.IsCancellationRequested)
                    {
                        //process next page otherwise, we are done 
                        await ProcessNextPageAsync(connection)
                            .ConfigureAwait(false);
                    }
                }
                finally
                {
                    // Finalizes the last open zip even when a query or write throws. Without it
                    // the final archive would be left without its central directory.
                    await CleanUpCurrentFileStreamWriterAsync()
                        .ConfigureAwait(false);
                }
                return actualZipSplitIds;
            }

            /// <summary>
            /// First page: the PageSize earliest rows by (TimeStamp, Id), optionally limited to the
            /// rows the partition function maps to partitionNumber.
            /// </summary>
            private async Task ProcessFirstPageAsync(SqlConnection connection)
            {
                var param = new List<SqlParameter> { new() { ParameterName = "@PageSize", SqlDbType = SqlDbType.Int, Value = PageSize } };
                string query;
                if (partitionNumber.HasValue)
                {
                    query = $@"
                        SELECT TOP(@PageSize) * FROM {QuoteIdentifier(tableInfo.TableName)}
                        WHERE $PARTITION.{QuoteIdentifier(tableInfo.PartitionFunctionName)}([TimeStamp]) = @PartitionNumber
                        order by [TimeStamp], [Id]
                        ";
                    param.Add(new()
                    {
                        ParameterName = "@PartitionNumber",
                        SqlDbType = SqlDbType.BigInt,
                        Value = partitionNumber
                    });
                }
                else
                {
                    query = $@"
                        SELECT TOP(@PageSize) * FROM {QuoteIdentifier(tableInfo.TableName)}
                        order by [TimeStamp], [Id]
                        ";
                }

                await ExecuteReaderAsync(connection, query, param.ToArray())
                    .ConfigureAwait(false);
            }

            /// <summary>
            /// Next page after the cursor. pageIdOffset is never null here, because this runs only
            /// after a full page, whose rows each set it in ProcessRowAsync.
            /// </summary>
            private async Task ProcessNextPageAsync(SqlConnection connection)
            {
                var param = new List<SqlParameter>
                    {
                        new()
                        {
                            ParameterName = "@PageSize",
                            SqlDbType = SqlDbType.Int,
                            Value = PageSize
                        },
                        new()
                        {
                            ParameterName = "@TimeOffset",
                            SqlDbType = SqlDbType.DateTimeOffset,
                            Value = currentRowTimeStamp
                        },
                        new()
                        {
                            ParameterName = "@IdOffset",
                            SqlDbType = SqlDbType.BigInt,
                            Value = pageIdOffset!.Value
                        }
                    };
                string query;
                if (partitionNumber.HasValue)
                {
                    // The inner query narrows to the partition and to TimeStamp at or after the
                    // cursor. The outer filter then drops rows at the cursor's TimeStamp with Id
                    // up to the cursor. Example: cursor (T, 42) keeps (T, 43) and any later
                    // TimeStamp, but skips (T, 42) and (T, 7).
                    query = $@"
                        SELECT TOP(@PageSize) * 
                        FROM
                        (
	                        SELECT *
	                        FROM {QuoteIdentifier(tableInfo.TableName)}
	                        WHERE  ($PARTITION.{QuoteIdentifier(tableInfo.PartitionFunctionName)}([TimeStamp]) = @PartitionNumber)
			                        AND 
			                        ([TimeStamp] >= @TimeOffset)
                        ) as innerResult
                        where
                            ([TimeStamp] = @TimeOffset AND [Id] > @IdOffset) 
                            OR 
                            ([TimeStamp] > @TimeOffset)
                        order by [TimeStamp], [Id]
                        ";
                    param.Add(new()
                    {
                        ParameterName = "@PartitionNumber",
                        SqlDbType = SqlDbType.BigInt,
                        Value = partitionNumber
                    });
                }
                else 
                {
                    query = $@"
                        SELECT TOP(@PageSize) * 
                        FROM {QuoteIdentifier(tableInfo.TableName)}
                        where
                            ([TimeStamp] = @TimeOffset AND [Id] > @IdOffset) 
                            OR 
                            ([TimeStamp] > @TimeOffset)
                        order by [TimeStamp], [Id]
                        ";
                }
                await ExecuteReaderAsync(connection, query, param.ToArray())
                    .ConfigureAwait(false);
            }

            /// <summary>
            /// Resets the page counters before running the query, so pageRowsCount reflects only
            /// this page. Each row is handed to ProcessRowAsync until the reader ends or
            /// cancellation is requested.
            /// </summary>
            private async Task ExecuteReaderAsync(SqlConnection connection, string query, params SqlParameter[] sqlParameters)
            {
                pageRowsCount = 0;
                pageIdOffset = null;

                using (var cmd = new SqlCommand(query, connection))
                {
                    if (sqlParameters != null && sqlParameters.Any())
                    {
                        cmd.Parameters.AddRange(sqlParameters);
                    }
                    using (var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(continueOnCapturedContext: false))
                    {
                        while (reader.Read() && !cancellationToken.IsCancellationRequested)
                        {
                            await ProcessRowAsync(reader)
                                .ConfigureAwait(false);
                        }
                    }
                }
            }

            private async Task ProcessRowAsync(SqlDataReader reader)
            {
                // Advances the cursor before any file decision, so the split id and the next
                // page's offset both come from this row. The casts require TimeStamp to be
                // datetimeoffset and Id to be bigint.
                currentRowTimeStamp = (DateTimeOffset)reader["TimeStamp"];
                pageIdOffset = (long)reader["Id"];

                // Create a new CSV file if we need to, else compile all the values and store it 
                if (!zipFileOpened || ShouldCreateNewByPredefinedIds(reader) || (predefinedSplitIds is null && CheckCurrentZipFileTooBig()))
                {
                    // A new file is started when none is open, when the next predefined split is
                    // reached, or, only if no predefined queue was given, when the current entry
                    // is over the size limit. Passing a queue, even an empty one, turns off
                    // size-based splitting.
                    await FlushCurrentZipCreateNewWithTimeAsync(currentRowTimeStamp)
                        .ConfigureAwait(continueOnCapturedContext: false);

                    // Records the Id of the first row of every file, including the first file.
                    actualZipSplitIds.Enqueue(pageIdOffset.Value); // All zips ends the file at the previous vaue then continues.
                    // One predefined id is consumed for each file started, including the first.
                    // This keeps the queue in step with the files written, as long as it has the
                    // same shape as actualZipSplitIds.
                    predefinedSplitIds?.TryDequeue(out _); // Remove the predefined one
                }

                // Add headers if they are a new file (this would leave an empty .zip file otherwise)
                if (isNewFile)
                {
                    // Column info is refreshed per file from the current reader. Rows written to
                    // this file are converted using this schema.
                    columnsInfo = GetColumnInfos(reader);

                    var columNames = columnsInfo.Select(x => x.Item1).ToArray();
                    CSVBuilder.GenerateCSVString(zipStreamWriter, columNames);
                    isNewFile = false;
                }

                // Gather all the data 
                var row = new string[reader.FieldCount];
                // Every field is converted in ordinal order, so CSV columns line up with the
                // header taken from the same schema.
                for (var i = 0; i < row.Length; i++)
                {
                    var sqlVal = reader.GetValue(i);
                    row[i] = ConvertColumnValue(i, sqlVal);// returns string
                }

                // pageRowsCount counts only rows that were fully written.
                CSVBuilder.GenerateCSVString(zipStreamWriter, row);
                pageRowsCount++;
            }

            /// <summary>
            /// Builds (name, SqlDbType) pairs from the reader's schema table. A null reader or
            /// schema yields an empty array.
            /// </summary>
            private (string, SqlDbType)[] GetColumnInfos(IDataReader reader)
            {
                var result = new List<(string, SqlDbType)>();
                var tableRows = reader?.GetSchemaTable()?.Rows;
                if (tableRows is not null)
                {
                    foreach (DataRow r in tableRows)
                    {
                        var columnName = (string)r["ColumnName"];
                        SqlDbType sqlDbType;
                        try
                        {
                            // ProviderType holds the SqlDbType value as an int. If it is missing
                            // or not an int, the column falls back to Variant, which
                            // ConvertColumnValue formats with plain ToString.
                            sqlDbType = (SqlDbType)((int)r["ProviderType"]);
                        }
                        catch (Exception e)
                        {
                            Log.Error(e, "Failed to determine ProviderType for {Name} column", columnName);
                            sqlDbType = SqlDbType.Variant;
                        }

                        result.Add((columnName, sqlDbType));
                    }
                }
                return result.ToArray();
            }

            /// <summary>
            /// Closes any open archive, then creates a new zip named after the table and the first
            /// record's time, holding a single CSV entry. The writer over that entry becomes the
            /// target for all following rows.
            /// </summary>
            private async Task FlushCurrentZipCreateNewWithTimeAsync(DateTimeOffset firstRecordTime)
            {
                await CleanUpCurrentFileStreamWriterAsync().ConfigureAwait(continueOnCapturedContext: false);

                // Example: table "T" and a first row at 13:05:09 on some day give
                // "T_yyyyMMdd_130509" with that day's date. GetAvailableFileName may then add a
                // suffix if the file already exists.
                var fileOriginalName = tableInfo.TableName + "_" + firstRecordTime.ToString("yyyyMMdd_HHmmss");
                (fileOriginalName, var fullFilePath) = GetAvailableFileName(destinationDirectory, fileOriginalName, "zip");

                var zipFileName = fileOriginalName + ".zip"; // For log messages
                try
                {
                    // Create mode fails if the file exists, which is why a free name is chosen
                    // first.
                    zipFile = ZipFile.Open(fullFilePath, ZipArchiveMode.Create);
                    Log.Debug("Archive file is created: {FilePath}", fullFilePath);

                    var fileName = fileOriginalName + ".csv";
                    // The entry keeps the same base name as the zip, with a .csv extension.
                    // Fastest compression is used.
                    var zipEntry = zipFile.CreateEntry(fileName, CompressionLevel.Fastest);

                    zipStream = zipEntry.Open();
                    zipStreamWriter = new StreamWriter(zipStream);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Failed to create new zip file with name = {ZipFileName}", zipFileName);
                    throw;
                }

                // These flags are set only after every open step succeeded. After a failure the
                // previous archive is already closed and zipFileOpened stays false.
                isNewFile = true;
                zipFileOpened = true;
            }

            /// <summary>
            /// Flushes buffered CSV text into the entry, then disposes the archive, which completes
            /// the entry and writes the zip directory. It does nothing when no file is open, so
            /// calling it twice is harmless.
            /// </summary>
            private async Task CleanUpCurrentFileStreamWriterAsync()
            {
                if (zipFileOpened)
                {
                    await zipStreamWriter.FlushAsync().ConfigureAwait(continueOnCapturedContext: false); // Flush previous file 
                    zipStreamWriter = null;
                    zipStream = null;
                    // The writer and entry stream are only dropped, not disposed. Disposing the
                    // ZipArchive is what closes the entry.
                    zipFile.Dispose();
                    zipFile = null;
                    zipFileOpened = false;
                }
            }

            /// <summary>
            /// The position of the entry stream counts bytes written before compression. Text still
            /// held in the StreamWriter's buffer is not yet counted.
            /// </summary>
            private bool CheckCurrentZipFileTooBig()
            {
                // Since ZipOutputStream.Position only applies to the top of the stream and not to the current file data 
                // We really just want to make these files a size that makes them more convenient to process so not that big but also not too small 
                // (smaller files will take up more disk space on a linux machine, while larger files take more memory when reproducting the thread)
                return zipStream.Position >= UncompressedContentMaxSizeBytes;
            }

            /// <summary>
            /// Returns the first free name among base, base_01 through base_99, checked in that
            /// order. If all are taken, it appends a 32-hex-digit Guid instead. Example: base.zip
            /// and base_01.zip exist, so base_02.zip is returned.
            /// </summary>
            private (string fileOriginalName, string fullFilePath) GetAvailableFileName(string targetDirectory, string fileNameNoExtensionOriginal, string fileExtension)
            {
                string fileOriginalName = fileNameNoExtensionOriginal;
                var fullFilePath = Path.Combine(targetDirectory, fileOriginalName + "." + fileExtension);
                var fileCounter = 0;
                while (File.Exists(fullFilePath))
                {
                    ++fileCounter;
                    fileOriginalName = $"{fileNameNoExtensionOriginal}_{fileCounter:D2}";
                    fullFilePath = Path.Combine(targetDirectory, fileOriginalName + "." + fileExtension);

                    // The check comes after the increment, so base_99 is the last numbered name
                    // tried.
                    if (fileCounter >= MaxFilesWithSameName)
                    {
                        break;
                    }
                }

                // Reached only when the loop exhausted the counter while the candidate still
                // exists. Otherwise fullFilePath is already free.
                if (File.Exists(fullFilePath))
                {
                    Log.Warning("The max file name counter reached. Resorting to Guid suffix");
                    fileOriginalName = $"{fileNameNoExtensionOriginal}_{Guid.NewGuid():N}";
                    fullFilePath = Path.Combine(targetDirectory, fileOriginalName + "." + fileExtension);
                }
                return (fileOriginalName, fullFilePath);
            }

            /// <summary>
            /// Formats one value for CSV output using the type recorded for its column. Null and
            /// DBNull give an empty string, so a NULL and an empty text value look the same in the
            /// file.
            /// </summary>
            private string ConvertColumnValue(int colunIndex, object sqlVal)
            {
                string val = null;
                // Database NULLs (DBNull) skip the switch and print as an empty string.
                if (sqlVal is not null && sqlVal is not DBNull)
                {
                    var (_, sqlType) = columnsInfo[colunIndex];
                    switch (sqlType)
                    {
                        // datetime and datetime2 arrive as DateTime and datetimeoffset as
                        // DateTimeOffset. Both are formatted with the ToStringISO extension rather
                        // than the culture-dependent default ToString.
                        case SqlDbType.DateTime:
                        case SqlDbType.DateTime2: 
                            val = ((DateTime)sqlVal).ToStringISO(); 
                            break;
                        case SqlDbType.DateTimeOffset: 
                            val = ((DateTimeOffset)sqlVal).ToStringISO(); 
                            break;
                        default: 
                            // All other types, including the Variant fallback, use the runtime
                            // type's ToString, which follows the current culture for numbers.
                            val = sqlVal.ToString(); 
                            break;
                    }
                }
                // Only the null from skipping the switch, or a null ToString result, reaches this
                // fallback.
                return val ?? string.Empty;
            }

            /// <summary>
            /// True when the current row's value in predefinedSplitIdColumnName has reached the
            /// next queued split. Example: queue [500, 900] and a row value of 500 gives true,
            /// because 500 &lt;= 500.
            /// </summary>
            private bool ShouldCreateNewByPredefinedIds(SqlDataReader reader)
            {
                // Splitting by predefined ids needs a column name and a non-empty queue. Once the
                // queue runs out, no further predefined splits happen, and size splits stay off
                // because the queue object still exists.
                if (string.IsNullOrWhiteSpace(predefinedSplitIdColumnName) || predefinedSplitIds is null || predefinedSplitIds.Count == 0)
                {
                    // No configuration for this feature
                    return false;
                }

                try
                {
                    // The cast requires the column to be bigint. A missing column or a value of
                    // another type, including NULL, lands in the catch.
                    var id = (long)reader[predefinedSplitIdColumnName];
                    return predefinedSplitIds.Peek() <= id;
                }
                catch (Exception e)
                {
                    Log.Warning(e, "Column '{PredefinedSplitIdColumnName}' does not exist in table {TableInfoTableName}. Cannot evaluate archive predefined splits.",
                        predefinedSplitIdColumnName, tableInfo.TableName);
                    // On failure the row simply stays in the current file. The warning is logged
                    // for each such row.
                    return false;
                }
            }
        }

        /// <summary>
        /// Empties one partition of a table and removes the given boundary from its partition
        /// function, in one batch on the synchronization context's transaction. The caller must
        /// pass the boundary that matches the truncated partition.
        /// </summary>
        public static async Task TruncatePartitionAsync(string lockId, SqlConnection connection, TruncationTableInfo tableInfo, int partitionNumber, DateTimeOffset boundary, SqlTransaction transaction = null)
        {
            // TRUNCATE comes first so the partition is already empty when its boundary is merged
            // away. Both statements share a single command and transaction.
            var query = $@"
                TRUNCATE TABLE {QuoteIdentifier(tableInfo.TableName)}
                WITH (PARTITIONS (@PartitionNumber));

                ALTER PARTITION FUNCTION {QuoteIdentifier(tableInfo.PartitionFunctionName)}() MERGE RANGE (@Boundary);
            ";
            var boundaryParam = new SqlParameter { ParameterName = "@Boundary", SqlDbType = SqlDbType.DateTimeOffset, Value = boundary };
            var partitionNumberParam = new SqlParameter { ParameterName = "@PartitionNumber", SqlDbType = SqlDbType.Int, Value = partitionNumber };

            // As in AddPartitionAsync, the context supplies the transaction and is disposed in
            // finally even if the batch fails.
            var syncContext = await BulkCopyPartitionSynchronizationHelper.SynchronizePartitionOperationTryReuseTransactionAsync(lockId, connection, transaction); // share the transaction if possible
            try
            {
                await ExecuteNonQueryAsync(connection, query, syncContext.Transaction, boundaryParam, partitionNumberParam)
                    .ConfigureAwait(continueOnCapturedContext: false);
            }
            finally
            {
                if (syncContext != null)
                {
                    await syncContext.DisposeAsync();
                }
            }
        }

        /// <summary>
        /// Truncates the same partition number in several tables, then merges the boundary once for
        /// each distinct partition function. The truncations run on the passed transaction, or
        /// none, before the synchronization context is taken. Only the merges run inside it.
        /// </summary>
        public static async Task TruncatePartitionInMultipleTablesAsync(string lockId, SqlConnection connection, IEnumerable<TruncationTableInfo> tableInfos, int partitionNumber, DateTimeOffset boundary, SqlTransaction transaction = null)
        {
            // Truncate all the tables first
            foreach (var tableInfo in tableInfos)
            {
                // Each table gets its own command. The partition number is the same for every
                // table, so the tables are expected to share partition numbering for this
                // boundary.
                var query = $@"
                TRUNCATE TABLE {QuoteIdentifier(tableInfo.TableName)}
                WITH (PARTITIONS (@PartitionNumber));
            ";
                var partitionNumberParam = new SqlParameter { ParameterName = "@PartitionNumber", SqlDbType = SqlDbType.Int, Value = partitionNumber };

                // NOTE: we want to reuse the transaction if available
                await ExecuteNonQueryAsync(connection, query, transaction, partitionNumberParam)
                    .ConfigureAwait(continueOnCapturedContext: false);
            }

            // Taken only after all truncations have finished, so the context covers just the MERGE
            // statements.
            var syncContext = await BulkCopyPartitionSynchronizationHelper.SynchronizePartitionOperationTryReuseTransactionAsync(lockId, connection, transaction);
            try
            {
                // Now after truncating partition(s) for all tables, merge the boundary once per partition function
                var tableInfoMergers = tableInfos.GroupBy(x => x.PartitionFunctionName).SelectMany(x => x.Take(1)).ToArray();
                // tableInfoMergers keeps the first table for each PartitionFunctionName. Example:
                // tables A and B on function F and C on function G give merges on F and G once
                // each. Merging F twice would try to remove the same boundary twice.
                foreach (var tableInfo in tableInfoMergers)
                {
                    var query = $@"
                ALTER PARTITION FUNCTION {QuoteIdentifier(tableInfo.PartitionFunctionName)}() MERGE RANGE (@Boundary);
            ";
                    var boundaryParam = new SqlParameter { ParameterName = "@Boundary", SqlDbType = SqlDbType.DateTimeOffset, Value = boundary };

                    await ExecuteNonQueryAsync(connection, query, syncContext.Transaction, boundaryParam)
                        .ConfigureAwait(continueOnCapturedContext: false);
                }
            }
            finally
            {
                if (syncContext != null)
                {
                    await syncContext.DisposeAsync();
                }
            }
        }

        /// <summary>
        /// Returns the highest value of the partitioning column within the given partition, or null
        /// when the partition has no rows.
        /// </summary>
        public static async Task<DateTimeOffset?> GetYoungestRecordDateOfPartitionAsync(SqlConnection connection, int partitionNumber, TruncationTableInfo tableInfo)
        {
            DateTimeOffset? oldestDate;
            // The column is aliased TimeStamp so the callback can read it by a fixed name whatever
            // PartitioningColumnName is. Descending order with TOP(1) picks the latest value.
            var query = $@"
                SELECT TOP(1) {QuoteIdentifier(tableInfo.PartitioningColumnName)} AS TimeStamp FROM {QuoteIdentifier(tableInfo.TableName)}
                WHERE $PARTITION.{QuoteIdentifier(tableInfo.PartitionFunctionName)}({QuoteIdentifier(tableInfo.PartitioningColumnName)}) = @PartitionNumber
                order by {QuoteIdentifier(tableInfo.PartitioningColumnName)} desc
                ";
            var partitionNumberParam = new SqlParameter { ParameterName = "@PartitionNumber", SqlDbType = SqlDbType.Int, Value = partitionNumber };

            oldestDate = null;
            // The callback runs at most once because of TOP(1). If no row comes back, the null
            // assigned above is returned.
            await ExecuteReaderAsync(connection, query, rowReadCallback: reader =>
            {
                oldestDate = (DateTimeOffset?)reader["TimeStamp"];
            }, partitionNumberParam)
                    .ConfigureAwait(continueOnCapturedContext: false);
            return oldestDate;
        }

        /// <summary>
        /// Brackets an identifier and doubles any closing bracket inside it. Example: "a]b" becomes
        /// "[a]]b]". A null input returns null.
        /// </summary>
        private static string QuoteIdentifier(string identifier)
        {
            return identifier == null ? null : "[" + identifier.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Runs a statement on the given connection, attaching the transaction only when one is
        /// supplied. The connection must already be open.
        /// </summary>
        private static async Task ExecuteNonQueryAsync(SqlConnection connection, string query, SqlTransaction transaction = null, params SqlParameter[] sqlParameters)
        {
            using (var cmd = new SqlCommand(query, connection))
            {
                if (transaction != null)
                {
                    cmd.Transaction = transaction;
                }
                if (sqlParameters != null && sqlParameters.Any())
                {
                    cmd.Parameters.AddRange(sqlParameters);
                }
                await cmd.ExecuteNonQueryAsync().ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        /// <summary>
        /// Calls rowReadCallback for each row in order. With a null callback the loop ends after
        /// the first Read without touching any row.
        /// </summary>
        private static async Task ExecuteReaderAsync(SqlConnection connection, string query, Action<SqlDataReader> rowReadCallback, params SqlParameter[] sqlParameters)
        {
            using (var cmd = new SqlCommand(query, connection))
            {
                if (sqlParameters != null && sqlParameters.Any())
                {
                    cmd.Parameters.AddRange(sqlParameters);
                }
                using (var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(continueOnCapturedContext: false))
                {
                    while (reader.Read() && rowReadCallback != null)
                    {
                        rowReadCallback.Invoke(reader);
                    }
                }
            }
        }
    }
}
