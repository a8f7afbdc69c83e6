/*
 * Keeps SQL Server log tables within a size and age budget, either by sliding-window partitioning
 * or by counting rows to archive. The partitioned paths first add new partitions until the newest
 * five fit the size and age limits, then archive and truncate the oldest partition until only five
 * remain, reading the partition list again from the database after each change. The row-based
 * paths read table statistics, turn a size or age excess into a row count, and hand it to
 * SQLHelper to write CSV files named by date and table. Separate helpers write a SqlDataReader to
 * CSV, zip CSV files from earlier days and delete old zip files. All partition work on one
 * SqlConnection runs one step at a time, and transactions tie a parent table and its child table
 * together.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Serilog;
using Dratavo.Connect.Common.Databases;
using Dratavo.Connect.Common.Extensions;
using LocalSettings = Dratavo.Connect.Common.LocalSettings;

namespace Dratavo.Connect.Common.Archival
{
    /// <summary>
    /// Holds no per-call state beyond the static logger, so all sizing, partition and file
    /// decisions come from the arguments and the database.
    /// </summary>
    public class ArchivalUtilities : IArchivalUtilities
    {
        /// <summary>
        /// Seconds added to the current UTC time to form a new partition boundary.
        /// </summary>
        private const int NewBoundaryTimeOffsetSec = 61;

        /// <summary>
        /// Number of newest partitions that are kept; also used to split the size budget per
        /// partition and to pick the oldest kept partition for the age check.
        /// </summary>
        private const int PartitionsToKeep = 5;

        /// <summary>
        /// Once this many partitions exist, or this many have been added in one call, partition
        /// creation stops with an error log.
        /// </summary>
        private const int PartitionsCountForEmergencyKillSwitch = 15;

        /// <summary>
        /// Logger tagged with this class as its source context, shared by every instance.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Delegates to the multiple-table partitioned method with no child table and no child id
        /// column, so only the parent table's partitions are sized, archived and truncated.
        /// </summary>
        public async Task<ArchivalStatusCode> TryArchiveSqlDataToCsvForSingleTablePartitionedAsync(
            string lockId,
            SqlConnection connection,
            bool archivePartition,
            double maxAllowableSizeGb,
            TimeSpan? maxDataAge,
            string destinationDirectory,
            TruncationTableInfo tableInfo,
            CancellationToken cancellationToken)
        {
            return await TryArchiveSqlDataToCsvForMultipleTablesPartitionedAsync(
                lockId,
                connection,
                archivePartition,
                maxAllowableSizeGb,
                maxDataAge,
                destinationDirectory,
                tableInfo,
                null,
                null,
                cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Tries to archive and truncate the sql data into CSV for multiple tables - partitioned version, supports a child table to be archived together.
        /// </summary>
        public async Task<ArchivalStatusCode> TryArchiveSqlDataToCsvForMultipleTablesPartitionedAsync(
            string lockId,
            SqlConnection connection,
            bool archivePartition,
            double maxAllowableSizeGb,
            TimeSpan? maxDataAge,
            string destinationDirectory,
            TruncationTableInfo tableInfo,
            TruncationTableInfo childTableInfo,
            string childArchiveIdColumn,
            CancellationToken cancellationToken)
        {
            // Only feeds the log messages, so they read "check" or "check and archive".
            var andArchiveMaybe = archivePartition ? " and archive" : string.Empty;
            var stopwatch = Stopwatch.StartNew();
            Log.Debug(
                "Starting check{AndArchiveMaybe} for partitioned table={TableInfoTableName}, childTable={TableName}, childTableIdColumn={ChildArchiveIdColumn}",
                andArchiveMaybe,
                tableInfo.TableName,
                childTableInfo?.TableName ?? "",
                childArchiveIdColumn);
            // A child table counts only when its info and name are both present; otherwise
            // childPartitions stays null and all child steps are skipped.
            var hasChildTable = !string.IsNullOrEmpty(childTableInfo?.TableName);
            // Receives CancellationToken.None, so the creation loop ends only through its size and
            // age checks or the kill switch, whatever the caller's token says.
            var (partitions, childPartitions) = await CreatePartitionsIfNeededAsync(
                lockId,
                connection,
                maxAllowableSizeGb,
                maxDataAge,
                tableInfo,
                CancellationToken.None,
                childTableInfo).ConfigureAwait(false);
            // A mismatch is only logged; processing goes on with each table's own oldest
            // partition.
            if (hasChildTable && partitions.Count != childPartitions.Count)
            {
                Log.Warning("Partition count mis" +
                    "match after partitioning of table {TableInfoTableName} ({PartitionsCount}) and {TableName} ({ChildPartitionsCount})",
                    tableInfo.TableName, partitions.Count, childTableInfo.TableName, childPartitions.Count);
            }

            // Only the parent table's count drives the loop; the child list is read again just to
            // pick its oldest partition and to log mismatches.
            var partitionCount = partitions.Count;
            // Each pass removes the oldest partition and reads the state again from the database.
            // If truncation does not reduce the count, for example when the boundary value is
            // missing, the loop stops.
            while (partitionCount > PartitionsToKeep)
            {
                // The lowest partition number is the oldest partition, so it is archived and
                // truncated first.
                var partitionToArchive = partitions.OrderBy(x => x.PartitionNumber).First();
                // Null when there is no child table, which makes the archive and truncate calls
                // below work on the parent alone.
                var childPartitionToArchive = childPartitions?.OrderBy(x => x.PartitionNumber).FirstOrDefault();
                Log.Information(
                    "Table {TableInfoTableName} holds {PartitionCount} partitions, which is more than {I} allowed to hold",
                    tableInfo.TableName, partitionCount, PartitionsToKeep);

                // Archiving runs only when enabled and no cancellation is requested; the
                // truncation below runs in either case. If archiving throws, the exception leaves
                // this method before truncation, so a partition that failed to archive is not
                // truncated.
                if (archivePartition && !cancellationToken.IsCancellationRequested)
                {
                    Log.Information("Oldest partition {PartitionNumber} will be archived", partitionToArchive.PartitionNumber);
                    await ArchivePartitionAsync(
                        partitionToArchive,
                        connection,
                        tableInfo,
                        destinationDirectory,
                        cancellationToken,
                        childPartitionToArchive,
                        childTableInfo,
                        childArchiveIdColumn).ConfigureAwait(false);
                }
                else
                {
                    Log.Debug("Partitions archiving is not enabled");
                }

                // Truncation rethrows database errors, so a failure here also ends the whole call
                // with an exception and not with a status code.
                Log.Information("Oldest partition {PartitionNumber} will be truncated", partitionToArchive.PartitionNumber);
                await TruncatePartitionAsync(lockId, partitionToArchive, connection, tableInfo, childPartitionToArchive, childTableInfo).ConfigureAwait(false);
                // The parent list is read again before the child list so the stop check below can
                // break out without a second query.
                partitions = await SqlSlidingWindowHelper.GetSlidingWindowInfoAsync(connection, tableInfo).ConfigureAwait(false);
                LogPartitionsState(tableInfo.TableName, partitions);
                var countBeforeTruncation = partitionCount;
                partitionCount = partitions.Count;
                // Example: six partitions before and six after means nothing was removed, so the
                // loop stops to avoid spinning on the same partition.
                if (partitionCount >= countBeforeTruncation)
                {
                    break;
                }
                if (hasChildTable)
                {
                    childPartitions = await SqlSlidingWindowHelper.GetSlidingWindowInfoAsync(connection, childTableInfo).ConfigureAwait(false);
                    LogPartitionsState(childTableInfo.TableName, childPartitions);
                    if (partitions.Count != childPartitions.Count)
                    {
                        Log.Warning("Partition count mis" +
                            "match after truncation of table {TableInfoTableName} ({PartitionsCount}) and {TableName} ({ChildPartitionsCount})",
                            tableInfo.TableName, partitions.Count, childTableInfo.TableName, childPartitions.Count);
                    }
                }
            }

            // Every path that returns normally reports Success; failures surface only as
            // exceptions.
            var result = ArchivalStatusCode.Success;
            Log.Debug(
                "To check{AndArchiveMaybe} partitions for table {TableInfoTableName} it took {StopwatchElapsedMilliseconds} ms, result code: {ArchivalStatusCode}",
                andArchiveMaybe, tableInfo.TableName, stopwatch.ElapsedMilliseconds, result);

            return result;
        }

        /// <summary>
        /// Truncates only, with no CSV archiving, and keeps several tables in step by truncating
        /// the same partition number in all of them. The tables array must hold at least one table,
        /// since index 0 drives the partition count.
        /// </summary>
        public async Task<ArchivalStatusCode> TryTruncateMultipleTablesPartitionedAsync(
            string lockId,
            SqlConnection connection,
            double maxAllowableSizeGb, TimeSpan? maxDataAge,
            TruncationTableInfo[] tables,
            CancellationToken cancellationToken)
        {
            var stopwatch = Stopwatch.StartNew();
            // Built once for the log messages.
            var allTablesNames = string.Join(", ", tables.Select(x => x.TableName));
            Log.Debug("Start to archive for partitioned tables={AllTablesNames}", allTablesNames);
            // Unlike the single-table path, the caller's token is passed, so cancellation can stop
            // the partition creation loop between iterations.
            var tablesPartitions = await CreatePartitionsIfNeededAsync(lockId, connection, maxAllowableSizeGb, maxDataAge, tables, cancellationToken).ConfigureAwait(false);
            var partitionsCounts = tablesPartitions.Select(x => x.Count).ToArray();
            // Distinct counts above one mean the tables' partition lists differ in length; this is
            // only logged.
            if (partitionsCounts.Distinct().Count() > 1)
            {
                Log.Warning("Partitions count mis" +
                    "match after partitioning of table {AllTablesNames} ({Join})", allTablesNames, string.Join(", ", partitionsCounts));
            }
            // Checked after partition creation, so a cancelled run may still have added partitions
            // but truncates none.
            if(cancellationToken.IsCancellationRequested)
            {
                return ArchivalStatusCode.OperationCancelled;
            }

            // The first table's list stands in for all tables; the others are assumed to share its
            // partition numbers and boundary.
            var partitionCount = tablesPartitions[0].Count;
            while (partitionCount > PartitionsToKeep && !cancellationToken.IsCancellationRequested)
            {
                // The oldest partition of the first table supplies the partition number and
                // boundary value used for every table.
                var partitionToArchive = tablesPartitions[0].OrderBy(x => x.PartitionNumber).First();

                var boundaryValue = partitionToArchive.BoundaryValue;
                Log.Information("Oldest partition {PartitionNumber} will be truncated", partitionToArchive.PartitionNumber);
                // Failures inside this call are logged and swallowed; the loop stops when the
                // partition count does not drop.
                await TruncatePartitionAsync(lockId, connection, tables, boundaryValue, partitionToArchive.PartitionNumber).ConfigureAwait(false);

                // Reads every table again so the next pass and the stop check see the state after
                // truncation.
                tablesPartitions = await GetTablesPartitionsInfoAsync(connection, tables);
                var countBeforeTruncation = partitionCount;
                partitionCount = tablesPartitions[0].Count;
                if (partitionCount >= countBeforeTruncation)
                {
                    break;
                }
            }

            // Reports OperationCancelled when the token fired during the loop, even if some
            // partitions were already truncated.
            var result = cancellationToken.IsCancellationRequested ? ArchivalStatusCode.OperationCancelled : ArchivalStatusCode.Success;
            Log.Debug("To check and archive logs it took {StopwatchElapsedMilliseconds} ms, result code: {ArchivalStatusCode}", stopwatch.ElapsedMilliseconds, result);

            return result;
        }

        /// <summary>
        /// Adds partitions to the parent (and child, if given) until the newest five fit the size
        /// budget, the active partition fits its share and the oldest kept partition still holds
        /// data younger than the age limit. Returns the last lists read, with the child list null
        /// when there is no child table.
        /// </summary>
        private async Task<(List<SqlSlidingWindowPartitionInfo>, List<SqlSlidingWindowPartitionInfo>)> CreatePartitionsIfNeededAsync(
            string lockId,
            SqlConnection connection,
            double maxAllowableSizeGb,
            TimeSpan? maxDataAge,
            TruncationTableInfo tableInfo,
            CancellationToken cancellationToken,
            TruncationTableInfo childTableInfo = null)
        {
            // Parent partitions are read first; the child list is read only when a child table
            // name is present.
            var partitions = await SqlSlidingWindowHelper.GetSlidingWindowInfoAsync(connection, tableInfo).ConfigureAwait(false);
            LogPartitionsState(tableInfo.TableName, partitions);
            List<SqlSlidingWindowPartitionInfo> childPartitions = null;
            if (!string.IsNullOrEmpty(childTableInfo?.TableName))
            {
                childPartitions = await SqlSlidingWindowHelper.GetSlidingWindowInfoAsync(connection, childTableInfo).ConfigureAwait(false);
                LogPartitionsState(childTableInfo.TableName, childPartitions);
            }

            // Without a max age only the two size checks can ask for a new partition.
            if (!maxDataAge.HasValue)
            {
                Log.Debug(
                    "Max age time is not defined for table {TableInfoTableName}, time-based partition slicing will be skipped",
                    tableInfo.TableName);
            }

            var createdParittionsCount = 0;
            bool needNewPartition;
            do
            {
                // Checks the parent's count only. Since createdParittionsCount rises on every
                // added partition, this also ends the loop after at most fifteen additions even
                // when adding fails and the count never changes.
                if (createdParittionsCount >= PartitionsCountForEmergencyKillSwitch || partitions.Count >= PartitionsCountForEmergencyKillSwitch)
                {
                    Log.Error(
                        "Log truncation anomaly detected. Excessive database partitions were present before the run. Partitions created in this iteration = {CreatedParittionsCount}",
                        createdParittionsCount);
                    break;
                }

                needNewPartition = false;
                // Sums the newest five partitions, which are the ones that will be kept. Example:
                // five partitions of 300 MB plus a child total of 100 MB give 1600 / 1024 ≈ 1.56
                // GB, above a 1.5 GB budget, so a new partition is requested.
                var partitionsTotalSpaceUsedMb = partitions
                    .OrderByDescending(x => x.PartitionNumber)
                    .Take(PartitionsToKeep)
                    .Sum(x => x.SpaceUsedMb);
                var childPartitionsTotalSpaceUsedMb = childPartitions?.OrderByDescending(x => x.PartitionNumber)
                                                          .Take(PartitionsToKeep)
                                                          .Sum(x => x.SpaceUsedMb) ??
                                                      0;
                var allowedPartitionsSizeGb = (partitionsTotalSpaceUsedMb + childPartitionsTotalSpaceUsedMb) / 1024d;
                // The per-partition check below runs only when the total check does not already
                // ask for a new partition.
                if (allowedPartitionsSizeGb > maxAllowableSizeGb)
                {
                    Log.Debug(
                        "Size of the allowed partitions (of a table {TableInfoTableName}) is {AllowedPartitionsSizeGb} GB, which is bigger than {MaxAllowableSizeGb} GB. New partition will be created.",
                        tableInfo.TableName, allowedPartitionsSizeGb, maxAllowableSizeGb);
                    needNewPartition = true;
                }
                else
                {
                    // The highest partition number is the active one receiving new rows; its size
                    // plus the child's active partition is compared to one fifth of the budget.
                    var lastPartitionSpaceUsedMb = partitions.OrderByDescending(x => x.PartitionNumber).First()
                        .SpaceUsedMb;
                    var lastChildPartitionsSpaceUsedMb = childPartitions?.OrderByDescending(x => x.PartitionNumber).First().SpaceUsedMb ?? 0;
                    var lastPartitionSizeGb = (lastPartitionSpaceUsedMb + lastChildPartitionsSpaceUsedMb) / 1024d;
                    // Example: a 10 GB budget gives 2 GB per partition; an active partition of
                    // 2500 MB (≈ 2.44 GB) exceeds it and triggers a new partition.
                    var maxSizePerPartitionGb = maxAllowableSizeGb / PartitionsToKeep;
                    if (lastPartitionSizeGb > maxSizePerPartitionGb)
                    {
                        Log.Debug(
                            "Size of the active partition (of a table {TableInfoTableName}) is {LastPartitionSizeGb} GB, which is bigger than max partition size {MaxSizePerPartitionGb} Gb. New partition will be created.",
                            tableInfo.TableName, lastPartitionSizeGb, maxSizePerPartitionGb);
                        needNewPartition = true;
                    }
                }

                // The age check runs only when no size rule has fired, to avoid an extra query.
                if (maxDataAge.HasValue && !needNewPartition)
                {
                    // Looks at the oldest of the five kept partitions; if even its youngest row is
                    // too old, adding a partition pushes it out of the kept window so the
                    // truncation loop removes it.
                    var youngestRecordOfOldestPartition = await GetYoungestRecordAgeOfOldestAllowedPartitionAsync(partitions, connection, tableInfo).ConfigureAwait(false);
                    // A null result, presumably when the partition returns no rows, skips the age
                    // rule for this iteration.
                    if (youngestRecordOfOldestPartition.HasValue)
                    {
                        // Example: youngest row 40 days old with a 30-day limit gives an age above
                        // the limit, so a new partition is requested.
                        var youngestRecordAge = DateTimeOffset.UtcNow - youngestRecordOfOldestPartition.Value;
                        if (youngestRecordAge > maxDataAge.Value)
                        {
                            Log.Debug(
                                "Age of the youngest record of the oldest allowed partition is {YoungestRecordAge} ({DateTimeOffset}). Allowed max age is {MaxDataAge}. New partition will be created.",
                                youngestRecordAge, youngestRecordOfOldestPartition, maxDataAge.Value);
                            needNewPartition = true;
                        }
                    }
                }

                if (needNewPartition)
                {
                    // Counted before the add call, so failed adds still count toward the kill
                    // switch.
                    createdParittionsCount++;
                    // The current list is passed so the method can avoid reusing an existing
                    // boundary value.
                    await AddPartitionAsync(lockId, connection, tableInfo, childTableInfo, partitions).ConfigureAwait(false);
                    // Lists are read again after each add so the next iteration sizes the new
                    // layout; the new active partition starts empty, which usually clears the size
                    // rules.
                    partitions = await SqlSlidingWindowHelper.GetSlidingWindowInfoAsync(connection, tableInfo).ConfigureAwait(false);
                    LogPartitionsState(tableInfo.TableName, partitions);
                    // Uses a null test on childTableInfo here, unlike the name test above, so a
                    // child info with an empty name would be queried at this point.
                    if (childTableInfo is not null)
                    {
                        childPartitions = await SqlSlidingWindowHelper.GetSlidingWindowInfoAsync(connection, childTableInfo).ConfigureAwait(false);
                        LogPartitionsState(childTableInfo.TableName, childPartitions);
                    }
                }
            } while (needNewPartition && !cancellationToken.IsCancellationRequested);

            return (partitions, childPartitions);
        }

        /// <summary>
        /// Multiple-table counterpart of the single-table creation loop: sizes are summed across
        /// all tables and one boundary is added for all of them. Returns one partition list per
        /// table, in the same order as the tables array.
        /// </summary>
        private async Task<List<SqlSlidingWindowPartitionInfo>[]> CreatePartitionsIfNeededAsync(
            string lockId,
            SqlConnection connection,
            double maxAllowableSizeGb,
            TimeSpan? maxDataAge,
            TruncationTableInfo[] tables,
            CancellationToken cancellationToken)
        {
            //we need to use single tables in order to have all partitions in sync
            var allTablesNames = string.Join(", ", tables.Select(x => x.TableName));
            // One list per table, read table by table on the shared connection.
            var tablesPartitions = await GetTablesPartitionsInfoAsync(connection, tables);
            if (!maxDataAge.HasValue)
            {
                Log.Debug(
                    "Max age time is not defined for tables {AllTablesNames}, time-based partition slicing will be skipped",
                    allTablesNames);
            }

            var createdParittionsCount = 0;
            bool needNewPartition;
            do
            {
                // Only the first table's count is checked against the kill switch, together with
                // the number of partitions added in this call.
                if (tablesPartitions[0].Count >= PartitionsCountForEmergencyKillSwitch || createdParittionsCount >= PartitionsCountForEmergencyKillSwitch)
                {
                    Log.Error(
                        "Log truncation anomaly detected. Excessive database partitions were present before the run. Partitions created in this iteration = {CreatedParittionsCount}",
                        createdParittionsCount);
                    break;
                }

                needNewPartition = false;
                var partitionsTotalSpaceUsedMb = 0L;
                // Adds the newest five partitions of every table into one total, so the budget
                // covers all tables together.
                for (var i = 0; i < tables.Length; i++)
                {
                    partitionsTotalSpaceUsedMb += tablesPartitions[i]
                        .OrderByDescending(x => x.PartitionNumber)
                        .Take(PartitionsToKeep)
                        .Sum(x => x.SpaceUsedMb);
                }
                var allowedPartitionsSizeGb = partitionsTotalSpaceUsedMb / 1024d;
                if (allowedPartitionsSizeGb > maxAllowableSizeGb)
                {
                    Log.Debug(
                        "Size of the allowed partitions (of a tables {AllTablesNames}) is {AllowedPartitionsSizeGb} GB, which is bigger than {MaxAllowableSizeGb} GB. New partition will be created.",
                        allTablesNames, allowedPartitionsSizeGb, maxAllowableSizeGb);
                    needNewPartition = true;
                }
                else
                {
                    // Sums the active (highest-numbered) partition of each table; each list must
                    // be non-empty, since First throws on an empty sequence.
                    var lastPartitionSpaceUsedMb = 0L;
                    for (var i = 0; i < tables.Length; i++)
                    {
                        lastPartitionSpaceUsedMb += tablesPartitions[i].OrderByDescending(x => x.PartitionNumber).First().SpaceUsedMb;
                    }
                    var lastPartitionSizeGb = lastPartitionSpaceUsedMb / 1024d;
                    var maxSizePerPartitionGb = maxAllowableSizeGb / PartitionsToKeep;
                    if (lastPartitionSizeGb > maxSizePerPartitionGb)
                    {
                        Log.Debug(
                            "Size of the active partition (of a tables {AllTablesNames}) is {LastPartitionSizeGb} GB, which is bigger than max partition size {MaxSizePerPartitionGb} Gb. New partition will be created.",
                            allTablesNames, lastPartitionSizeGb, maxSizePerPartitionGb);
                        needNewPartition = true;
                    }
                }

                if (maxDataAge.HasValue && !needNewPartition)
                {
                    // Keeps the most recent of the per-table youngest records, skipping nulls
                    // unless every table returns null. Example: tables whose values are 40 and 10
                    // days old with a 30-day limit give 10 days, so no new partition is added; a
                    // new one is needed only when every table's oldest kept partition is past the
                    // limit.
                    DateTimeOffset? totalYoungestRecord = null;
                    for (var i = 0; i < tables.Length; i++)
                    {
                        var youngestRecordOfOldestPartition = await GetYoungestRecordAgeOfOldestAllowedPartitionAsync(tablesPartitions[i], connection, tables[i]).ConfigureAwait(false);
                        if(!totalYoungestRecord.HasValue)//first time or when some table dont have youngest record
                        {
                            totalYoungestRecord = youngestRecordOfOldestPartition;
                        }
                        else if (youngestRecordOfOldestPartition.HasValue && youngestRecordOfOldestPartition.Value > totalYoungestRecord.Value)
                        {
                            totalYoungestRecord = youngestRecordOfOldestPartition;
                        }
                    }
                    if (totalYoungestRecord is not null)
                    {
                        var youngestRecordAge = DateTimeOffset.UtcNow - totalYoungestRecord.Value;
                        if (youngestRecordAge > maxDataAge.Value)
                        {
                            Log.Debug(
                                "Age of the youngest record of the oldest allowed partition is {YoungestRecordAge} ({TotalYoungestRecord}). Allowed max age is {MaxDataAge}. New partition will be created.",
                                youngestRecordAge, totalYoungestRecord, maxDataAge.Value);
                            needNewPartition = true;
                        }
                    }
                }

                if (needNewPartition)
                {
                    createdParittionsCount++;
                    // Adds one boundary across all tables; failures are logged inside and not
                    // rethrown, so the loop goes on and the kill switch bounds it.
                    await AddPartitionToMultipleTablesAsync(lockId, connection, tables, tablesPartitions).ConfigureAwait(false);

                    // Reads every table again so the next iteration sees the added partition.
                    tablesPartitions = await GetTablesPartitionsInfoAsync(connection, tables);
                }
            } while (needNewPartition && !cancellationToken.IsCancellationRequested);

            return tablesPartitions;
        }

        /// <summary>
        /// This method takes the occupied size by the data sum of the current log table and child log table plus the new data
        /// and then takes the ratio (w.r.t. max size) to calculate the number of rows about to be archived.
        /// For example data size = 10 GB.
        ///      max size = 1 GB.
        ///      Rows to be archived = (1-1/10) * (number of rows per day)
        /// If the data size collected is 0, we archive on time threashold, hence we dont go and calculate for archival numbers below.
        /// </summary>
        public async Task<(ArchivalStatusCode, int, int)> TryArchiveSqlDataToCsvForSingleTableAsync(
            string connectionString,
            double maxAllowableSizeGB,
            string destinationDirectory,
            string tableName,
            int timeValue)
        {
            // Also creates the destination directory when it is missing; a failure there or a
            // blank table name stops archival with InvalidFilePathForArchival.
            if (!TryCreateFileName(destinationDirectory, tableName, null, out string fileName, out _))
            {
                return (ArchivalStatusCode.InvalidFilePathForArchival, 0, 0);
            }

            var sw = Stopwatch.StartNew();
            // Zero rows back means neither the size limit nor the age limit calls for archival.
            var (rowsToBeArchived, rowCount, _) = await GetRowsToBeArchivedDeletedForSingleTableAsync(
                        connectionString, tableName, maxAllowableSizeGB, timeValue);

            if (rowsToBeArchived == 0)
            {
                return (ArchivalStatusCode.ArchivalNotRequired, 0, 0);
            }

            // The counts logged here are the same ones returned: rows kept is the total minus rows
            // archived.
            Log.Information(
                "Will keep {RowsToBeArchived} rows out of {RowCount} (archiving {I}) for {TableName}",
                rowCount - rowsToBeArchived, rowCount, rowsToBeArchived, tableName);

            // Sorts by the TimeStamp column and passes nulls for the child table, child file and
            // child id column, so only one table is archived.
            var ret = await SQLHelper.ArchiveDatabaseAsync(
                         connectionString,
                         rowsToBeArchived,
                         fileName,
                         tableName,
                         "TimeStamp",
                         null,
                         null,
                         null);

            if (ret == ArchivalStatusCode.Success)
            {
                Log.Information(
                    "Data archival for {TableName}  completed in {SwElapsedMilliseconds} to {FileName}",
                    tableName, sw.ElapsedMilliseconds, fileName);
            }
            else
            {
                Log.Error("Could not complete archival for {TableName} with error {S}", tableName, ret.ToString());
            }

            // Returns the status with rows kept and rows archived, and reports these counts even
            // when archival failed.
            return (ret, rowCount - rowsToBeArchived, rowsToBeArchived);
        }

        /// <summary>
        /// Like the single-table method but sizes parent and child together, uses the batch size to
        /// pick the row count, and writes the child rows to their own CSV file.
        /// </summary>
        public async Task<(ArchivalStatusCode, int, int)> TryArchiveSqlDataToCsvForMultipleTablesAsync(
            string connectionString,
            double maxAllowableSizeGB,
            string destinationDirectory,
            string tableName,
            int timeValue,
            int batchArchiveSize = -1,
            string childTableName = null)
        {
            if (!TryCreateFileName(destinationDirectory, tableName, childTableName, out string fileName,
                    out string childFileName))
            {
                return (ArchivalStatusCode.InvalidFilePathForArchival, 0, 0);
            }
            // The batch size is passed on to the row-count logic and is only used when the
            // combined size reaches the budget.
            var (rowsToBeArchived, rowCount, _) = await GetRowsToBeArchivedDeletedForMultipleTableAsync(
                connectionString,
                tableName,
                maxAllowableSizeGB,
                batchArchiveSize,
                childTableName,
                timeValue);

            if (rowsToBeArchived == 0)
            {
                return (ArchivalStatusCode.ArchivalNotRequired, 0, 0);
            }

            Log.Information("Will keep {RowsToBeArchived} rows out of {RowCount} (archiving {I}) for {TableName} and {ChildTableName}",
                rowCount - rowsToBeArchived, rowCount, rowsToBeArchived, tableName, childTableName);

            // Started after the statistics queries, so the logged time covers only the archive
            // call.
            var sw = Stopwatch.StartNew();

            // Passes the child table, its file and the RuleHistoryId column along with the parent,
            // so SQLHelper archives both in one call.
            var ret = await SQLHelper.ArchiveDatabaseAsync(
                          connectionString,
                          rowsToBeArchived,
                          fileName,
                          tableName,
                          "TimeStamp",
                          childTableName,
                          childFileName,
                          "RuleHistoryId");

            if (ret == ArchivalStatusCode.Success)
            {
                Log.Information(
                    "Data archival in batch for {TableName} and {ChildTableName} completed in {SwElapsedMilliseconds} to fileName {FileName} and {ChildFileName}",
                    tableName,
                    childTableName,
                    sw.ElapsedMilliseconds,
                    fileName,
                    childFileName);
            }
            else
            {
                Log.Error("Could not complete archival for {TableName} and {ChildTableName} with error {S}",
                    tableName, childTableName, ret.ToString());
            }

            return (ret, rowCount - rowsToBeArchived, rowsToBeArchived);
        }

        /// <summary>
        /// Archives an exact row count chosen by the caller, sorted by the given column, with no
        /// size or age calculation.
        /// </summary>
        public async Task<ArchivalStatusCode> ArchiveSqlDataToCsvForSingleTableAsync(
            string connectionString,
            int numberOfRowsToArchive,
            string destinationDirectory,
            string tableName,
            string sortProperty)
        {
            if (!TryCreateFileName(destinationDirectory, tableName, null, out string fileName,
                    out _))
            {
                return ArchivalStatusCode.InvalidFilePathForArchival;
            }

            return await SQLHelper.ArchiveDatabaseAsync(
                       connectionString,
                       numberOfRowsToArchive,
                       fileName,
                       tableName,
                       sortProperty,
                       null,
                       null,
                       null);
        }

        /// <summary>
        /// This method takes sql data reader as input and writes to csv file
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="dataName"></param>
        /// <returns> write status </returns>
        public async Task<ArchivalStatusCode> DumpSqlDataReaderToCSVFileAsync(SqlDataReader reader, string dataName)
        {
            // The destination directory comes from local settings for this data name, not from a
            // parameter.
            string destinationDirectory = LocalSettings.Paths.GetPathForArchive(dataName);

            if (!TryCreateFileName(destinationDirectory, dataName, null, out string fileName,
                    out string _))
            {
                return ArchivalStatusCode.InvalidFilePathForArchival;
            }
            // Must be checked before File.AppendText, which creates a missing file, or the header
            // test below would never see a new file.
            bool csvFileExist = File.Exists(fileName);
            string[] columnNames = SQLHelper.GetColumnNames(reader).ToArray();
            int numFields = columnNames.Length;
            // One builder is cleared and reused for the header and for every row.
            StringBuilder csv = new StringBuilder();
            try
            {
                // One array reused for each row; values are written as their ToString text, so a
                // database null (DBNull) becomes an empty field.
                string[] arrayStrings = new string[numFields];
                // Appends to the file of the current UTC day, so several calls on one day add rows
                // to the same file under a single header.
                using (StreamWriter outFile = File.AppendText(fileName))
                {
                    //write headers
                    if (!csvFileExist) //if new csv file, include headers at first
                    {
                        csv.Clear();
                        CSVBuilder.GenerateCSVString(csv, columnNames);
                        outFile.WriteLine(csv.ToString());
                    }
                    // Rows are read to the end of the reader, which is left consumed afterwards.
                    if (reader.HasRows)
                    {
                        while (await reader.ReadAsync())
                        {
                            csv.Clear();
                            for (int i = 0; i < numFields; i++)
                            {
                                arrayStrings[i] = reader.GetValue(i)?.ToString();
                            }
                            CSVBuilder.GenerateCSVString(csv, arrayStrings);
                            outFile.WriteLine(csv.ToString());
                        }
                    }
                }
            }
            catch (IOException e)
            {
                Log.Error(e, "Exception while archiving data with IO exception");

                //HResult special cases
                // System.IO.DriveInfo.AvailableFreeSpace throws IOException "There is not enough space on the disk.\r\n" if HResult is 0x80070070(-2147024784)
                // File.AppendAllText throws IOException "There is not enough space on the disk." if HResult is 0x80070070(-2147024784)
                // https://github.com/dotnet/corefx/blob/f39b4da7d2f0ef60b7b2a661544db4594a97f4ef/src/Common/src/Interop/Windows/Interop.Errors.cs#L23
                // https://stackoverflow.com/questions/1128971/streamreader-read-ioexception-the-handle-is-invalid
                // https://github.com/dotnet/corefx/issues/27658
                if (e.HResult == -2147024857 || e.HResult == -2147024784)
                {
                    //disk space full or quota exceeded
                    return ArchivalStatusCode.DiskSpaceExceeded;
                }

                // IO errors other than the two HResult values checked above map to a generic IO
                // status.
                return ArchivalStatusCode.GenericIOError;
            }
            catch (UnauthorizedAccessException e)
            {
                Log.Error(e, "Exception while archiving data with unauthorized exception");
                return ArchivalStatusCode.UserPermissionError;
            }
            catch (ArgumentException e)
            {
                Log.Error(e, "Exception while archiving data with argument exception");
                return ArchivalStatusCode.InvalidFilePathForArchival;
            }
            return ArchivalStatusCode.Success;
        }

        /// <summary>
        ///  Calculates the count of rows based on table stats
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="tableName"></param>
        /// <param name="maxAllowableSizeGB"></param>
        /// <param name="timeValue"></param>
        /// <returns></returns>
        public async Task<(int, int, double)> GetRowsToBeArchivedDeletedForSingleTableAsync(
            string connectionString,
            string tableName,
            double maxAllowableSizeGB,
            int timeValue = 0)
        {
            (int totalRowCount, double tableSizeInGB, int rowsArchivedBasedOnTime) =
                await GetTableStatisticsAsync(connectionString, tableName, false, timeValue);

            int rowsToBeArchivedDeleted = 0;
            // The comparison is inclusive, so a table exactly at the budget is still reduced.
            if (tableSizeInGB >= maxAllowableSizeGB)
            {
                var rowsToTruncate = GetTargetRowCountForArchival(
                            maxAllowableSizeGB, tableSizeInGB, totalRowCount, rowsArchivedBasedOnTime);

                Log.Information(
                    "data collection for {TableName}  max limit '{MaxAllowableSizeGb} GB' reached", tableName, maxAllowableSizeGB);
                rowsToBeArchivedDeleted = rowsToTruncate;
            }
            else if (rowsArchivedBasedOnTime > 0)
            {
                Log.Information("{TableName} data collection contains {RowsArchivedBasedOnTime} rows older than {TimeValue} days",
                    tableName, rowsArchivedBasedOnTime, timeValue);
                rowsToBeArchivedDeleted = rowsArchivedBasedOnTime;
            }

            // Returns rows to archive, total row count and table size in GB.
            return (rowsToBeArchivedDeleted, totalRowCount, tableSizeInGB);
        }

        /// <summary>
        /// Sums the parent and child sizes for the budget check but counts rows in the parent only;
        /// the child's statistics skip the time-based count.
        /// </summary>
        public async Task<(int, int, double)> GetRowsToBeArchivedDeletedForMultipleTableAsync(
            string connectionString,
            string tableName,
            double maxAllowableSizeGB,
            int batchArchiveSize,
            string childTableName,
            int timeValue = 0)
        {
            (int totalRowCount, double tableSizeInGB, int rowsArchivedBasedOnTime) =
                await GetTableStatisticsAsync(connectionString, tableName, false, timeValue);

            (_, double childtableSizeInGB, _) =
                await GetTableStatisticsAsync(connectionString, childTableName, true, timeValue);

            int rowsToBeArchivedDeleted = 0;
            // Example: a 3.2 GB parent and 1.0 GB child against a 4 GB budget give 4.2 GB, so the
            // batch-size formula is used.
            if ((tableSizeInGB + childtableSizeInGB) >= maxAllowableSizeGB)
            {
                Log.Information("{TableName} and {ChildTableName} is of {TableSizeInGb} GB, exceeding than max size {MaxAllowableSizeGb}" +
                    ". Need to truncate/archive the next {BatchArchiveSize} rows", tableName, childTableName, tableSizeInGB + childtableSizeInGB,
                    maxAllowableSizeGB, batchArchiveSize);

                // Keeps batchArchiveSize rows and archives the rest unless more rows are past the
                // age limit. Example: 10000 rows, batch 2000 and 500 old rows give max(8000, 500)
                // = 8000.
                rowsToBeArchivedDeleted = GetTargetRowCountForArchivalBasedOnBatchSize(totalRowCount,
                                          rowsArchivedBasedOnTime, batchArchiveSize);
            }
            else if (rowsArchivedBasedOnTime > 0)
            {
                Log.Information("{TableName}and {ChildTableName} contains {RowsToBeArchivedDeleted} rows older than {TimeValue} days",
                    tableName, childTableName, rowsArchivedBasedOnTime, timeValue);

                rowsToBeArchivedDeleted = rowsArchivedBasedOnTime;
            }

            // The third value is the parent's size only, not the combined size used in the check
            // above.
            return (rowsToBeArchivedDeleted, totalRowCount, tableSizeInGB);
        }

        /// <summary>
        /// Turns any exception from the row-limited truncation into a false result after logging
        /// it.
        /// </summary>
        public async Task<bool> TruncateLogsTableAsync(string connectionString, int rowsToDelete)
        {
            try
            {
                await SQLHelper.TruncateLogsTableAsync(connectionString, rowsToDelete).ConfigureAwait(false);
                return true;
            }
            catch (Exception e)
            {
                Log.Error(e, "Logs truncation failed");
                return false;
            }
        }

        /// <summary>
        /// Unlike the row-limited variant, exceptions from this call are not caught and reach the
        /// caller.
        /// </summary>
        public async Task TruncateWholeLogsTableAsync(string connectionString)

        {
            await SQLHelper.TruncateWholeLogsTableAsync(connectionString).ConfigureAwait(false);
        }

        /// <summary>
        /// Used to delete the archived files created more than a specified time period
        /// </summary>
        public bool DeleteArchivedFiles(
            bool deleteArchives,
            int daysConvertedFromTimeUnit,
            int deleteArchivesTimeValue,
            string deleteArchivesTimeUnit,
            string destinationDirectory)
        {
            try
            {
                // Returns true without doing anything when deletion is off or the directory is
                // missing, so callers see success in both cases.
                if (!(deleteArchives && Directory.Exists(destinationDirectory)))
                {
                    return true;
                }

                Log.Information(
                    "Checking list of archived files to be deleted in {DestinationDirectory} older than {DeleteArchivesTimeValue} {DeleteArchivesTimeUnit}",
                    destinationDirectory,
                    deleteArchivesTimeValue,
                    deleteArchivesTimeUnit);
                var directoryInfo = new DirectoryInfo(destinationDirectory);
                // Only .zip files at the top of the directory are considered; loose CSV files are
                // handled by CompressOlderArchivedFiles.
                var files = directoryInfo.GetFiles("*.zip", SearchOption.TopDirectoryOnly);
                foreach (var zipFile in files)
                {
                    // Subtracting one day from the creation date makes a file created today count
                    // as one day old. Example: with daysConvertedFromTimeUnit 7 and a limit of 2,
                    // a file created 13 days ago gives 14 / 7 = 2 and is deleted, while one
                    // created 12 days ago gives 13 / 7 = 1 and is kept.
                    var timeDifference = DateTimeOffset.UtcNow.Date - zipFile.CreationTimeUtc.Date.AddDays(-1);
                    if (timeDifference.Days / daysConvertedFromTimeUnit >= deleteArchivesTimeValue)
                    {
                        Log.Information(
                            "Deleting zipped files {FileInfoFullName} created on {FileInfoCreationTimeUtc}",
                            zipFile.FullName, zipFile.CreationTimeUtc);
                        File.Delete(zipFile.FullName);
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                Log.Error(e, "Error in deleting archived files");
                return false;
            }
        }

        /// <summary>
        /// Zips each CSV file beside it under the same base name and deletes the CSV; returns false
        /// after logging any exception, which can leave some files processed and others not.
        /// </summary>
        public bool CompressOlderArchivedFiles(string destinationDirectory, bool archiveAllCsvs = false)
        {
            try
            {
                const string zipFileExtension = ".zip";
                if (!Directory.Exists(destinationDirectory))
                {
                    return true;
                }

                Log.Information("Checking list of archived files to be compressed in {DestinationDirectory}", destinationDirectory);
                var directoryInfo = new DirectoryInfo(destinationDirectory);
                // Today's UTC date; CSV files created today are skipped unless archiveAllCsvs is
                // set, since they may still be receiving rows.
                var date = DateTimeOffset.UtcNow.Date;
                var files = directoryInfo.GetFiles("*.csv", SearchOption.TopDirectoryOnly).AsEnumerable();
                if (!archiveAllCsvs)
                {
                    // Keeps files whose UTC creation date is at least one calendar day before
                    // today.
                    files = files.Where(x => date.Subtract(x.CreationTimeUtc.Date).Days >= 1);
                }

                foreach (var csvFile in files)
                {
                    var fileFullName = csvFile.FullName;
                    // The zip name is cut at the last dot in the full path, so only the
                    // extension is replaced.
                    var dotPos = fileFullName.LastIndexOf(".", StringComparison.Ordinal);
                    var zipFullName = fileFullName.Substring(0, dotPos) + zipFileExtension;
                    // ZipArchiveMode.Create opens the file for new creation and fails if it
                    // already exists, so an earlier zip of the same name is removed first.
                    if (File.Exists(zipFullName))
                    {
                        File.Delete(zipFullName);
                    }

                    // The entry uses the bare file name, so extracting the zip gives the CSV
                    // without the directory path.
                    using (var zip = ZipFile.Open(zipFullName, ZipArchiveMode.Create))
                    {
                        zip.CreateEntryFromFile(csvFile.FullName, csvFile.Name);
                    }

                    // Deleted only after the zip has been disposed and written; if zipping throws,
                    // the CSV stays in place.
                    File.Delete(csvFile.FullName);
                }

                return true;
            }
            catch (Exception e)
            {
                Log.Error(e, "Error in compressing archived files");
                return false;
            }
        }

        /// <summary>
        /// Used to calculate range of rows to be archived/deleted from csv to meet the max size constraints
        /// </summary>
        /// <param name="maxSize"></param>
        /// <param name="currentSizeGB"></param>
        /// <param name="totalRowCount"></param>
        /// <param name="rowsToBeArchivedBasedOnTime"></param>
        /// <returns></returns>
        private int GetTargetRowCountForArchival(
            double maxSize, double currentSizeGB, int totalRowCount, int rowsToBeArchivedBasedOnTime)
        {
            // Scales the row count by the budget share. Example: a 1 GB budget, a 4 GB table and
            // 1000 rows give ratio 0.25, 250 rows kept and max(750, age-based rows) archived.
            var ratio = maxSize / currentSizeGB;
            var targetTotalCountForNotArchived = Convert.ToInt32(totalRowCount * ratio);
            var rowsToTruncate = Math.Max(totalRowCount - targetTotalCountForNotArchived, rowsToBeArchivedBasedOnTime);
            return rowsToTruncate;
        }

        /// <summary>
        /// Used to calculate range of rows to be archived
        /// max(totalRowCount - batchArchiveSize, rowsToBeArchivedBasedOnTime)
        /// </summary>
        /// <param name="totalRowCount"></param>
        /// <param name="rowsToBeArchivedBasedOnTime"></param>
        /// <param name="batchArchiveSize"></param>
        /// <returns></returns>
        private int GetTargetRowCountForArchivalBasedOnBatchSize(
            int totalRowCount, int rowsToBeArchivedBasedOnTime, int batchArchiveSize)
        {
            // Counts rows beyond the batch size, raised to the age-based count when that is
            // larger.
            var rowsToTruncate = Math.Max(totalRowCount - batchArchiveSize, rowsToBeArchivedBasedOnTime);
            return rowsToTruncate;
        }

        /// <summary>
        /// Create filename for CSV using table name and date YYYYMMDD as the prefix
        /// </summary>
        private bool TryCreateFileName(
            string destinationDirectory,
            string tableName,
            string childTableName,
            out string fileName,
            out string childFileName)
        {
            // Set first so every false return leaves both outputs null.
            fileName = null;
            childFileName = null;

            //create a directory for current cloud/device if it does not exist

            if (!Directory.Exists(destinationDirectory))
            {
                Log.Information(
                    "Destination directory for archival {DestinationDirectory} does not exist and needs to be created",
                    destinationDirectory);
                try
                {
                    Directory.CreateDirectory(destinationDirectory);
                }
                catch (Exception e)
                {
                    Log.Error(e,
                        "Could not create destination directory {DestinationDirectory} for archival for table {TableName} {ChildTableName} with exception",
                        destinationDirectory,
                        tableName,
                        childTableName);
                    return false;
                }
            }

            // Checked after the directory step, so a blank table name can still leave a newly
            // created directory behind.
            if (string.IsNullOrWhiteSpace(tableName))
            {
                Log.Debug("Table name is null for archival and CSV file cannot be created");
                return false;
            }

            // The name is the UTC date in yyyy-MM-dd form followed directly by the table name,
            // with no separator: table Logs gives "<yyyy-MM-dd>Logs.csv".
            string fileNameWithoutPath =
                DateTimeOffset.UtcNow.ToString("yyyy-MM-dd") + tableName + ".csv";
            fileName = Path.Combine(destinationDirectory, fileNameWithoutPath);

            // The child file name is built only when a child table name is given; otherwise it
            // stays null.
            if (!string.IsNullOrWhiteSpace(childTableName))
            {
                fileNameWithoutPath =
                    DateTimeOffset.UtcNow.ToString("yyyy-MM-dd") + childTableName + ".csv";
                childFileName = Path.Combine(destinationDirectory, fileNameWithoutPath);
            }

            return true;
        }

        /// <summary>
        /// Get the count of rows and table size along with count of rows based on time
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="tableName"></param>
        /// <param name="isChildTable"></param>
        /// <param name="timeValue"></param>
        /// <returns></returns>
        private async Task<(int, double, int)> GetTableStatisticsAsync(
            string connectionString,
            string tableName,
            bool isChildTable,
            int timeValue = 0)
        {
            // The size query runs for every table; the time-based row count runs only for a parent
            // table with a non-zero time value.
            var currentStats = await SQLHelper.GetTableSizeGbAsync(connectionString, tableName);

            int rowsArchivedBasedOnTime = 0;
            if (!isChildTable && timeValue != 0)
            {
                rowsArchivedBasedOnTime = await SQLHelper.GetCountOfRowsBasedOnTimeStampAsync(connectionString, tableName, timeValue);
            }

            // Converts KB to GB by dividing twice by 1024. Example: 2,097,152 KB gives 2 GB.
            double tableSizeInGB = currentStats.datatSizeKb / 1024.0 / 1024;
            return (currentStats.rows, tableSizeInGB, rowsArchivedBasedOnTime);
        }

        /// <summary>
        /// Archives the parent partition, then the child partition, and rethrows any failure after
        /// logging so the caller skips truncation.
        /// </summary>
        private async Task ArchivePartitionAsync(
            SqlSlidingWindowPartitionInfo partitionToArchive,
            SqlConnection connection,
            TruncationTableInfo tableInfo,
            string destinationDirectory,
            CancellationToken cancellationToken,
            SqlSlidingWindowPartitionInfo childPartitionToArchive = null,
            TruncationTableInfo childTableInfo = null,
            string childArchiveIdColumn = null)
        {
            var sw = Stopwatch.StartNew();
            sw.Start();
            try
            {
                // The value returned for the parent is passed to the child archive call together
                // with childArchiveIdColumn.
                var rows = await SqlSlidingWindowHelper.ArchivePartitionAsync(
                    connection,
                    tableInfo,
                    destinationDirectory,
                    partitionToArchive.PartitionNumber,
                    cancellationToken).ConfigureAwait(false);
                Log.Information("Archiving old partition table {TableInfoTableName} time = {SwElapsedMilliseconds} ms", tableInfo.TableName, sw.ElapsedMilliseconds);

                // The child is archived only when both its partition and its table info are
                // present.
                if (childPartitionToArchive != null && childTableInfo != null)
                {
                    // Restarted so the child's log line shows only the child's own time.
                    sw.Restart();
                    await SqlSlidingWindowHelper
                        .ArchivePartitionAsync(connection, childTableInfo, destinationDirectory, childPartitionToArchive.PartitionNumber, cancellationToken, childArchiveIdColumn, rows).ConfigureAwait(false);
                    Log.Information(
                        "Archiving old partition table {TableName} time = {SwElapsedMilliseconds} ms",
                        childTableInfo.TableName, sw.ElapsedMilliseconds);
                }
            }
            catch (Exception e)
            {
                if (childPartitionToArchive != null && childTableInfo != null)
                {
                    Log.Error(
                        e, "Failed to archive old partition of {TableInfoTableName} table, {TableName} table",
                        tableInfo.TableName,
                         childTableInfo.TableName);
                }
                else
                {
                    Log.Error(
                        e, "Failed to archive old partition of {TableInfoTableName} table",
                        tableInfo.TableName);
                }

                throw;
            }
        }

        /// <summary>
        /// Truncates the parent partition alone, or parent and child inside one transaction. A
        /// missing parent boundary only logs an error and returns, which the caller detects when
        /// the partition count does not drop.
        /// </summary>
        private async Task TruncatePartitionAsync(
            string lockId,
            SqlSlidingWindowPartitionInfo partitionToArchive,
            SqlConnection connection,
            TruncationTableInfo tableInfo,
            SqlSlidingWindowPartitionInfo childPartitionToArchive = null,
            TruncationTableInfo childTableInfo = null)
        {
            var sw = Stopwatch.StartNew();
            sw.Start();
            if (partitionToArchive.BoundaryValue.HasValue)
            {
                SqlTransaction transaction = null;
                try
                {
                    // With no child, the parent is truncated without an explicit transaction.
                    if (childTableInfo is null || childPartitionToArchive is null)
                    {
                        await SqlSlidingWindowHelper
                            .TruncatePartitionAsync(lockId, connection, tableInfo, partitionToArchive.PartitionNumber, partitionToArchive.BoundaryValue.Value).ConfigureAwait(false);
                    }
                    else
                    {
                        Log.Debug("Truncate old partitions for table {TableInfoTableName} and {TableName}...", tableInfo.TableName, childTableInfo.TableName);
                        // One transaction covers both tables so that a failure on the child rolls
                        // back the parent truncation as well.
                        transaction = connection.BeginTransaction();
                        await SqlSlidingWindowHelper
                            .TruncatePartitionAsync(lockId, connection, tableInfo, partitionToArchive.PartitionNumber,
                                partitionToArchive.BoundaryValue.Value, transaction).ConfigureAwait(false);
                        // A child partition without a boundary is skipped while the parent
                        // truncation is still committed.
                        if (childPartitionToArchive.BoundaryValue.HasValue)
                        {
                            await SqlSlidingWindowHelper
                                .TruncatePartitionAsync(lockId, connection, childTableInfo, childPartitionToArchive.PartitionNumber,
                                    childPartitionToArchive.BoundaryValue.Value, transaction).ConfigureAwait(false);
                        }

                        transaction.Commit();
                    }
                    Log.Information("Truncate old partition time = {SwElapsedMilliseconds} ms", sw.ElapsedMilliseconds);
                }
                catch (Exception e)
                {
                    if (childPartitionToArchive != null && childTableInfo != null)
                    {
                        Log.Error(
                            e, "Failed to truncate old partition of {TableInfoTableName} table, {TableName} table",
                            tableInfo.TableName,
                            childTableInfo.TableName);
                    }
                    else
                    {
                        Log.Error(
                            e, "Failed to truncate old partition of {TableInfoTableName} table",
                            tableInfo.TableName);
                    }

                    // Rollback errors are logged on their own so they do not hide the original
                    // exception rethrown below.
                    try
                    {
                        transaction?.Rollback();
                    }
                    catch (Exception rollbackException)
                    {
                        Log.Error(rollbackException, "failed to rollback 'truncate partition' transaction");
                    }

                    // Rethrown, so the partitioned archive loop ends with this exception.
                    throw;
                }
            }
            else
            {
                Log.Error("Failed to truncate old partition - the boundary value is not defined for {TableInfoTableName}", tableInfo.TableName);
            }
        }

        /// <summary>
        /// Truncates the given partition number at one boundary in all tables through a single
        /// helper call; errors are logged and not rethrown.
        /// </summary>
        private async Task TruncatePartitionAsync(
            string lockId,
            SqlConnection connection,
            TruncationTableInfo[] tables,
            DateTimeOffset? boundaryValue,
            int partitionNumber)
        {
            var sw = Stopwatch.StartNew();
            sw.Start();
            // A null boundary only logs an error; the caller then sees an unchanged partition
            // count and stops.
            if (boundaryValue.HasValue)
            {
                try
                {
                    await SqlSlidingWindowHelper
                        .TruncatePartitionInMultipleTablesAsync(lockId, connection, tables, partitionNumber,
                            boundaryValue.Value).ConfigureAwait(false);
                    Log.Information("Truncate old partition time = {SwElapsedMilliseconds} ms", sw.ElapsedMilliseconds);
                }
                catch (Exception e)
                {
                    var allTablesNames = tables.Select(x => x.TableName).ToCommaSeparated();
                    Log.Error(
                        e, "Failed to truncate old partition of {TableName} table",
                        allTablesNames);
                }
            }
            else
            {
                Log.Error("Failed to truncate old partition - the boundary value is not defined for {Join}",
                    string.Join(", ", tables.Select(x => x.TableName)));
            }
        }

        private void LogPartitionsState(string tableName, IReadOnlyList<SqlSlidingWindowPartitionInfo> partitions)
        {
            // Joins the partition objects with spaces, relying on their ToString for the text.
            Log.Debug("Partitions info: {Join} for table {TableName}", string.Join(@" ", partitions), tableName);
        }

        /// <summary>
        /// Adds one partition at a new boundary about a minute ahead, to the parent alone or to
        /// parent and child in one transaction. Errors are logged and swallowed, so the caller
        /// learns of failure only by reading the partitions again.
        /// </summary>
        private async Task AddPartitionAsync(
            string lockId,
            SqlConnection connection,
            TruncationTableInfo tableInfo,
            TruncationTableInfo childTableInfo,
            List<SqlSlidingWindowPartitionInfo> existingPartitions)
        {
            // Example: a call at 12:00:00 UTC proposes a boundary of 12:01:01.
            var newBoundary = DateTimeOffset.UtcNow.AddSeconds(NewBoundaryTimeOffsetSec);
            // Matches only an identical instant; on a match it waits 250 ms and recomputes the
            // boundary once, without checking again.
            if (existingPartitions != null && existingPartitions.Any(x => x.BoundaryValue == newBoundary))
            {
                Log.Information("The boundary {ToStringIso} already exists, adding a 250 ms delay", newBoundary.ToStringISO());
                await Task.Delay(250).ConfigureAwait(false);
                newBoundary = DateTimeOffset.UtcNow.AddSeconds(NewBoundaryTimeOffsetSec);
            }

            Log.Information("Create new partition, boundary = {DateTimeOffset}", newBoundary);
            SqlTransaction transaction = null;
            try
            {
                var sw = Stopwatch.StartNew();
                if (childTableInfo == null)
                {
                    await SqlSlidingWindowHelper.AddPartitionAsync(lockId, connection, tableInfo, newBoundary).ConfigureAwait(false);
                }
                else
                {
                    // The transaction gives both tables the same boundary, or neither if either
                    // add fails.
                    transaction = connection.BeginTransaction();
                    await SqlSlidingWindowHelper
                        .AddPartitionAsync(lockId, connection, tableInfo, newBoundary, transaction).ConfigureAwait(false);
                    await SqlSlidingWindowHelper
                        .AddPartitionAsync(lockId, connection, childTableInfo, newBoundary, transaction).ConfigureAwait(false);
                    transaction.Commit();
                }

                Log.Debug("New partition created during {SwElapsedMilliseconds} ms", sw.ElapsedMilliseconds);
            }
            catch (Exception e)
            {
                Log.Error(e, "failed to add partition for {TableInfoTableName} table", tableInfo.TableName);
                try
                {
                    transaction?.Rollback();
                }
                catch (Exception rollbackException)
                {
                    Log.Error(rollbackException, "failed to rollback 'add partition' transaction");
                }
            }
        }

        private async Task AddPartitionToMultipleTablesAsync(
            string lockId,
            SqlConnection connection,
            TruncationTableInfo[] tables,
            List<SqlSlidingWindowPartitionInfo>[] tablesExistingPartitions)
        {
            // Same boundary logic as AddPartitionAsync, checked against the first table's
            // partitions only.
            var newBoundary = DateTimeOffset.UtcNow.AddSeconds(NewBoundaryTimeOffsetSec);
            var existingPartitions = tablesExistingPartitions[0];
            if (existingPartitions != null && tablesExistingPartitions[0].Any(x => x.BoundaryValue == newBoundary))
            {
                Log.Information("The boundary {ToStringIso} already exists, adding a 250 ms delay", newBoundary.ToStringISO());
                await Task.Delay(250).ConfigureAwait(false);
                newBoundary = DateTimeOffset.UtcNow.AddSeconds(NewBoundaryTimeOffsetSec);
            }

            Log.Information("Create new partition, boundary = {DateTimeOffset}", newBoundary);
            try
            {
                var sw = Stopwatch.StartNew();

                //We need to add partition once per single tables function,
                //because if different tables uses same function just once per iteration
                var tablesForUpdatingPartition =
                    tables.GroupBy(x => new { x.PartitionFunctionName, x.PartitionSchemaName })
                        .SelectMany(x => x.Take(1))
                        .ToArray();
                foreach (var item in tablesForUpdatingPartition)
                {
                    await SqlSlidingWindowHelper.AddPartitionAsync(lockId, connection, item, newBoundary).ConfigureAwait(false);
                }

                Log.Debug("New partition created during {SwElapsedMilliseconds} ms", sw.ElapsedMilliseconds);
            }
            catch (Exception e)
            {
                Log.Error(e, "failed to add partition for {Join} tables", string.Join(", ", tables.Select(x => x.TableName)));
            }
        }

        private async Task<DateTimeOffset?> GetYoungestRecordAgeOfOldestAllowedPartitionAsync(IReadOnlyList<SqlSlidingWindowPartitionInfo> partitions, SqlConnection connection, TruncationTableInfo tableInfo)
        {
            // Picks the oldest of the kept partitions. Example: highest number 8 gives 8 - 5 + 1 =
            // 4; highest number 3 gives -1, which is raised to 1. The list must be non-empty,
            // since Max throws on an empty sequence.
            var minimumPartitionToKeep = partitions.Max(x => x.PartitionNumber) - PartitionsToKeep + 1;
            var currentPartitionNumber = minimumPartitionToKeep < 1 ? 1 : minimumPartitionToKeep;
            var youngestRecordAge = await SqlSlidingWindowHelper.GetYoungestRecordDateOfPartitionAsync(connection, currentPartitionNumber, tableInfo).ConfigureAwait(false);
            return youngestRecordAge;
        }

        /// <summary>
        /// Returns one list per table, in the same order as the tables array, and logs each one as
        /// it is read.
        /// </summary>
        private async Task<List<SqlSlidingWindowPartitionInfo>[]> GetTablesPartitionsInfoAsync(SqlConnection connection, TruncationTableInfo[] tables)
        {
            var tablesPartitions = new List<SqlSlidingWindowPartitionInfo>[tables.Length];
            for (var i = 0; i < tables.Length; i++)
            {
                var tablePartitions = await SqlSlidingWindowHelper.GetSlidingWindowInfoAsync(connection, tables[i]).ConfigureAwait(false);
                tablesPartitions[i] = tablePartitions;
                LogPartitionsState(tables[i].TableName, tablePartitions);
            }
            return tablesPartitions;
        }
    }
}
