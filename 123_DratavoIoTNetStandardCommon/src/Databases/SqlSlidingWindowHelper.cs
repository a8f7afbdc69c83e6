/*
 * Manages SQL Server partitioning for tables that keep a sliding window over their [TimeStamp]
 * column. It checks whether a table's partition function exists, lists partitions with boundary
 * values and size, splits in a new boundary, truncates a partition and merges its boundary away,
 * and finds the latest timestamp in a partition. Partition function and scheme names are derived
 * from the table name by fixed templates; identifiers are bracket-quoted, while values travel as
 * SQL parameters. The nested ArchivingProcess pages through a table or one partition ordered by
 * [TimeStamp] and [Id] and writes the rows as CSV into a series of zip files. Apart from
 * CheckIsTableConfiguredAsync and ArchiveTableAsync, the methods use an open connection supplied
 * by the caller.
 */
using log4net;
using log4net.Core;
using Newtonsoft.Json;
using Dratavo.IoT.NetStandardCommon.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.IoT.NetStandardCommon.Databases
{
    /// <summary>
    /// Holds no state of its own; every archive call builds a fresh ArchivingProcess, which carries
    /// the state of that run.
    /// </summary>
    public class SqlSlidingWindowHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(nameof(SqlSlidingWindowHelper));

        /// <summary>
        /// Naming template for the partition function for the given table
        /// </summary>
        private const string PartitionFunctionNameTemplate = "{0}_SlidingWindowPF";

        /// <summary>
        /// Naming template for the partition schema for the given table
        /// </summary>
        private const string PartitionSchemaNameTemplate = "{0}_SlidingWindowPS";

        /// <summary>
        /// Checks if the given table is configured for sliding window
        /// </summary>
        public static async Task<bool> CheckIsTableConfiguredAsync(string connectionString, string tableName)
        {
            try
            {
                // For a table named Telemetry this looks for a function named
                // Telemetry_SlidingWindowPF. The name is bound as a parameter, so it needs no
                // quoting here.
                var partitionFunctionName = string.Format(PartitionFunctionNameTemplate, tableName);
                const string queryTemplate = @"
                    SELECT COUNT(*)
                    FROM sys.partition_functions
                    WHERE [name] = @PartitionFunctionName   
                ";

                using (var connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (var cmd = new SqlCommand(queryTemplate, connection))
                    {
                        cmd.Parameters.Add("@PartitionFunctionName", SqlDbType.NVarChar);
                        cmd.Parameters["@PartitionFunctionName"].Value = partitionFunctionName;

                        // COUNT(*) comes back as an int, and any positive count means the
                        // partition function exists.
                        var result = (int)(await cmd.ExecuteScalarAsync().ConfigureAwait(false));
                        return result > 0;

                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, from opening the connection to running the query, is logged and
                // reported as false. A caller therefore cannot tell an error from a table that is
                // not configured.
                Log.Error($"failed to check partition configuration for {tableName} table", ex);
                return false;
            }
        }

        /// <summary>
        /// Returns one entry per partition of the table, in ascending partition number order. The
        /// caller's connection must already be open, and any failure is logged and rethrown.
        /// </summary>
        public static async Task<List<SqlSlidingWindowPartitionInfo>> GetSlidingWindowInfoAsync(SqlConnection connection, 
            string tableName)
        {
            // Filtering on i.type <= 1 keeps only the heap or clustered index, so each partition
            // is listed once. The boundary is matched by boundary_id = partition_number, which
            // leaves it null for the last partition. Used pages are summed per partition from
            // sys.dm_db_partition_stats.
            const string queryTemplate = @"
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
                await ExecuteReaderAsync(connection, queryTemplate, reader =>
                {
                    var partitionNumber = (int)reader["PartitionNumber"];
                    var tmpDateTimeOffset = reader["BoundaryValue"];
                    // The boundary is cast to DateTimeOffset, so the partition function has to be
                    // defined over datetimeoffset values; a NULL becomes a null boundary.
                    DateTimeOffset? boundaryTimeStamp = tmpDateTimeOffset != DBNull.Value ? (DateTimeOffset?)tmpDateTimeOffset : null;
                    // Integer division truncates: 1,300 pages give 10 MB, and anything under 128
                    // pages gives 0.
                    var spaceUsed = (long)reader["PageUsed"] / 128;  // page in MB = 8K × 128

                    listResult.Add(new SqlSlidingWindowPartitionInfo(partitionNumber, boundaryTimeStamp, spaceUsed));
                },
                new SqlParameter
                {
                    ParameterName = "@TableName",
                    SqlDbType = SqlDbType.NVarChar,
                    Value = tableName
                }).ConfigureAwait(false);

                return listResult;
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to fetch partitions information from {tableName} table", ex);
                throw;
            }
        }

        /// <summary>
        /// Adds a boundary in two steps. It first marks PRIMARY as the next-used filegroup of the
        /// table's scheme, which SQL Server requires before a split can create a new partition, and
        /// then splits the function at the given value. Pass the transaction when the connection
        /// has one open.
        /// </summary>
        public static async Task AddPartitionAsync(SqlConnection connection, string tableName,
            DateTimeOffset boundary, SqlTransaction transaction = null)
        {
            var splitQueryTemplate = $@"
                ALTER PARTITION SCHEME {QuoteIdentifier(string.Format(PartitionSchemaNameTemplate, tableName))}  
                NEXT USED 'PRIMARY';
                
                ALTER PARTITION FUNCTION {QuoteIdentifier(string.Format(PartitionFunctionNameTemplate, tableName))}()
                SPLIT RANGE (@Boundary);
            ";

            // Bound as datetimeoffset, so the split value keeps its offset.
            var dateParameter = new SqlParameter
            {
                ParameterName = "@Boundary",
                SqlDbType = SqlDbType.DateTimeOffset,
                Value = boundary,
            };

            await ExecuteNonQueryAsync(connection, splitQueryTemplate, transaction, dateParameter).ConfigureAwait(false);
        }


        /// <summary>
        /// Archives one partition over the caller's open connection. It returns the Id of the first
        /// row of each zip file written, in file order. When a split column and split values are
        /// given, new files start where that column reaches each value instead of by size.
        /// </summary>
        public static async Task<Queue<long>> ArchivePartitionAsync(SqlConnection connection, string tableName,
            string destinationDirectory, int partitionNumber, 
            CancellationToken cancellationToken, string predefinedSplitIdColumnName = null, Queue<long> predefinedArchiveSplits = null)
        {
            var archivingProcess = new ArchivingProcess(connection, tableName, 
                destinationDirectory, partitionNumber, cancellationToken, 
                predefinedSplitIdColumnName, predefinedArchiveSplits);
            return await archivingProcess.StartArchivingAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Archives the whole table over a connection this method opens and disposes itself. The
        /// queue of split ids that the run returns is discarded.
        /// </summary>
        public static async Task ArchiveTableAsync(string connectionString, string tableName,
            string destinationDirectory, CancellationToken cancellationToken)
        {
            using (var connection = new SqlConnection(connectionString))
            {
                await connection.OpenAsync().ConfigureAwait(false);

                var archivingProcess = new ArchivingProcess(connection, tableName,
                    destinationDirectory, null, cancellationToken);
                await archivingProcess.StartArchivingAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Runs both statements as one batch, with the truncate first. The rows of the given
        /// partition are gone before MERGE RANGE removes the given boundary and joins two adjacent
        /// partitions.
        /// </summary>
        public static async Task TruncatePartitionAsync(SqlConnection connection, string tableName, int partitionNumber,
            DateTimeOffset boundary, SqlTransaction transaction = null)
        {
            var truncateQueryTemplate = $@"
                TRUNCATE TABLE {QuoteIdentifier(tableName)}
                WITH (PARTITIONS (@PartitionNumber));

                ALTER PARTITION FUNCTION {QuoteIdentifier(string.Format(PartitionFunctionNameTemplate, tableName))}() MERGE RANGE (@Boundary);
            ";

            var dateParameter = new SqlParameter
            {
                ParameterName = "@Boundary",
                SqlDbType = SqlDbType.DateTimeOffset,
                Value = boundary,
            };
            var partitionParameter = new SqlParameter
            {
                ParameterName = "@PartitionNumber",
                SqlDbType = SqlDbType.Int,
                Value = partitionNumber,
            };

            await ExecuteNonQueryAsync(connection, truncateQueryTemplate, transaction, dateParameter, partitionParameter).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the latest [TimeStamp] stored in the given partition, located with $PARTITION on
        /// the table's partition function. Returns null when the partition holds no rows.
        /// </summary>
        public static async Task<DateTimeOffset?> GetYoungestRecordDateOfPartitionAsync(SqlConnection connection,
            string tableName, int partitionNumber)
        {
            var query = $@"
                SELECT TOP(1) [TimeStamp] AS TimeStamp FROM {QuoteIdentifier(tableName)}
                WHERE $PARTITION.{QuoteIdentifier(string.Format(PartitionFunctionNameTemplate, tableName))}([TimeStamp]) = @PartitionNumber
                order by [TimeStamp] desc
                ";

            var parameter = new SqlParameter
            {
                ParameterName = "@PartitionNumber",
                SqlDbType = SqlDbType.Int,
                Value= partitionNumber,
            };


            // Stays null when the query returns no row; with TOP(1) the callback runs at most
            // once.
            DateTimeOffset? oldestDate = null;
            await ExecuteReaderAsync(connection, query, reader =>{
                oldestDate = (DateTimeOffset?)reader["TimeStamp"];
            }, parameter).ConfigureAwait(false);

            return oldestDate;
        }

        /// <summary>
        /// Bracket-quotes an identifier and doubles any closing bracket, so a]b becomes [a]]b] and
        /// null gives [].
        /// </summary>
        private static string QuoteIdentifier(string identifier)
        {
            return "[" + identifier?.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// The transaction is attached only when one is given. SqlClient rejects a command that
        /// lacks it on a connection with a pending local transaction.
        /// </summary>
        private static async Task ExecuteNonQueryAsync(SqlConnection connection, string query,
            SqlTransaction transaction = null, params SqlParameter[] sqlParameters)
        {
            using (var cmd = new SqlCommand(query, connection))
            {
                if (transaction != null)
                {
                    cmd.Transaction = transaction;
                }

                if ((sqlParameters?.Length ?? 0) > 0)
                {
                    cmd.Parameters.AddRange(sqlParameters);
                }

                await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Hands each row to the callback while the reader is still positioned on it, so the
        /// callback must copy out any values it needs. With a null callback, one Read is made and
        /// the loop then ends.
        /// </summary>
        private static async Task ExecuteReaderAsync(SqlConnection connection, string query,
           Action<SqlDataReader> rowReadCallback, params SqlParameter[] sqlParameters)
        {
            using (var cmd = new SqlCommand(query, connection))
            {
                if ((sqlParameters?.Length ?? 0) > 0)
                {
                    cmd.Parameters.AddRange(sqlParameters);
                }

                using (var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false))
                {
                    while (reader.Read() && rowReadCallback != null)
                    {
                        rowReadCallback(reader);
                    }
                }
            }
        }

        /// <summary>
        /// Carries the state of one archiving run over a single connection, so one instance serves
        /// one run. Pages are read with keyset paging on ([TimeStamp], [Id]) and every row goes to
        /// ProcessRowAsync, which opens a new zip file when needed. The table needs a
        /// datetimeoffset [TimeStamp] column and a bigint [Id] column, because both are cast
        /// directly.
        /// </summary>
        private class ArchivingProcess
        {
            /// <summary>
            /// Rows per query; a page shorter than this ends the run.
            /// </summary>
            private const int PageSize = 10000;
            /// <summary>
            /// Size split threshold: 100 × 1024 × 1024 = 104,857,600 bytes, compared with the
            /// position of the zip entry stream.
            /// </summary>
            private const long UncompressedContentMaxSizeBytes = 100L * 1024 * 1024;
            /// <summary>
            /// Number of _01 to _99 suffixes tried when a zip file name is already taken.
            /// </summary>
            private const int MaxFilesWithSameName = 99;

            private readonly string tableName;
            private readonly string destinationDirectory;
            private readonly int? partitionNumber;
            private readonly SqlConnection connection;
            private readonly CancellationToken cancellationToken;
            private readonly string predefinedSplitIdColumnName;
            /// <summary>
            /// Rows read in the current page; reset before each query.
            /// </summary>
            private int pageRowsCount;
            /// <summary>
            /// Keyset cursor holding the timestamp and Id of the last row read. These are the lower
            /// bound for the next page, and pageIdOffset is null until a row of the current page
            /// has been read.
            /// </summary>
            private DateTimeOffset currentRowTimeStamp;
            private long? pageIdOffset;

            /// <summary>
            /// The caller's own queue object. Dequeue removes one value per opened file, so the
            /// caller sees the queue shrink.
            /// </summary>
            private readonly Queue<long> predefinedSplitIds;
            /// <summary>
            /// Id of the first row of each opened file, in file order; this is the value
            /// StartArchivingAsync returns.
            /// </summary>
            private readonly Queue<long> actualZipSplitIds = new Queue<long>();
            private bool zipFileOpened = false;
            private ZipArchive zipFile;
            private Stream zipStream;
            private StreamWriter zipStreamWriter;
            /// <summary>
            /// Set when a file is opened, so the first row written to it is preceded by the header
            /// line.
            /// </summary>
            private bool isNewFile;

            /// <summary>
            /// Column names and provider types taken from the reader schema; ConvertColumnValue
            /// uses the types to format each value.
            /// </summary>
            private (string ColumnName, SqlDbType SqlType)[] columnsInfo;

            public ArchivingProcess(SqlConnection connection, string tableName, string destinationDirectory, int? partitionNumber, 
                CancellationToken cancellationToken, string predefinedSplitIdColumnName = null, Queue<long> predefinedSplitIds = null)
            {
                this.tableName = tableName;
                this.destinationDirectory = destinationDirectory;
                this.partitionNumber = partitionNumber;
                this.connection = connection;
                this.cancellationToken = cancellationToken;
                this.predefinedSplitIdColumnName = predefinedSplitIdColumnName;
                this.predefinedSplitIds = predefinedSplitIds;
            }
            /// <summary>
            /// Creates the destination directory if needed, then reads the first page and keeps
            /// reading while the last page was full and no cancellation is requested. The open zip
            /// file is flushed and closed in finally, including when a page fails or is cancelled.
            /// </summary>
            public async Task<Queue<long>> StartArchivingAsync()
            {
                Log.Info($"Archiving process is started for {tableName} table (partition = {partitionNumber?.ToString() ?? "not defined"}) into {destinationDirectory}");

                if (!Directory.Exists(destinationDirectory))
                {
                    Log.Info($"Destination directory for archival {destinationDirectory} does not exist and needs to be created");

                    try
                    {
                        Directory.CreateDirectory(destinationDirectory);
                    }
                    catch (Exception ex)
                    {
                        Log.Error($"Could not create destination directory {destinationDirectory} for archival for table {tableName} with exception {ex.ToString()}");
                        throw;
                    }
                }

                // This check runs after the directory step, so a blank table name can still leave
                // behind a newly created directory.
                if (string.IsNullOrWhiteSpace(tableName))
                {
                    throw new Exception($"Table name is null for archival and CSV file cannot be created");
                }

                try
                {
                    await ProcessFirstPageAsync(connection).ConfigureAwait(false);
                    // Example: 25,000 rows give pages of 10,000, 10,000 and 5,000, and the short
                    // last page stops the loop. With exactly 20,000 rows, a third query returns
                    // nothing, which also ends the loop.
                    while (pageRowsCount >= PageSize && !cancellationToken.IsCancellationRequested)
                    {
                        await ProcessNextPageAsync(connection).ConfigureAwait(false);
                    }
                }
                finally
                {
                    await CleanUpCurrentFileStreamWriterAsync().ConfigureAwait(false);
                }

                return actualZipSplitIds;
            }

            private async Task ProcessFirstPageAsync(SqlConnection connection)
            {
                var parameters = new List<SqlParameter>
                {
                    new SqlParameter
                    {
                        ParameterName = "@PageSize",
                        SqlDbType = SqlDbType.Int,
                        Value = PageSize,
                    }
                };
                string query;
                // A null partition number means the whole table is archived.
                if (partitionNumber != null )
                {
                    query = $@"
                        SELECT TOP(@PageSize) * FROM {QuoteIdentifier(tableName)}
                        WHERE $PARTITION.{QuoteIdentifier(string.Format(PartitionFunctionNameTemplate, tableName))}([TimeStamp]) = @PartitionNumber
                        order by [TimeStamp], [Id]
                        ";

                    parameters.Add(new SqlParameter
                    {
                        ParameterName = "@PartitionNumber",
                        SqlDbType = SqlDbType.BigInt,
                        Value = partitionNumber,
                    });
                }
                else
                {
                    query = $@"
                        SELECT TOP(@PageSize) * FROM {QuoteIdentifier(tableName)}
                        order by [TimeStamp], [Id]
                        ";
                }
                await ExecuteReaderAsync(connection, query,
                    parameters.ToArray()).ConfigureAwait(false);
            }

            /// <summary>
            /// Continues after the last row read, taking rows with a later timestamp or with the
            /// same timestamp and a larger Id. The tie-break on Id keeps rows that share a
            /// timestamp from being skipped or repeated across pages. pageIdOffset has a value here
            /// because this method only runs after a full page.
            /// </summary>
            private async Task ProcessNextPageAsync(SqlConnection connection)
            {
                var parameters = new List<SqlParameter>
                {
                    new SqlParameter
                    {
                        ParameterName = "@PageSize",
                        SqlDbType = SqlDbType.Int,
                        Value = PageSize,
                    },
                    new SqlParameter
                    {
                        ParameterName = "@TimeOffset",
                        SqlDbType = SqlDbType.DateTimeOffset,
                        Value = currentRowTimeStamp,
                    },
                    new SqlParameter
                    {
                        ParameterName = "@IdOffset",
                        SqlDbType = SqlDbType.BigInt,
                        Value = pageIdOffset.Value,
                    }
                };

                string query;

                if (partitionNumber != null)
                {
                    // The inner query narrows the rows to the partition and to timestamps from the
                    // cursor onward; the outer filter then applies the Id tie-break.
                    query = $@"
                        SELECT TOP(@PageSize) * 
                        FROM
                        (
	                        SELECT *
	                        FROM {QuoteIdentifier(tableName)}
	                        WHERE  ($PARTITION.{QuoteIdentifier(string.Format(PartitionFunctionNameTemplate, tableName))}([TimeStamp]) = @PartitionNumber)
			                        AND 
			                        ([TimeStamp] >= @TimeOffset)
                        ) as innerResult
                        where
                            ([TimeStamp] = @TimeOffset AND [Id] > @IdOffset) 
                            OR 
                            ([TimeStamp] > @TimeOffset)
                        order by [TimeStamp], [Id]
                        ";

                    parameters.Add(new SqlParameter
                    {
                        ParameterName = "@PartitionNumber",
                        SqlDbType = SqlDbType.BigInt,
                        Value = partitionNumber,
                    });
                }
                else
                {
                    query = $@"
                        SELECT TOP(@PageSize) * 
                        FROM {QuoteIdentifier(tableName)}
                        where
                            ([TimeStamp] = @TimeOffset AND [Id] > @IdOffset) 
                            OR 
                            ([TimeStamp] > @TimeOffset)
                        order by [TimeStamp], [Id]
                        ";
                }

                
                await ExecuteReaderAsync(connection, query,
                    parameters.ToArray()).ConfigureAwait(false);
            }

            /// <summary>
            /// Hides the outer static helper of the same name. It resets the page counters, then
            /// streams each row into ProcessRowAsync, stopping early on cancellation.
            /// </summary>
            private async Task ExecuteReaderAsync(SqlConnection connection, string query, params SqlParameter[] sqlParameters)
            {
                pageRowsCount = 0;
                pageIdOffset = null;

                using (var cmd = new SqlCommand(query, connection))
                {
                    if ((sqlParameters?.Length ?? 0) > 0)
                    {
                        cmd.Parameters.AddRange(sqlParameters);
                    }

                    using (var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false))
                    {
                        while (reader.Read() && !cancellationToken.IsCancellationRequested)
                        {
                            await ProcessRowAsync(reader).ConfigureAwait(false);
                        }
                    }
                }
            }

            /// <summary>
            /// Writes one row, switching to a new file first when required. The row's Id serves as
            /// the keyset cursor and, when a file is opened, as the value recorded in
            /// actualZipSplitIds.
            /// </summary>
            private async Task ProcessRowAsync(SqlDataReader reader)
            {
                currentRowTimeStamp = (DateTimeOffset)reader["TimeStamp"];
                pageIdOffset = (long)reader["Id"];

                // Check if the content size has exceeded the maximum allowed size, then create a new file
                if (!zipFileOpened || ShouldCreateNewByPredefinedIds(reader) || (predefinedSplitIds == null && CheckCurrentZipFileTooBig()))
                {
                    // A file is opened for the first row of the run, or when the split column
                    // reaches the next predefined value. A size-based split happens only when no
                    // predefined queue was passed at all; a non-null but empty queue disables size
                    // splits.
                    await FlushCurrentZipCreateNewWithTimeAsync(currentRowTimeStamp).ConfigureAwait(false);
                    actualZipSplitIds.Enqueue(pageIdOffset.Value);
                    // One predefined value is consumed per opened file, including the first, so
                    // the first queued value is used up by the file opened for the first row.
                    if (predefinedSplitIds?.Count > 0) predefinedSplitIds.Dequeue();
                }

                if (isNewFile)
                {
                    // The header is taken from this reader's schema, and the stored column types
                    // drive value conversion for the rows that follow.
                    columnsInfo = GetColumnInfos(reader);
                    var columnNames = columnsInfo.Select(x => x.ColumnName).ToArray();
                    CSVBuilder.GenerateCSVString(zipStreamWriter, columnNames);
                    isNewFile = false;
                }

                // Each column is converted according to its provider type, and the row is written
                // as one CSV line.
                var row = new string[reader.FieldCount];
                for (var i = 0; i < row.Length; i++)
                {
                    var sqlVal = reader.GetValue(i);
                    row[i] = ConvertColumnValue(i, sqlVal);
                }
                CSVBuilder.GenerateCSVString(zipStreamWriter, row);

                pageRowsCount++;
            }

            /// <summary>
            /// Maps the schema table to (name, SqlDbType) pairs in column order. A ProviderType
            /// that cannot be read falls back to Variant, which ConvertColumnValue writes with
            /// ToString.
            /// </summary>
            private (string ColumnName, SqlDbType SqlType)[] GetColumnInfos(IDataReader reader)
            {
                var columnInfos = new List<(string, SqlDbType)>();
                var dataRows = reader?.GetSchemaTable()?.Rows;
                if (dataRows != null)
                {
                    foreach (DataRow dataRow in dataRows)
                    {
                        var colName = (string)dataRow["ColumnName"];
                        SqlDbType sqlType;
                        try
                        {
                            sqlType = (SqlDbType)(int)dataRow["ProviderType"];
                        }
                        catch (Exception ex)
                        {
                            Log.Error($"Failed to determine ProviderType for {colName} column", ex);
                            sqlType = SqlDbType.Variant;
                        }

                        columnInfos.Add((ColumnName: colName, SqlType: sqlType));
                    }
                }
                return columnInfos.ToArray();
            }

            /// <summary>
            /// Closes any open file, then creates &lt;table&gt;_&lt;yyyyMMdd_HHmmss of the first
            /// row&gt;.zip, or a suffixed name if that is taken. The archive holds one CSV entry
            /// with the same base name, written with the fastest compression.
            /// </summary>
            private async Task FlushCurrentZipCreateNewWithTimeAsync(DateTimeOffset firstRecordTime)
            {
                await CleanUpCurrentFileStreamWriterAsync().ConfigureAwait(false);

                var fileNameNoExtensionBase = tableName + "_" + firstRecordTime.ToString(@"yyyyMMdd_HHmmss");
                var (fileNameNoExtension, fileFullPath) = GetNotExistedFileName(destinationDirectory, fileNameNoExtensionBase, "zip");
                var zipFileName = $"{fileNameNoExtension}.zip";
                try
                {
                    zipFile = ZipFile.Open(fileFullPath, ZipArchiveMode.Create);
                    Log.Debug($"Archive file is created: {fileFullPath}");
                    var csvFileName = $"{fileNameNoExtension}.csv";
                    var zipEntry = zipFile.CreateEntry(csvFileName, CompressionLevel.Fastest);
                    zipStream = zipEntry.Open();
                    zipStreamWriter = new StreamWriter(zipStream);
                }
                catch (Exception ex)
                {
                    Log.Error($"Failed to create new zip file with name = {zipFileName}", ex);
                    throw;
                }

                isNewFile = true;
                zipFileOpened = true;
            }
            /// <summary>
            /// Flushes the writer so buffered text reaches the entry, then disposes the archive.
            /// When no file is open it does nothing, so a second call has no effect.
            /// </summary>
            private async Task CleanUpCurrentFileStreamWriterAsync()
            {
                if (zipFileOpened)
                {
                    await zipStreamWriter.FlushAsync().ConfigureAwait(false);
                    zipStreamWriter = null;
                    zipStream = null;
                    zipFile.Dispose();
                    zipFile = null;
                    zipFileOpened = false;
                }
            }

            private bool CheckCurrentZipFileTooBig()
            {
                return zipStream.Position >= UncompressedContentMaxSizeBytes;
            }

            /// <summary>
            /// Tries the base name, then base_01 to base_99, and returns the first path that does
            /// not exist. If all of them exist, the base_99 path is returned.
            /// </summary>
            private (string FileName, string FullPath) GetNotExistedFileName(string destinationDirectory, string fileNameNoExtensionBase, string extentionToCheck)
            {
                var newFileName = fileNameNoExtensionBase;
                var fullPath = Path.Combine(destinationDirectory, $"{fileNameNoExtensionBase}.{extentionToCheck}");

                for (var i = 1; File.Exists(fullPath) && i <= MaxFilesWithSameName; i++)
                {
                    newFileName = $"{fileNameNoExtensionBase}_{i.ToString().PadLeft(2, '0')}";
                    fullPath = Path.Combine(destinationDirectory, $"{newFileName}.{extentionToCheck}");
                }
                return (FileName: newFileName, FullPath: fullPath);
            }

            /// <summary>
            /// Null and DBNull become an empty string. Date and time types go through the
            /// ToStringISO extension, and any other value uses its ToString.
            /// </summary>
            private string ConvertColumnValue(int colunIndex, object sqlVal)
            {
                string resultInString = null;
                if (sqlVal != null && sqlVal != DBNull.Value)
                {
                    switch (columnsInfo[colunIndex].SqlType)
                    {
                        case SqlDbType.DateTime:
                        case SqlDbType.DateTime2:
                            resultInString = ((DateTime)sqlVal).ToStringISO();
                            break;
                        case SqlDbType.DateTimeOffset:
                            resultInString = ((DateTimeOffset)sqlVal).ToStringISO();
                            break;
                        default:
                            resultInString = sqlVal.ToString();
                            break;
                    }
                }

                return resultInString ?? string.Empty;
            }

            /// <summary>
            /// True when the current row's split column has reached the front predefined value; for
            /// example, with 5000 at the front, any value of 5000 or more. A missing column, or a
            /// value that is not a long, is logged as a warning and gives false.
            /// </summary>
            private bool ShouldCreateNewByPredefinedIds(SqlDataReader reader)
            {
                if (string.IsNullOrWhiteSpace(predefinedSplitIdColumnName) ||
                    predefinedSplitIds == null ||
                    predefinedSplitIds.Count == 0)
                {
                    return false;
                }

                try
                {
                    var currentRecordId = (long)reader[predefinedSplitIdColumnName];
                    return predefinedSplitIds.Peek() <= currentRecordId;
                }
                catch (Exception ex)
                {
                    Log.Warn($"Column '{predefinedSplitIdColumnName}' does not exist in table {tableName}. Cannot evaluate archive predefined splits.", ex);
                    return false;
                }
            }
        }
    }
}
