using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace Dratavo.Connect.Common.Archival;

/// <summary>
/// Interface for archival utilities to manage data archiving and deletion.
/// </summary>
public interface IArchivalUtilities
{
    /// <summary>
    /// Archives data from a single table based on size and time criteria by moving data to a new partition column.
    /// </summary>
    /// <param name="lockId">Lock identifier to prevent concurrent archival operations.</param>
    /// <param name="connection">SQL connection to use for the operation.</param>
    /// <param name="archivePartition">Whether to archive data from the partition.</param>
    /// <param name="maxAllowableSizeGb">Maximum allowed size in GB for the table.</param>
    /// <param name="maxDataAge">Maximum age of data to retain (used for time-based archival).</param>
    /// <param name="destinationDirectory">Directory where archived data will be saved as CSV.</param>
    /// <param name="tableInfo">Configuration for the main data table.</param>
    /// <param name="cancellationToken">Cancellation token to abort the operation.</param>
    /// <returns>Archival status code indicating the result of the operation.</returns>
    Task<ArchivalStatusCode> TryArchiveSqlDataToCsvForSingleTablePartitionedAsync(
        string lockId,
        SqlConnection connection,
        bool archivePartition,
        double maxAllowableSizeGb,
        TimeSpan? maxDataAge,
        string destinationDirectory,
        TruncationTableInfo tableInfo,
        CancellationToken cancellationToken);

    /// <summary>
    /// Archives data from multiple related tables based on size and time criteria by moving data to a new partition column.
    /// </summary>
    /// <param name="lockId">Lock identifier to prevent concurrent archival operations.</param>
    /// <param name="connection">SQL connection to use for the operation.</param>
    /// <param name="archivePartition">Whether to archive data from the partition.</param>
    /// <param name="maxAllowableSizeGb">Maximum allowed size in GB for the parent table.</param>
    /// <param name="maxDataAge">Maximum age of data to retain (used for time-based archival).</param>
    /// <param name="destinationDirectory">Directory where archived data will be saved as CSV.</param>
    /// <param name="tableInfo">Configuration for the parent data table.</param>
    /// <param name="childTableInfo">Configuration for the child data table.</param>
    /// <param name="childArchiveIdColumn">Column name in child table that references the parent table's archive ID.</param>
    /// <param name="cancellationToken">Cancellation token to abort the operation.</param>
    /// <returns>Archival status code indicating the result of the operation.</returns>
    Task<ArchivalStatusCode> TryArchiveSqlDataToCsvForMultipleTablesPartitionedAsync(
        string lockId,
        SqlConnection connection,
        bool archivePartition,
        double maxAllowableSizeGb,
        TimeSpan? maxDataAge,
        string destinationDirectory,
        TruncationTableInfo tableInfo,
        TruncationTableInfo childTableInfo,
        string childArchiveIdColumn,
        CancellationToken cancellationToken);
    
    /// <summary>
    /// Truncates data from multiple tables based on size and time criteria by moving data to a new partition column.
    /// </summary>
    /// <param name="lockId">Lock identifier to prevent concurrent truncation operations.</param>
    /// <param name="connection">SQL connection to use for the operation.</param>
    /// <param name="maxAllowableSizeGb">Maximum allowed size in GB for the database.</param>
    /// <param name="maxDataAge">Maximum age of data to retain (used for time-based truncation).</param>
    /// <param name="tables">Tables to be pruned</param>
    /// <param name="cancellationToken">Cancellation token to abort the operation.</param>
    /// <returns>Truncation status code indicating the result of the operation.</returns>
    Task<ArchivalStatusCode> TryTruncateMultipleTablesPartitionedAsync(
        string lockId,
        SqlConnection connection,
        double maxAllowableSizeGb,
        TimeSpan? maxDataAge,
        TruncationTableInfo[] tables,
        CancellationToken cancellationToken);

    // ------------------ CSV based methods ------------------

    /// <summary>
    /// Backup and delete database tables based on Database size.
    /// </summary>
    /// <param name="maxAllowableSizeGB">The maximum size in GB that the logs table can attain before backing up and deleting rows. Pass 0 if checking on time-based condition.</param>
    /// <param name="tableName">The name of the table to archive.</param>
    /// <param name="timeValue">The number of days to go back in time. When set, rows whose last-updated property is less than this date will be backed up and deleted.</param>
    Task<(ArchivalStatusCode StatusCode, int CountOfDeletedRows, int CountOfArchivedRows)> TryArchiveSqlDataToCsvForSingleTableAsync(string connectionString, double maxAllowableSizeGB, string destinationDirectory, string tableName, int timeValue);

