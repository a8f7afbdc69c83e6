/*
 * Copies a list of file metadata records into the FileMetadata table of a SQL database, but only
 * when that table is still empty. MigrateFilesMedataToDbAsync opens the connection and checks for
 * existing rows with AlreadyContainsFilesMetadataAsync. It then inserts the records in batches of
 * up to 100 rows inside one transaction. BuildCommandForBatch builds one parameterized multi-row
 * INSERT per batch. Any failure rolls back every batch and rethrows.
 */
using Microsoft.Data.SqlClient;
using Dratavo.Connect.Common.Definitions.FileStoreModels;
using Dratavo.Connect.Common.Extensions;
using System.Data;
using System.Text;

namespace Dratavo.Connect.Installer.Common.Services.FileStore;

internal class FileStoreDbMigration
{
    private static readonly ILogger Log = Serilog.Log.ForContext<FileStoreDbMigration>();
    private const string tableName = "FileMetadata";
    /// <summary>
    /// 100 rows of 9 columns put at most 900 parameters in one command, which is below SQL Server's
    /// limit of 2100 parameters per request.
    /// </summary>
    private const int batchSize = 100;

    /// <summary>
    /// Migrates file metadata records to file storage SQL database.
    /// </summary>
    /// <param name="files">File metadatas to migrate.</param>
    /// <param name="connectionString">Connection string to SQL instance in question.</param>
    public static async Task MigrateFilesMedataToDbAsync(List<FileStoreEntry> files, string connectionString)
    {
        // An empty list returns before any connection is opened.
        if (!files.Any()) return;
        var numberOfBatches = Extensions.DivideRoundUp(files.Count, batchSize);
        using var connection = new SqlConnection(connectionString);
        connection.Open();
        var alreadyContainsFilesMetadata = await AlreadyContainsFilesMetadataAsync(connection);
        // A single existing row in the table skips the whole list; records are never merged with
        // or compared to what is already there.
        if (alreadyContainsFilesMetadata) // if file metadata on db already contains files, do not override
            return;
        // All batches share this transaction, so either every record is inserted or none are.
        var transaction = connection.BeginTransaction();
        try
        {
            for (int i = 0; i < numberOfBatches; i++)
            {
                var from = i * batchSize;
                // Worked example for 250 files: batch i=2 gives from=200 and to=min(300,250)=250,
                // so the last batch holds 50 rows.
                var to = Math.Min(from + batchSize, files.Count);
                var command = BuildCommandForBatch(from, to, files);
                command.Transaction = transaction;
                command.Connection = connection;
                command.CommandTimeout = 120; // 2 minutes
                await command.ExecuteNonQueryAsync();
            }
            transaction.Commit();
        }
        catch (Exception e)
        {
            Log.Error(e, "Could not migrate filestore files into DB. Rolling back...");
            transaction.Rollback();
            // The exception is rethrown after the rollback, so the caller still sees the original
            // failure.
            throw;
        }
        finally
        {
            transaction.Dispose();
        }
    }

    /// <summary>
    /// Checks if files metadata already exists so that on installers/update the db doesn't override the same data always.
    /// </summary>
    /// <param name="sqlConnection">Database connection.</param>
    private static async Task<bool> AlreadyContainsFilesMetadataAsync(SqlConnection sqlConnection)
    {
        // The check runs on the same connection before the transaction starts and returns 1 if the
        // table has at least one row.
        var selectCommand = new SqlCommand($"SELECT CASE WHEN EXISTS(SELECT 1 FROM [{tableName}]) THEN 1 ELSE 0 END", sqlConnection);
        var result = (int)await selectCommand.ExecuteScalarAsync();
        return result == 1; // if exists, result is 1
    }

    private static SqlCommand BuildCommandForBatch(int from, int to, List<FileStoreEntry> files)
    {
        var cmd = new SqlCommand();
        //File store format
        var sql = new StringBuilder(@$"
            INSERT INTO [{tableName}]
                ([Name]
                ,[Extension]
                ,[FolderPath]
                ,[Token]
                ,[Size]
                ,[LastModified]
                ,[UserVisible]
                ,[Encrypted]
                ,[Sha256Hash])
            VALUES");
        // Parameter names get the global row index as a suffix, for example @Name150, so they stay
        // unique within the command.
        for (var i = from; i < to; i++)
        {
            var fileMt = files[i];
            // For a name like "report.pdf" this gives "pdf"; a name without an extension gives an
            // empty string.
            var Extension = Path.GetExtension(fileMt.Name).TrimStart('.');
            var folderPath = fileMt.FolderPath ?? string.Empty;
            // Entries with no UserVisible value are stored as visible.
            var userVisible = fileMt.UserVisible ?? true;
            List<(string name, SqlDbType type, object? value)> columns = [
                ("@Name", SqlDbType.NVarChar, fileMt.Name),
                ("@Extension", SqlDbType.NVarChar, Extension),
                ("@FolderPath", SqlDbType.NVarChar, folderPath),
                ("@Token", SqlDbType.NVarChar, fileMt.Token),
                ("@Size", SqlDbType.BigInt, fileMt.Size),
                ("@LastModified", SqlDbType.DateTimeOffset, fileMt.LastModified),
                ("@UserVisible", SqlDbType.Bit, userVisible),
                ("@Encrypted", SqlDbType.Bit, fileMt.Encrypted),
                ("@Sha256Hash", SqlDbType.NVarChar, fileMt.Sha256Hash)];

            List<string> parameterNames = [];
            foreach (var (name, type, value) in columns)
            {
                var parameterName = $"{name}{i}";
                parameterNames.Add(parameterName);
                var parameter = new SqlParameter
                {
                    ParameterName = parameterName,
                    SqlDbType = type,
                    Value = value ?? DBNull.Value
                };
                cmd.Parameters.Add(parameter);
            }

            var valuesSql = string.Join(",", parameterNames);
            sql.Append($"({valuesSql})");
            // Rows are joined by commas, and the last row of the batch gets none, so the statement
            // stays valid.
            if (i + 1 != to) //end with comma depending on position
                sql.AppendLine(",");
        }

        cmd.CommandText = sql.ToString();
        return cmd;
    }
}
