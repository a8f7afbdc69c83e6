/*
 * Copies file metadata entries into the FileMetadata SQL table in one transaction, as multi-row
 * parameterized INSERT statements. The copy is skipped when the list is empty or when the table
 * already has any row, so running it again adds no rows. A failure in any batch rolls back every
 * earlier batch and rethrows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Serilog;
using Dratavo.IoT.Common.Definitions.FileStoreModels;
using Dratavo.IoT.Common.Extensions;

namespace Dratavo.IoT.Installer.Common.Services.FileStore;

using Microsoft.Data.SqlClient;

internal class FileStoreDbMigration
{
    private static readonly ILogger Log = Serilog.Log.ForContext(typeof(FileStoreDbMigration));
    private const string tableName = "FileMetadata";
    /// <summary>
    /// Rows per INSERT. With nine parameters per row, a batch sends 900 parameters, below SQL
    /// Server's limit of 2100 parameters per command.
    /// </summary>
    private const int batchSize = 100;

    public static async Task MigrateFilesMedataToDbAsync(List<FileStoreEntry> files, string connectionString)
    {
        // An empty list returns before any connection is opened.
        if (!files.Any())
        {
            return;
        }

        var numberOfBatches = files.Count.DivideRoundUp(batchSize);

        using var sqlConnection = new SqlConnection(connectionString);
        sqlConnection.Open();

        // This check runs before the transaction starts. Finding any row skips the whole copy.
        if (await AlreadyContainsFilesMetadataAsync(sqlConnection))
            return;

        var transaction = sqlConnection.BeginTransaction();
        try
        {
            for (var batch = 0; batch < numberOfBatches; batch++)
            {
                // With 250 files, the third batch has from = 200 and to = Math.Min(300, 250) =
                // 250, so it inserts the last 50 rows.
                var from = batch * batchSize;
                var to = Math.Min(from + batchSize, files.Count);
                var sqlCommand = BuildCommandForBatch(from, to, files);
                sqlCommand.Transaction = transaction;
                sqlCommand.Connection = sqlConnection;
                // The timeout is in seconds and applies to each batch command separately.
                sqlCommand.CommandTimeout = 120;

                await sqlCommand.ExecuteNonQueryAsync();
            }
            transaction.Commit();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Could not migrate filestore files into DB. Rolling back...");
            // Rollback discards every batch already executed. The original exception is then
            // rethrown to the caller.
            transaction.Rollback();
            throw;
        }
        finally
        {
            transaction.Dispose();
        }
    }

    private static async Task<bool> AlreadyContainsFilesMetadataAsync(SqlConnection sqlConnection)
    {
        var command = new SqlCommand( "SELECT CASE WHEN EXISTS(SELECT 1 FROM [FileMetadata]) THEN 1 ELSE 0 END", sqlConnection);
        // The CASE yields the integer 1 or 0, which is why the unboxing cast to int holds.
        return (int)await command.ExecuteScalarAsync() == 1;
    }

    private static SqlCommand BuildCommandForBatch(int from, int to, List<FileStoreEntry> files)
    {
        var cmd = new SqlCommand();

        var paramsParts = new StringBuilder(
            @"
            INSERT INTO [FileMetadata]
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

        for (var i = from; i < to; i++)
        {
            var currentFile = files[i];

            // For "report.txt" this stores "txt". A name without a dot gives an empty string.
            var ext = Path.GetExtension(currentFile.Name).TrimStart('.');
            // A null folder path is stored as an empty string, and a null visibility is stored as
            // visible. Other null values become SQL NULL.
            var folderPath = currentFile.FolderPath ?? string.Empty;
            var userVisible = currentFile.UserVisible ?? true;

            // One entry per column in the column list, in the same order.
            var defs = new List<(string name, SqlDbType type, object value)>
            {
                ("@Name", SqlDbType.NVarChar, currentFile.Name),
                ("@Extension", SqlDbType.NVarChar, ext),
                ("@FolderPath", SqlDbType.NVarChar, folderPath),
                ("@Token", SqlDbType.NVarChar, currentFile.Token),
                ("@Size", SqlDbType.BigInt, currentFile.Size),
                ("@LastModified", SqlDbType.DateTimeOffset, currentFile.LastModified),
                ("@UserVisible", SqlDbType.Bit, userVisible),
                ("@Encrypted", SqlDbType.Bit, currentFile.Encrypted),
                ("@Sha256Hash", SqlDbType.NVarChar, currentFile.Sha256Hash)
            };

            var parListPart = new List<string>();
            foreach (var def in defs)
            {
                var name = $"{def.name}{i}";
                parListPart.Add(name);

                var param = new SqlParameter
                {
                    ParameterName = name,
                    SqlDbType = def.type,
                    Value = def.value ?? DBNull.Value
                };
                cmd.Parameters.Add(param);
            }
            var parListPartStr = string.Join(",", parListPart);
            paramsParts.Append("(").Append(parListPartStr).Append(")");

            //add commas for each row if not last row
            if(i + 1 != to)
            {
                paramsParts.AppendLine(",");
            }
        }
        cmd.CommandText = paramsParts.ToString();
        return cmd;
    }
}