    /// <summary>
    /// Backup and delete many to one database tables based on Database size.
    /// </summary>
    /// <param name="maxAllowableSizeGB">The maximum size in GB that the logs table can attain before backing up and deleting rows. Pass -0 if checking on time-based condition.</param>
    /// <param name="tableName">The name of the table that is pointed by another table</param>
    /// <param name="batchArchiveSize">The number of rows to be deleted at once</param>
    /// <param name="childTableName">The name of the child table that points to the other table. Required only for many to one data.</param>
    /// <param name="timeValue">The number of days to go back in time. When set, rows whose last-updated property is less than this date will be backed up and deleted.</param>
    Task<(ArchivalStatusCode StatusCode, int CountOfDeletedRows, int CountOfArchivedRows)> TryArchiveSqlDataToCsvForMultipleTablesAsync(string connectionString, double maxAllowableSizeGB, string destinationDirectory, string tableName, int timeValue, int batchArchiveSize = -1, string childTableName = null);

    /// <summary>
    /// Backup and delete database tables based on Database size.
    /// </summary>
    /// <param name="numberOfRowsToArchive">Number of rows to be archived</param>
    /// <param name="tableName">The name of the table to archive.</param>
    /// <param name="sortProperty">The property in table that needs to be sorted</param>
    Task<ArchivalStatusCode> ArchiveSqlDataToCsvForSingleTableAsync(string connectionString, int numberOfRowsToArchive, string destinationDirectory, string tableName, string sortProperty);

    /// <summary>
    /// Converts a SqlDataReader to CSV and saves it to a file.
    /// </summary>
    /// <param name="dataName">Name of the data to be dumped. Example RegistryData</param>
    Task<ArchivalStatusCode> DumpSqlDataReaderToCSVFileAsync(SqlDataReader reader, string dataName);

    /// <summary>
    /// Returns the number of rows that need to be archived or deleted based on the criteria that is passed in.
    /// </summary>
    /// <param name="connectionString">Connection string</param>
    /// <param name="tableName">Name of the table</param>
    /// <param name="maxAllowableSizeGB">The maximum size in GB that the logs table can attain before backing up and deleting rows. Pass 0 if checking on time-based condition.</param>
    /// <param name="timeValue">The number of days to go back in time. When set, rows whose last-updated property is less than this date will be backed up and deleted.</param>
    Task<(int numberOfRowsToDelete, int numberOfRowsToArchive, double tableSizeGB)> GetRowsToBeArchivedDeletedForSingleTableAsync(string connectionString, string tableName, double maxAllowableSizeGB, int timeValue = 0);

    /// <summary>
    /// Returns the number of rows that need to be archived or deleted based on the criteria that is passed in.
    ///  Currently used for many-to-one archival
    /// </summary>
    /// <param name="connectionString">Connection string</param>
    /// <param name="tableName">The name of the table that is pointed by another table</param>
    /// <param name="maxAllowableSizeGB">The maximum size in GB that the logs table can attain before backing up and deleting rows. Pass -0 if checking on time-based condition.</param>
    /// <param name="batchArchiveSize">The number of rows to be deleted at once</param>
    /// <param name="childTableName">The name of the child table that points to the other table</param>
    /// <param name="timeValue">The number of days to go back in time. When set, rows whose last-updated property is less than this date will be backed up and deleted.</param>
    Task<(int numberOfRowsToDelete, int numberOfRowsToArchive, double tableSizeGB)> GetRowsToBeArchivedDeletedForMultipleTableAsync(string connectionString, string tableName, double maxAllowableSizeGB, int batchArchiveSize, string childTableName, int timeValue = 0);

    /// <summary>
    /// Compresses csv files in the directory that are older than a week and their size is greater than 20 mb
    /// </summary>
    bool CompressOlderArchivedFiles(string destinationDirectory, bool archiveAllCsvs = false);

    /// <summary>
    /// Deletes archived files that are older than a specified time.
    /// </summary>
    bool DeleteArchivedFiles(bool deleteArchives, int daysConvertedFromTimeUnit, int deleteArchivesTimeValue, string deleteArchivesTimeUnit, string destinationDirectory);

    /// <summary>
    /// Truncate the logs table if it needs to be truncated.
    /// </summary>
    Task<bool> TruncateLogsTableAsync(string connectionString, int rowsToDelete);
}
