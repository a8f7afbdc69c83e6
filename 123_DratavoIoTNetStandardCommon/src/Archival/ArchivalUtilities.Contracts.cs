/*
 * Declares the contract for archiving SQL table data to CSV files and trimming log tables, along
 * with the status codes those operations report. The async partitioned methods work over an open
 * SqlConnection, take a nullable maximum data age and accept a cancellation token. The synchronous
 * methods take a connection string and return a status with two integer counts. The remaining
 * members work out how many rows to archive or delete, dump a reader to CSV, compress or delete
 * archive files, and truncate a logs table.
 */
using System;
using System.Data.SqlClient;
using System.IO.Compression;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.IoT.NetStandardCommon.Logging;
using Dratavo.IoT.NetStandardCommon.Settings;

namespace Dratavo.IoT.NetStandardCommon.Archival
{
    /// <summary>
    /// Success is explicitly 0 and the rest take 1 through 11 in declaration order, so inserting a
    /// member shifts every later value.
    /// </summary>
    public enum ArchivalStatusCode
    {
        Success = 0,
        DiskSpaceExceeded,
        UserPermissionError,
        GenericArchivalError,
        InvalidFilePathForArchival,
        GenericIOError,
        ArchivalNotRequired,
        InvalidInput,
        CompressionFailureForLogs,
        DeletionFailedForLogs,
        SqlTableNotPartitioned,
        OperationCancelled,
    }

    public interface IArchivalUtilities
    {
        Task<ArchivalStatusCode> TryArchiveSqlDataToCsvForSingleTablePartitionedAsync(SqlConnection connection, bool archivePartition, double maxAllowableSizeGb, TimeSpan? maxDataAge, string destinationDirectory, string tableName, CancellationToken cancellationToken);
        /// <summary>
        /// Same inputs as the single-table form plus a child table name and a column name on the
        /// child side.
        /// </summary>
        Task<ArchivalStatusCode> TryArchiveSqlDataToCsvForMultipleTablesPartitionedAsync(SqlConnection connection, bool archivePartition, double maxAllowableSizeGb, TimeSpan? maxDataAge, string destinationDirectory, string tableName, string childTableName, string childArchiveIdColumn, CancellationToken cancellationToken);
        (ArchivalStatusCode, int, int) TryArchiveSqlDataToCsvForSingleTable(string connectionString, double maxAllowableSizeGB, string destinationDirectory, string tableName, int timeValue);
        (ArchivalStatusCode, int, int) TryArchiveSqlDataToCsvForMultipleTables(string connectionString, double maxAllowableSizeGB, string destinationDirectory,
            string tableName, int timeValue, int batchArchiveSize = -1, string childTableName = null);
        /// <summary>
        /// Reports its outcome as a status code, unlike the compress and delete members below,
        /// which return a bool.
        /// </summary>
        ArchivalStatusCode DumpSqlDataReaderToCSVFile(SqlDataReader sqlDataReader, string dataName);
        (int rowsToDelete, int batchSizeToArchive, double deleteArchiveFileSize) GetRowsToBeArchivedDeletedForSingleTable(string connectionString, string tableName, double maxAllowableSizeGB, int timeValue = 0);
        (int rowsToDelete, int batchSizeToArchive, double deleteArchiveFileSize) GetRowsToBeArchivedDeletedForMultipleTable(string connectionString, string tableName,
            double maxAllowableSizeGB, int batchArchiveSize, string childTableName, int timeValue = 0);
        /// <summary>
        /// archiveAllCsvs defaults to false, so callers that omit it get the narrower selection.
        /// </summary>
        bool CompressOlderArchivedFiles(string destinationDirectory, bool archiveAllCsvs = false);
        /// <summary>
        /// Receives both a converted day count and the raw time value and unit string.
        /// </summary>
        bool DeleteArchivedFiles(bool deleteArchives, int daysConvertedFromTimeUnit, int deleteArchivesTimeValue,
            string deleteArchivesTimeUnit, string destinationDirectory);
        /// <summary>
        /// Returns only a bool for success, given a connection string and a row count.
        /// </summary>
        Task<bool> TruncateLogsTableAsync(string connectionString, int rowsToDelete);
    }
}
