using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Dratavo.IoT.NetStandardCommon.Databases;
using Dratavo.IoT.NetStandardCommon.Extensions;

// ReSharper disable once CheckNamespace
namespace Dratavo.IoT.NetStandardCommon.Archival
{
    #region ArchivalUtilities

    /// <summary>
    /// Wrapper class to archive database data into CSV data files.
    /// </summary>
    public class ArchivalUtilities : IArchivalUtilities
    {
        // Internal lib log
        // ReSharper disable once InconsistentNaming
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType);

        private const int NewBoundaryTimeOffsetSec = 10;
        private const int PartitionsToKeep = 5;
        private const int PartitionsCountForEmergencyKillSwitch = 15;

        public async Task<ArchivalStatusCode> TryArchiveSqlDataToCsvForSingleTablePartitionedAsync(SqlConnection connection, bool archivePartition, double maxAllowableSizeGb,
            TimeSpan? maxDataAge, string destinationDirectory, string tableName, CancellationToken cancellationToken)
        {
            // The single-table form is the multi-table form with no child table. The child
            // arguments stay null, and every child step is skipped.
            return await TryArchiveSqlDataToCsvForMultipleTablesPartitionedAsync(connection, archivePartition, maxAllowableSizeGb, maxDataAge,
                destinationDirectory, tableName, null, null, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Archives database data (by partition) into csv files.
        /// </summary>
        /// <param name="connection">SQL connection</param>
        /// <param name="archivePartition">Specify whether partitions are to be archived</param>
        /// <param name="maxAllowableSizeGb">Max allowed to hold db size (parition will be created if limit will be reached)</param>
        /// <param name="maxDataAge">If specified, all records must be no older than specified age in order to stay at db (parition will be created if limit will be reached)</param>
        /// <param name="destinationDirectory">Destination directory for archives</param>
        /// <param name="tableName">Main table name, where data collected (and partitioned)</param>
        /// <param name="childTableName">Child table name (has the same partitioning schema as the parent table)</param>
        /// <param name="childArchiveIdColumn">Child table column name, that corresponds to a unique record ID on a main table; necessary to match records of both tables, for archiving</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns></returns>
        public async Task<ArchivalStatusCode> TryArchiveSqlDataToCsvForMultipleTablesPartitionedAsync(SqlConnection connection, bool archivePartition, double maxAllowableSizeGb,
            TimeSpan? maxDataAge, string destinationDirectory, string tableName, string childTableName, string childArchiveIdColumn,
            CancellationToken cancellationToken)
        {
            var sw = Stopwatch.StartNew();
            Log.Debug($"Start to archive for partitioned table={tableName}, childTable={childTableName}, childTableIdColumn={childArchiveIdColumn}");
            var hasChildTable = !string.IsNullOrEmpty(childTableName);

            var (partitions, childPartitions) = await CreatePartitionsIfNeededAsync(connection, maxAllowableSizeGb, maxDataAge, tableName, cancellationToken, childTableName)
                .ConfigureAwait(false);
            // A mismatch is only logged. Processing continues, pairing partitions by their order
            // in each table.
            if (hasChildTable && partitions.Count != childPartitions.Count)
            {
                Log.Warn($"Partition count mismatch after partitioning of table {tableName} ({partitions.Count}) and {childTableName} ({childPartitions.Count})");
            }

            // Cancellation is checked after partitioning so that no archive or truncate starts on
            // a cancelled run.
            if (cancellationToken.IsCancellationRequested)
            {
                return ArchivalStatusCode.OperationCancelled;
            }

            var partitionCount = partitions.Count;
            // Partitions are removed oldest first, one per pass, until only PartitionsToKeep
            // remain. The list is reread after each truncation, so the count always reflects the
            // database rather than a local decrement.
            while (partitionCount > PartitionsToKeep && !cancellationToken.IsCancellationRequested)
            {
                // The lowest partition number is the oldest time range.
                var partitionToArchive = partitions.OrderBy(x => x.PartitionNumber).First();
                // The child partition is picked by its own lowest number, so parent and child must
                // keep matching partition schemes for the two to line up.
                var childPartitionToArchive = childPartitions?.OrderBy(x => x.PartitionNumber).FirstOrDefault();

                Log.Info($"Table {tableName} holds {partitionCount} partitions, which is more than {PartitionsToKeep} allowed to hold");

                // Truncation happens whether or not archiving is enabled. With archivePartition
                // false, the oldest data is dropped without a CSV copy.
                if (archivePartition)
                {
                    Log.Info($"Oldest partition {partitionToArchive.PartitionNumber} will be archived");
                    // If archiving throws, the exception leaves this method before the truncate,
                    // so data is never truncated after a failed export.
                    await ArchivePartitionAsync(partitionToArchive, connection, tableName, destinationDirectory, cancellationToken,
                        childPartitionToArchive, childTableName, childArchiveIdColumn).ConfigureAwait(false);
                }
                else
                {
                    Log.Debug($"Partitions archiving is not enabled");
                }

                Log.Info($"Oldest partition {partitionToArchive.PartitionNumber} will be truncated");
                await TruncatePartitionAsync(partitionToArchive, connection, tableName, childPartitionToArchive, childTableName).ConfigureAwait(false);

                partitions = await SqlSlidingWindowHelper.GetSlidingWindowInfoAsync(connection, tableName).ConfigureAwait(false);
                LogPartitionsState(tableName, partitions);
                // A truncation that removes nothing, e.g. without a boundary value, ends the loop.
                if (partitions.Count >= partitionCount)
                {
                    break;
                }
                partitionCount = partitions.Count; // Can't use childPartitions.Count, because can be null, and can't use childPartitions!.Count, because can't predict childPartitions are not-null

                // ReSharper disable once InvertIf
                if (hasChildTable)
                {
                    childPartitions = await SqlSlidingWindowHelper.GetSlidingWindowInfoAsync(connection, childTableName).ConfigureAwait(false);
                    LogPartitionsState(childTableName, childPartitions);
                    if (partitions.Count != childPartitions.Count)
                    {
                        Log.Warn($"Partition count mismatch after truncation of table {tableName} ({partitions.Count}) and {childTableName} ({childPartitions.Count})");
                    }
                }
            }

            // A loop that stopped early because of cancellation reports OperationCancelled even
            // though some partitions may already have been truncated.
            var result = cancellationToken.IsCancellationRequested ? ArchivalStatusCode.OperationCancelled : ArchivalStatusCode.Success;
            Log.Debug($"To check and archive logs it took {sw.ElapsedMilliseconds} ms, result code: {result}");
            return result;
        }

        private async Task<(List<SqlSlidingWindowPartitionInfo> Partitions, List<SqlSlidingWindowPartitionInfo> ChildPartitions)> CreatePartitionsIfNeededAsync(
            SqlConnection connection, double maxAllowableSizeGb, TimeSpan? maxDataAge, string tableName, CancellationToken cancellationToken,
            string childTableName = null)
        {
            var partitions = await SqlSlidingWindowHelper.GetSlidingWindowInfoAsync(connection, tableName).ConfigureAwait(false);
            LogPartitionsState(tableName, partitions);
            List<SqlSlidingWindowPartitionInfo> childPartitions = null;
            if (!string.IsNullOrEmpty(childTableName))
            {
                childPartitions = await SqlSlidingWindowHelper.GetSlidingWindowInfoAsync(connection, childTableName).ConfigureAwait(false);
                LogPartitionsState(childTableName, childPartitions);
            }

            if (maxDataAge == null)
            {
                Log.Debug($"Max age time is not defined for table {tableName}, time-based partition slicing will be skipped");
            }

            var createdParittionsCount = 0;

            bool needNewPartition;
            do
            {
                // Emergency termination
                if (partitions.Count >= PartitionsCountForEmergencyKillSwitch || createdParittionsCount >= PartitionsCountForEmergencyKillSwitch)
                {
                    // If something happens that causes the operator to severely misbehave, we have to stop it to prevent crazy server load
                    Log.Fatal($"Logs truncation logic behave with anomalies: it is existed too much database partitions. On this iteration it was created {createdParittionsCount} partitisions");
                    break;
                }

                needNewPartition = false;

                // Only the newest PartitionsToKeep partitions count toward the size limit, because
                // anything older is archived and truncated by the caller. For example, partitions
                // of 300, 250, 200, 150, 100 and 900 MB, newest first, sum to 1000 MB for the
                // newest five, and the 900 MB partition is ignored.
                var b1 = partitions.OrderByDescending(x => x.PartitionNumber).Take(PartitionsToKeep).Sum(x => x.SpaceUsedMb);
                // The child table's newest partitions are added into the same total, so the limit
                // covers parent and child together. With no child table this adds 0.
                var b2 = childPartitions?.OrderByDescending(x => x.PartitionNumber).Take(PartitionsToKeep).Sum(x => x.SpaceUsedMb) ?? 0;
                var resultSpaceUsedMb = b1 + b2;

                // For example, 1000 MB / 1024 gives about 0.98 GB, which is compared with
                // maxAllowableSizeGb.
                var spaceUsedGb = resultSpaceUsedMb / 1024D;
                if (spaceUsedGb > maxAllowableSizeGb)
                {
                    Log.Debug($"Size of the allowed partitions (of a table {tableName}) is {spaceUsedGb} GB, which is bigger than {maxAllowableSizeGb} GB. New partition will be created.");
                    needNewPartition = true;
                }
                else
                {
                    // First() throws if the table reports no partitions, so a partitioned table is
                    // assumed to have at least one.
                    var a1 = partitions.OrderByDescending(x => x.PartitionNumber).First().SpaceUsedMb;
                    var a2 = (childPartitions?.OrderByDescending(x => x.PartitionNumber).First().SpaceUsedMb) ?? 0;
                    var sizeOfYoungestPartitionAllowedGb = (a1 + a2) / 1024D;

                    // Each of the kept partitions is allowed an equal share of the total limit.
                    // For example, 10 GB / 5 gives 2 GB, so an active partition of 2.1 GB triggers
                    // a new boundary.
                    var maxPartitionSizeGb = maxAllowableSizeGb / PartitionsToKeep;
                    if (sizeOfYoungestPartitionAllowedGb > maxPartitionSizeGb)
                    {
                        Log.Debug($"Size of the active partition (of a table {tableName}) is {sizeOfYoungestPartitionAllowedGb} GB, which is bigger than max partition size {maxPartitionSizeGb} Gb. New partition will be created.");
                        needNewPartition = true;
                    }
                }

                // The age check runs only when no size rule has already asked for a split, so at
                // most one partition is added per loop pass.
                if (maxDataAge != null && !needNewPartition)
                {
                    // Only the youngest row of the oldest kept partition is checked. Once even
                    // that row is older than maxDataAge, the whole partition has expired, and a
                    // new boundary pushes it out of the kept window.
                    var youngestRecordDate = await GetYoungestRecordAgeOfOldestAllowedPartitionAsync(partitions, connection, tableName).ConfigureAwait(false);
                    // A null date, for example from an empty partition, never triggers a split.
                    if (youngestRecordDate != null)
                    {
                        var age = DateTimeOffset.UtcNow - youngestRecordDate.Value;
                        if (age > maxDataAge)
                        {
                            Log.Debug($"Age of the youngest record of the oldest allowed partition is {age} ({youngestRecordDate}). Allowed max age is {maxDataAge.Value}. New partition will be created.");
                            needNewPartition = true;
                        }
                    }
                }

                if (needNewPartition)
                {
                    createdParittionsCount++;
                    // A failure while adding a partition is logged inside AddPartitionAsync and
                    // not rethrown, so the loop rereads the partitions and the kill switch bounds
                    // any retries.
                    await AddPartitionAsync(connection, tableName, childTableName, partitions).ConfigureAwait(false);

                    // Partitions are reread after every split because the sizes and numbers of
                    // existing partitions change once a new boundary is added.
                    partitions = await SqlSlidingWindowHelper.GetSlidingWindowInfoAsync(connection, tableName).ConfigureAwait(false);
                    LogPartitionsState(tableName, partitions);
                    if (!string.IsNullOrEmpty(childTableName))
                    {
                        childPartitions = await SqlSlidingWindowHelper.GetSlidingWindowInfoAsync(connection, childTableName).ConfigureAwait(false);
                        LogPartitionsState(childTableName, childPartitions);
                    }
                }
            } while (needNewPartition && !cancellationToken.IsCancellationRequested);

            return (partitions, childPartitions);
        }

        /// <summary>
        /// Archives database data (by rows) into csv files.
        /// </summary>
        /// <param name="connectionString">Database connection</param>
        /// <param name="maxAllowableSizeGB">Max allowed to hold db size</param>
        /// <param name="destinationDirectory">Destination directory for archives</param>
        /// <param name="tableName">Table identifier</param>
        /// <param name="timeValue">No previous partitions flag</param>
        /// <returns></returns>
        public (ArchivalStatusCode, int, int) TryArchiveSqlDataToCsvForSingleTable(string connectionString, double maxAllowableSizeGB, string destinationDirectory, string tableName, int timeValue)
        {
            if (!TryCreateFileName(destinationDirectory, tableName, null, out var fileName, out var childFileName))
            {
                return (ArchivalStatusCode.InvalidFilePathForArchival, 0, 0);
            }

            // Calculate targetRowCount in parent table
            var stopWatch = Stopwatch.StartNew();
            var (targetRowCount, totalRowCount, currentSizeGB) = GetRowsToBeArchivedDeletedForSingleTable(connectionString, tableName, maxAllowableSizeGB, timeValue);

            // Zero rows means neither size nor age requires archiving, so no file is written.
            if (targetRowCount == 0)
            {
                return (ArchivalStatusCode.ArchivalNotRequired, 0, 0);
            }

            Log.Info($"Will keep {(totalRowCount - targetRowCount)} rows out of {totalRowCount} (archiving {targetRowCount}) for {tableName}");
            
            var archiveStatusCode = SQLHelper.ArchiveDatabase(connectionString, targetRowCount, fileName, tableName, null, null);
            if (archiveStatusCode == ArchivalStatusCode.Success)
            {
                Log.Info($"Data archival for {tableName}  completed in {stopWatch.ElapsedMilliseconds} to {fileName}");
            }
            else
            {
                Log.Error($"Could not complete archival for {tableName} with error {archiveStatusCode.ToString()}");
            }

            return (archiveStatusCode, (totalRowCount - targetRowCount), targetRowCount);
        }

        /// <summary>
        /// Archives database data (by rows) into CSV files for multiple tables.
        /// </summary>
        /// <param name="connectionString">Database connection string</param>
        /// <param name="maxAllowableSizeGB">Maximum allowable size in GB</param>
        /// <param name="destinationDirectory">Destination directory for archives</param>
        /// <param name="tableName">Main table identifier</param>
        /// <param name="timeValue">No previous partitions flag</param>
        /// <param name="batchArchiveSize">Batch size for archiving</param>
        /// <param name="childTableName">Child table identifier</param>
        /// <returns></returns>
        public (ArchivalStatusCode, int, int) TryArchiveSqlDataToCsvForMultipleTables(string connectionString, double maxAllowableSizeGB, string destinationDirectory, string tableName, int timeValue, int batchArchiveSize = -1,
            string childTableName = null)
        {
            if (!TryCreateFileName(destinationDirectory, tableName, childTableName, out var fileName, out var childFileName))
            {
                return (ArchivalStatusCode.InvalidFilePathForArchival, 0, 0);
            }

            // Calculate targetRowCount in parent table
            var (targetRowCount, totalRowCount, currentSizeGB) = GetRowsToBeArchivedDeletedForMultipleTable(connectionString, tableName, maxAllowableSizeGB, batchArchiveSize, childTableName, timeValue);

            if (targetRowCount == 0)
            {
                return (ArchivalStatusCode.ArchivalNotRequired, 0, 0);
            }

            Log.Info($"Will keep {(totalRowCount - targetRowCount)} rows out of {totalRowCount} (archiving {targetRowCount}) for {tableName} and {childTableName}");
            var stopWatch = Stopwatch.StartNew();
            var archiveStatusCode = SQLHelper.ArchiveDatabase(connectionString, targetRowCount, fileName, tableName, childTableName, childFileName);
            if (archiveStatusCode == ArchivalStatusCode.Success)
            {
                Log.Info($"Data archival in batch for {tableName} and {childTableName} completed in {stopWatch.ElapsedMilliseconds} to fileName {fileName} and {childFileName}");
            }
            else
            {
                Log.Error($"Could not complete archival for {tableName} and {childTableName} with error {archiveStatusCode.ToString()}");
            }

            return (archiveStatusCode, (totalRowCount - targetRowCount), targetRowCount);
        }

        /// <summary>
        /// Generate csv file to dump data of SQL data reader.
        /// </summary>
        /// <param name="reader">SQL data reader object</param>
        /// <param name="dataName">Name of the file to be created for archive</param>
        /// <returns></returns>
        public ArchivalStatusCode DumpSqlDataReaderToCSVFile(SqlDataReader reader, string dataName)
        {
            var destinationDirectory = LocalSettings.Paths.GetPathForArchive(dataName);
            if (!TryCreateFileName(destinationDirectory, dataName, null, out var filename, out _))
            {
                return ArchivalStatusCode.InvalidFilePathForArchival;
            }

            // The file's existence is checked before it is opened for appending, because
            // AppendText creates it. The header is written only for a new file, so repeated dumps
            // on the same day add only rows.
            var isFileExist = File.Exists(filename);
            var colNames = SQLHelper.GetColumnNames(reader).ToArray();
            var noOfCols = colNames.Length;
            var strBuilder = new StringBuilder();
            try
            {
                var colVals = new string[noOfCols];
                using (var archiveStreamWriter = File.AppendText(filename))
                {
                    // if file does not exist insert header
                    if (!isFileExist)
                    {
                        strBuilder.Clear();
                        CSVBuilder.GenerateCSVString(strBuilder, colNames);
                        archiveStreamWriter.WriteLine(strBuilder.ToString());
                    }

                    // save data
                    if (reader.HasRows)
                    {
                        while ((reader.Read()))
                        {
                            strBuilder.Clear();
                            for (var colNumber = 0; colNumber < noOfCols; colNumber++)
                            {
                                // Each value is written through ToString. A database null becomes
                                // the text of DBNull, not a missing value.
                                colVals[colNumber] = reader.GetValue(colNumber)?.ToString();
                            }

                            CSVBuilder.GenerateCSVString(strBuilder, colVals);
                            archiveStreamWriter.WriteLine(strBuilder.ToString());
                        }
                    }
                }
            }
            catch (IOException ex)
            {
                Log.Error($"Exception while archiving data with IO exception {ex}");
                // These specific IO error codes are reported as DiskSpaceExceeded. Any other
                // IOException becomes GenericIOError.
                if (ex.HResult == -2147024857 || ex.HResult == -2147024784)
                {
                    return ArchivalStatusCode.DiskSpaceExceeded;
                }
                return ArchivalStatusCode.GenericIOError;
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Error($"Exception while archiving data with unauthorized exception {ex}");
                return ArchivalStatusCode.UserPermissionError;
            }
            catch (ArgumentException ex)
            {
                Log.Error($"Exception while archiving data with argument exception {ex}");
                return ArchivalStatusCode.InvalidFilePathForArchival;
            }

            return ArchivalStatusCode.Success;
        }

        /// <summary>
        /// Get count of rows to be archived/deleted in a table and the current size of the same.
        /// </summary>
        /// <param name="connectionString">Database connection string</param>
        /// <param name="tableName">Table name</param>
        /// <param name="maxAllowableSizeGB">Maximum allowable size in GB</param>
        /// <param name="timeValue">No previous partitions flag</param>
        /// <returns>Target row count, total row count, and current size in GB</returns>
        public (int, int, double) GetRowsToBeArchivedDeletedForSingleTable(string connectionString, string tableName, double maxAllowableSizeGB, int timeValue = 0)
        {
            var (totalRowCount, spaceUsedMb, rowsToBeArchivedBasedOnTime) = GetTableStatistics(connectionString, tableName, false, timeValue);
            var currentSizeGB = spaceUsedMb;

            var targetRowCount = 0;
            // The size rule takes precedence. The time rule alone applies only while the table is
            // under the limit.
            if (currentSizeGB >= maxAllowableSizeGB)
            {
                Log.Info($"data collection for {tableName}  max limit '{maxAllowableSizeGB} GB' reached");
                targetRowCount = GetTargetRowCountForArchival(maxAllowableSizeGB, currentSizeGB, totalRowCount, rowsToBeArchivedBasedOnTime);
            }
            else if (rowsToBeArchivedBasedOnTime > 0)
            {
                Log.Info($"{tableName} data collection contains {rowsToBeArchivedBasedOnTime} rows older than {timeValue} days");
                targetRowCount = rowsToBeArchivedBasedOnTime;
            }

            return (targetRowCount, totalRowCount, currentSizeGB);
        }

        // ReSharper disable once TooManyArguments
        /// <summary>
        /// Get count of rows to be archived/deleted for multiple tables and the current combined size of the tables.
        /// </summary>
        /// <param name="connectionString">Database connection string</param>
        /// <param name="tableName">Main table identifier</param>
        /// <param name="maxAllowableSizeGB">Maximum allowable size in GB</param>
        /// <param name="batchArchiveSize">Batch size for archiving</param>
        /// <param name="childTableName">Child table identifier</param>
        /// <param name="timeValue">No previous partitions flag</param>
        /// <returns></returns>
        // ReSharper disable once TooManyArguments
        public (int, int, double) GetRowsToBeArchivedDeletedForMultipleTable(string connectionString, string tableName, double maxAllowableSizeGB, int batchArchiveSize,
            string childTableName, int timeValue = 0)
        {
            var (parentTableCount, parentTableDataSizeInMb, archivalRowsInParentTable) = GetTableStatistics(connectionString, tableName, false, timeValue);

            var (childTableCount, childTableDataSizeInMb, archivalRowsInChildTable) = GetTableStatistics(connectionString, childTableName, true, timeValue);

            var targetRowCount = 0;
            var currentSizeGB = parentTableDataSizeInMb + childTableDataSizeInMb;
            if (currentSizeGB >= maxAllowableSizeGB)
            {
                Log.Info($"{tableName} and {childTableName} is of {currentSizeGB} GB, exceeding than max size {maxAllowableSizeGB}. Need to truncate/archive the next {batchArchiveSize} rows");
                targetRowCount = GetTargetRowCountForArchivalBasedOnBatchSize(parentTableCount, archivalRowsInParentTable, batchArchiveSize);
            }
            else if (archivalRowsInParentTable > 0)
            {
                Log.Info($"{tableName}and {childTableName} contains {archivalRowsInParentTable} rows older than {timeValue} days");
                targetRowCount = archivalRowsInParentTable;
            }
            // The third value returned is the parent table's size only, not the combined size
            // compared above.
            return (targetRowCount, parentTableCount, parentTableDataSizeInMb);
        }

        public async Task<bool> TruncateLogsTableAsync(string connectionString, int rowsToDelete)
        {
            try
            {
                // Any failure is logged and reported as false instead of thrown.
                await SQLHelper.TruncateLogsTableAsync(connectionString, rowsToDelete).ConfigureAwait(false);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Logs truncation failed", ex);
                return false;
            }
        }

        public async Task TruncateWholeLogsTableAsync(string connectionString)
        {
            await SQLHelper.TruncateWholeLogsTableAsync(connectionString).ConfigureAwait(false);
        }

        /// <summary>
        /// Delete archived files as per provided convention and time-stamp.
        /// Increasing the filename chars may impact performance so kept as low as possible.
        /// Verification of filename format as per convention not required as always generated by the tool.
        /// </summary>
        /// <param name="deleteArchives">delete archives feature flag</param>
        /// <param name="daysConvertedFromTimeUnit">time unit in days converted from other time unit value(for ex 3 for 3 months, 5 for 5 months for days time unit)</param>
        /// <param name="deleteArchivesTimeValue">value fetched from logging.xml config from corresponding time unit tag</param>
        /// <param name="deleteArchivesTimeUnit">time unit fetched from logging.xml config such as bydate/bymonth</param>
        /// <param name="destinationDirectory">directory path relative to the application folder</param>
        /// <returns></returns>
        public bool DeleteArchivedFiles(bool deleteArchives, int daysConvertedFromTimeUnit, int deleteArchivesTimeValue, string deleteArchivesTimeUnit, string destinationDirectory)
        {
            try
            {
                // When the feature is off or the folder is absent, there is nothing to delete, and
                // both cases count as success.
                if (!deleteArchives)
                {
                    return true;
                }
                if (!Directory.Exists(destinationDirectory))
                {
                    return true;
                }

                Log.Info($"Checking list of archived files to be deleted in {destinationDirectory} older than {deleteArchivesTimeValue} {deleteArchivesTimeUnit}");
                var directoryInfo = new DirectoryInfo(destinationDirectory);

                foreach (var zippedFile in directoryInfo.GetFiles("*.zip",SearchOption.TopDirectoryOnly))
                {
                    // Only whole UTC dates are compared. Time of day is dropped on both sides.
                    var dateNow = DateTimeOffset.UtcNow.Date;
                    var fileCreationDate = zippedFile.CreationTimeUtc.Date;
                    // Subtracting one extra day from the creation date makes the difference one
                    // day larger than the calendar gap. For example, a file created yesterday
                    // gives 2.
                    var timeDiffInDays = dateNow.Subtract(fileCreationDate.AddDays(-1)).Days;
                    // This is integer division, so partial units round down. For example, with 30
                    // days per unit and a value of 3, 92 days gives 3 and the file is deleted,
                    // while 89 days gives 2 and it is kept.
                    if(timeDiffInDays/daysConvertedFromTimeUnit>=deleteArchivesTimeValue)
                    {
                        Log.Info($"Deleting zipped files {zippedFile.FullName} created on {zippedFile.CreationTimeUtc}");
                        File.Delete(zippedFile.FullName);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Error($"Error in deleting archived files {ex}");
                return false;
            }
        }

        /// <summary>
        /// Compress archived files as per the convention and time-stamp and replace the directory csv with zip file.
        /// Increasing the filename chars may impact performance so kept as low as possible.
        /// Verification of filename format as per convention not required as always generated by the tool.
        /// </summary>
        /// <param name="destinationDirectory">directory path relative to the application folder</param>
        /// <param name="archiveAllCsvs">CSV archival flag</param>
        /// <returns></returns>
        public bool CompressOlderArchivedFiles(string destinationDirectory, bool archiveAllCsvs = false)
        {
            try
            {
                var zipExtension = ".zip";

                if (!Directory.Exists(destinationDirectory))
                {
                    return true;
                }

                Log.Info($"Checking list of archived files to be compressed in {destinationDirectory}");
                var directoryInfo = new DirectoryInfo(destinationDirectory);

                // Unless archiveAllCsvs is set, files created today are left alone, because
                // today's CSV may still be appended to.
                var csvInDirectory = directoryInfo.GetFiles("*.csv", SearchOption.TopDirectoryOnly).AsEnumerable();
                if (!archiveAllCsvs)
                {
                    csvInDirectory = csvInDirectory.Where(x =>
                    {
                        var dateNow = DateTimeOffset.UtcNow.Date;
                        return dateNow.Subtract(x.CreationTimeUtc.Date).Days >= 1;
                    });
                }
                foreach (var csvFile in csvInDirectory)
                {
                    var fileName = csvFile.FullName;
                    // The archive name is cut at the last dot in the full path. For example,
                    // "2024-01-05Logs.csv" becomes "2024-01-05Logs.zip".
                    var endOfCurrentFilename = fileName.LastIndexOf(".", StringComparison.Ordinal);
                    var archiveName = fileName.Substring(0, endOfCurrentFilename) + zipExtension;
                    // An existing zip of the same name is replaced, not appended to, because the
                    // Create mode needs a new file.
                    if (File.Exists(archiveName))
                    {
                        File.Delete(archiveName);
                    }

                    using (var archive = ZipFile.Open(archiveName, ZipArchiveMode.Create))
                    {
                        archive.CreateEntryFromFile(csvFile.FullName, csvFile.Name);
                    }

                    // The CSV is deleted only after its zip has been written and closed, so a
                    // failure leaves the original CSV in place.
                    File.Delete(csvFile.FullName);
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Error($"Error in compressing archived files {ex}");
                return false;
            }
        }

        /// <summary>
        /// Get count of rows as per size ratio.
        /// </summary>
        /// <param name="maxSize">Max size in KB</param>
        /// <param name="currentSizeGB">Current size in KB</param>
        /// <param name="totalRowCount">Total no of rows in the table</param>
        /// <param name="rowsToBeArchivedBasedOnTime">No of rows to be archived based on time constraint</param>
        /// <returns>Rows to be archived</returns>
        private int GetTargetRowCountForArchival(double maxSize, double currentSizeGB, int totalRowCount, int rowsToBeArchivedBasedOnTime)
        {
            // The share of rows to keep follows the size ratio. For example, a 10 GB limit at 12.5
            // GB is 0.8, so 1000 rows keep 800 and archive 200, unless more than 200 are already
            // past the time limit.
            double sizeRatioOfTable = maxSize / currentSizeGB;
            var recordsAfterDeletion = Convert.ToInt32(totalRowCount * sizeRatioOfTable);
            return Math.Max(totalRowCount - recordsAfterDeletion, rowsToBeArchivedBasedOnTime);
        }

        /// <summary>
        /// Get count of rows as per size ratio and batch size constraint
        /// </summary>
        /// <param name="totalRowCount">Total number of rows in parent table</param>
        /// <param name="rowsToBeArchivedBasedOnTime">Number of rows to be archived based on time constraint</param>
        /// <param name="batchArchiveSize">Batch size</param>
        /// <returns></returns>
        private int GetTargetRowCountForArchivalBasedOnBatchSize(int totalRowCount, int rowsToBeArchivedBasedOnTime, int batchArchiveSize)
        {
            // The batch rule archives everything except batchArchiveSize rows, or more if the time
            // rule asks for more. For example, 1000 rows with a batch size of 300 archive 700.
            // With the default of -1, this is 1001.
            var rowsToBeArchivedBasedOnBatchConstraint = Math.Max(totalRowCount - batchArchiveSize, rowsToBeArchivedBasedOnTime);
            return rowsToBeArchivedBasedOnBatchConstraint;
        }

        /// <summary>
        /// Get file name for data to be archived and dumped.
        /// </summary>
        /// <param name="destinationDirectory">Directory to create file</param>
        /// <param name="tableName">Table identifier</param>
        /// <param name="childTableName">Child table identifier</param>
        /// <param name="fileName">Generated file name</param>
        /// <param name="childFileName">Generated child table file name</param>
        /// <returns></returns>
        private bool TryCreateFileName(string destinationDirectory, string tableName, string childTableName, out string fileName, out string childFileName)
        {
            fileName = null;
            childFileName = null;

            // Ensure folder exist
            if (!Directory.Exists(destinationDirectory))
            {
                Log.Info("Destination directory for archival " + destinationDirectory + " does not exist and needs to be created");
                try
                {
                    Directory.CreateDirectory(destinationDirectory);
                }
                catch (Exception ex)
                {
                    Log.Error($"Could not create destination directory {destinationDirectory} for archival for table {tableName} {childTableName} with exception {ex}");
                    return false;
                }
            }

            // A blank table name leaves fileName null and returns false, even after the directory
            // has been created.
            if (string.IsNullOrWhiteSpace(tableName))
            {
                Log.Debug("Table name is null for archival and CSV file cannot be created");
                return false;
            }
            // The UTC date comes first in the file name, so each table gets one CSV per day, and
            // later runs on the same day append to it.
            var narrative = DateTimeOffset.UtcNow.ToString("yyyy-MM-dd") + tableName + ".csv";
            fileName = Path.Combine(destinationDirectory, narrative);
            if (!string.IsNullOrWhiteSpace(childTableName))
            {
                narrative = DateTimeOffset.UtcNow.ToString("yyyy-MM-dd") + childTableName + ".csv";
                childFileName = Path.Combine(destinationDirectory, narrative);
            }
            return true;
        }

        /// <summary>
        /// Get count of rows in a table as well as the size of table.
        /// </summary>
        /// <param name="connectionString">Database connection</param>
        /// <param name="tableName">Table name</param>
        /// <param name="isChildTable">Boolean to identify whether table is child table or not</param>
        /// <param name="timeValue">No previous partitions flag</param>
        /// <returns></returns>
        private (int, double, int) GetTableStatistics(string connectionString, string tableName, bool isChildTable, int timeValue = 0)
        {
            var tableStats = SQLHelper.GetTableSizeGb(connectionString, tableName);
            var archivalCount = 0;
            // Time-based counts are taken only for parent tables and only when timeValue is
            // non-zero. Otherwise they are 0.
            if (!isChildTable && timeValue != 0)
            {
                archivalCount = SQLHelper.GetCountOfRowsBasedOnTimeStamp(connectionString, tableName, timeValue);
            }

            // The size is divided by 1024 twice. For example, 2,097,152 KB gives 2.0. That figure
            // is compared directly with the GB limits in the callers.
            var totalConsumedSpaceInMb = tableStats.datatSizeKb / 1024D / 1024D;
            return (tableStats.rows, totalConsumedSpaceInMb, archivalCount);
        }

        private async Task ArchivePartitionAsync(SqlSlidingWindowPartitionInfo partitionToArchive, SqlConnection connection,
            string tableName, string destinationDirectory, CancellationToken cancellationToken,
            SqlSlidingWindowPartitionInfo? childPartitionToArchive = null, string? childTableName = null, string? childArchiveIdColumn = null)
        {
            var sw = Stopwatch.StartNew();
            sw.Start();

            try
            {
                // The ids returned from the parent export are passed to the child export, where
                // they are matched through childArchiveIdColumn so that only child rows belonging
                // to the exported parent rows are written.
                var enqueuedIds =
                    await SqlSlidingWindowHelper.ArchivePartitionAsync(connection, tableName, destinationDirectory, partitionToArchive.PartitionNumber, cancellationToken)
                        .ConfigureAwait(false);

                Log.Info($"Archiving old partition table {tableName} time = {sw.ElapsedMilliseconds} ms");

                // The child is exported only after the parent succeeds, because it depends on the
                // parent's ids.
                if (childPartitionToArchive != null && !string.IsNullOrEmpty(childTableName))
                {
                    sw.Restart();
                    await SqlSlidingWindowHelper
                        .ArchivePartitionAsync(connection, childTableName, destinationDirectory, childPartitionToArchive.PartitionNumber, cancellationToken,
                            childArchiveIdColumn, enqueuedIds).ConfigureAwait(false);
                    Log.Info($"Archiving old partition table {childTableName} time = {sw.ElapsedMilliseconds} ms");
                }
            }
            catch (Exception ex)
            {
                var message = childPartitionToArchive != null && !string.IsNullOrEmpty(childTableName)
                    ? $"Failed to archive old partition of {tableName} table, {childTableName} table"
                    : $"Failed to archive old partition of {tableName} table";
                Log.Error(message, ex);
                // The exception is rethrown so that the caller skips truncating a partition whose
                // data was not fully exported.
                throw;
            }
        }

        private async Task TruncatePartitionAsync(SqlSlidingWindowPartitionInfo partitionToArchive, SqlConnection connection,
            string tableName, SqlSlidingWindowPartitionInfo? childPartitionToArchive = null, string? childTableName = null)
        {
            var sw = Stopwatch.StartNew();
            sw.Start();

            // Without a boundary value the partition cannot be switched out. It is left in place
            // and only logged, so the caller's loop rereads the same partition count.
            if (partitionToArchive.BoundaryValue != null)
            {
                SqlTransaction? transaction = null;

                try
                {
                    if (string.IsNullOrEmpty(childTableName) || childPartitionToArchive == null)
                    {
                        await SqlSlidingWindowHelper.TruncatePartitionAsync(connection, tableName, partitionToArchive.PartitionNumber,
                                partitionToArchive.BoundaryValue.Value)
                            .ConfigureAwait(false);
                    }
                    else
                    {
                        Log.Debug($"Truncate old partitions for table {tableName} and {childTableName}...");
                        // Parent and child truncations share one transaction, so either both
                        // partitions are emptied or neither is.
                        transaction = connection.BeginTransaction();
                        await SqlSlidingWindowHelper.TruncatePartitionAsync(connection, tableName, partitionToArchive.PartitionNumber,
                                partitionToArchive.BoundaryValue.Value, transaction)
                            .ConfigureAwait(false);
                        // A child partition without a boundary is skipped while the parent's
                        // truncate still commits.
                        if (childPartitionToArchive.BoundaryValue != null)
                        {
                            await SqlSlidingWindowHelper.TruncatePartitionAsync(connection, childTableName, childPartitionToArchive.PartitionNumber,
                                    childPartitionToArchive.BoundaryValue.Value, transaction)
                                .ConfigureAwait(false);
                        }

                        transaction.Commit();
                    }

                    Log.Info($"Truncate old partition time = {sw.ElapsedMilliseconds} ms");
                }
                catch (Exception ex)
                {
                    var message = childPartitionToArchive != null && !string.IsNullOrEmpty(childTableName)
                        ? $"Failed to truncate old partition of {tableName} table, {childTableName} table"
                        : $"Failed to truncate old partition of {tableName} table";
                    Log.Error(message, ex);

                    try
                    {
                        // Rollback is attempted only when a transaction was opened, which happens
                        // only in the parent-and-child path. A rollback failure is logged and the
                        // original exception is rethrown.
                        transaction?.Rollback();
                    }
                    catch (Exception ex2)
                    {
                        Log.Error("failed to rollback 'truncate partition' transaction", ex2);
                    }

                    throw;
                }
            }
            else
            {
                Log.Error($"Failed to truncate old partition - the boundary value is not defined for {tableName}");
            }
        }

        /// <summary>
        /// Pretty print and log partitions information.
        /// </summary>
        /// <param name="tableName">Table identifier</param>
        /// <param name="partitions">Partitions info</param>
        private void LogPartitionsState(string tableName, IReadOnlyList<SqlSlidingWindowPartitionInfo> partitions)
        {
            var content = JsonConvert.SerializeObject(partitions);
            Log.Debug($"Partitions info: {content} for table {tableName}");
        }

        private async Task AddPartitionAsync(SqlConnection connection, string tableName, string? childTableName, List<SqlSlidingWindowPartitionInfo> existingPartitions)
        {
            // The new boundary is set 10 seconds ahead, so rows written in the next few seconds
            // still fall into the current partition and the new one starts empty.
            var newBoundary = DateTimeOffset.UtcNow.AddSeconds(NewBoundaryTimeOffsetSec);
            // Two boundaries with the same value cannot coexist. If the computed value is taken, a
            // 250 ms wait produces a later timestamp. This is checked once only.
            if (existingPartitions != null && existingPartitions.Any(x => x.BoundaryValue == newBoundary))
            {
                Log.Info($"The boundary {newBoundary.ToStringISO()} already exists, adding a 250 ms delay");
                await Task.Delay(250).ConfigureAwait(false);
                newBoundary = DateTimeOffset.UtcNow.AddSeconds(NewBoundaryTimeOffsetSec);
            }

            Log.Info($"Create new partition, boundary = {newBoundary}");

            SqlTransaction? transaction = null;

            try
            {
                var sw = Stopwatch.StartNew();
                if (string.IsNullOrEmpty(childTableName))
                {
                    await SqlSlidingWindowHelper.AddPartitionAsync(connection, tableName, newBoundary).ConfigureAwait(false);
                }
                else
                {
                    // Both tables get the same boundary inside one transaction, so their partition
                    // schemes stay aligned.
                    transaction = connection.BeginTransaction();
                    await SqlSlidingWindowHelper.AddPartitionAsync(connection, tableName, newBoundary, transaction).ConfigureAwait(false);
                    await SqlSlidingWindowHelper.AddPartitionAsync(connection, childTableName, newBoundary, transaction).ConfigureAwait(false);
                    transaction.Commit();
                }

                Log.Debug($"New partition created during {sw.ElapsedMilliseconds} ms");
            }
            catch (Exception ex)
            {
                Log.Error($"failed to add partition for {tableName} table", ex);
                try
                {
                    transaction?.Rollback();
                    // Any failure is swallowed here, so the caller learns of it only by rereading
                    // the partitions.
                    return;
                }
                catch (Exception ex2)
                {
                    Log.Error("failed to rollback 'add partition' transaction", ex2);
                }
            }
        }

        private async Task<DateTimeOffset?> GetYoungestRecordAgeOfOldestAllowedPartitionAsync(IReadOnlyList<SqlSlidingWindowPartitionInfo> partitions, SqlConnection connection, string tableName)
        {
            // This is the number of the oldest partition still inside the kept window. For
            // example, with a highest number of 8 and 5 partitions kept, it is 8 - 5 + 1 = 4. With
            // fewer than 5 partitions, it is clamped to partition 1.
            var oldestAllowedPartitionNumber = partitions.Max(p => p.PartitionNumber) - PartitionsToKeep + 1;
            if (oldestAllowedPartitionNumber < 1)
            {
                oldestAllowedPartitionNumber = 1;
            }

            var youngestRecordDate = await SqlSlidingWindowHelper.GetYoungestRecordDateOfPartitionAsync(connection, tableName, oldestAllowedPartitionNumber).ConfigureAwait(false);
            return youngestRecordDate;
        }
    }

    #endregion
}
