/*
 * Static helpers run SQL Server work for three concerns: archiving old rows to CSV or zip files,
 * keeping the ProductInformations record current, and coordinating cluster members through the
 * ClusterManagementServers and ClusterManagementServerBoss tables. On the archival path,
 * GetCountOfRowsBasedOnTimeStampAsync counts rows past an age limit, ArchiveDatabaseAsync appends
 * a batch of parent rows and their child rows to CSV files, and
 * ArchiveFullDatabaseBeforeMigrationalDropAsync pages a whole table into a zip. The
 * product-information methods read through ExecQueryScalarAsync and write through ExecQueryAsync,
 * both defined elsewhere in the class. Most public methods open and dispose their own connection;
 * the GetBossIdWithActiveLockAsync overload that takes a SqlConnection uses the caller's opened
 * connection.
 */
using Microsoft.Data.SqlClient;
using Polly;
using Polly.Retry;
using Serilog;
using Dratavo.Connect.Common.Archival;
using Dratavo.Connect.Common.Databases;
using ComponentMode = Dratavo.Connect.Common.Clusterization.ComponentClusterMode;
using System;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Tracing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Dratavo.Connect.Common
{
    public static partial class SQLHelper
    {
        /// <summary>
        /// Gets the count of rows based on time stamp asynchronously.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="timeValue">The time value.</param>
        /// <returns>
        /// Row count
        /// </returns>
        [TestSqlCall("$connStrHistoricalDb", "StateHistory", 1)]
        public static async Task<int> GetCountOfRowsBasedOnTimeStampAsync(string connectionString, string tableName, int timeValue)
        {
            // The table name is bracket-quoted with any "]" doubled, so a name like a]b becomes
            // [a]]b]. DATEDIFF compares only the date parts, so time of day is ignored: with
            // timeValue 30, a row qualifies when its date is 30 or more calendar days before
            // today's UTC date, and a row stamped 23:59 yesterday already counts as one day old at
            // 00:01.
            string countQuery = "select count(*) from [" + tableName?.Replace("]", "]]") + "] where DATEDIFF( day, " +
                                "CAST(TimeStamp as DATE), " +
                                "CAST(GetUtcDate() as DATE)) >= @timeValue";

            Log.Debug("Getting row count with query {CountQuery} and {TimeValue} days", countQuery, timeValue);
            // Stays 0 when the reader returns no row.
            int count = 0;
            using (var sqlConnection = new SqlConnection(connectionString))
            {
                await sqlConnection.OpenAsync();
                using (var cmd = new SqlCommand(countQuery, sqlConnection))
                {
                    // The age limit goes in as a typed Int parameter. Only the table name is
                    // placed into the SQL text itself.
                    cmd.Parameters.Add("@timeValue", SqlDbType.Int).Value = timeValue;
                    SqlDataReader reader = await cmd.ExecuteReaderAsync();
                    if (await reader.ReadAsync())
                    {
                        // count(*) comes back as an int, so the round trip through its string form
                        // always parses.
                        count = int.Parse(reader.GetValue(0).ToString());
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Archives the database asynchronous.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="rowsToArchive">The rows to archive.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="sortProperty">The sort property.</param>
        /// <param name="childTableName">Name of the child table.</param>
        /// <param name="childFileName">Name of the child file.</param>
        /// <param name="foreignIdProperty">The foreign id property.</param>
        /// <returns>
        ///   archive status
        /// </returns>
        [TestSqlCall("$connStrHistoricalDb", 1, "file", "StateHistory", null, null)]

        public static async Task<ArchivalStatusCode> ArchiveDatabaseAsync(string connectionString,
                                                                          int rowsToArchive,
                                                                          string fileName,
                                                                          string tableName,
                                                                          string sortProperty,
                                                                          string? childTableName = null,
                                                                          string? childFileName = null,
                                                                          string? foreignIdProperty = null)
        {
            // The outer catch turns any exception that the inner catches do not handle, such as
            // connection or query failures, into GenericArchivalError. Because of this, the method
            // reports every failure as a status code and never throws.
            try
            {
                // One builder is shared by every header and row write below, and it is cleared
                // before each use so that lines don't run together.
                StringBuilder csv = new StringBuilder();
                Log.Debug("Archival initiated for {TableName} {ChildTableName} with {RowsToArchive} rows to be archived and exported to file {FileName} {ChildFileName}", tableName, childTableName, rowsToArchive, fileName, childFileName);
                // Takes the first rowsToArchive rows in ascending sortProperty order. This only
                // reads the rows: nothing in this method removes them from the table.
                string selectQuery = $"select top (@rowsToArchive)* from [{tableName?.Replace("]", "]]")}] order by [{sortProperty?.Replace("]", "]]")}]";
                // Selects every child row whose foreign id is at or below the last exported parent
                // Id. The children match the exported parents only when sortProperty orders the
                // parents by ascending Id.
                string childSelectQuery = $"select * from [{childTableName?.Replace("]", "]]")}] where [{foreignIdProperty?.Replace("]", "]]")}] <= @LastId";
                // Remains empty when the parent query returns no rows, and that empty value is
                // what blocks the child export further down.
                string lastId = string.Empty;
                // Existence is checked before File.AppendText creates the file, so the header is
                // written only into a new file. Checking after opening the file would always find
                // it present.
                bool fileExists = File.Exists(fileName);
                using (var sqlConnection = new SqlConnection(connectionString))
                {
                    await sqlConnection.OpenAsync();

                    using (var cmd = new SqlCommand(selectQuery, sqlConnection))
                    {
                        // A value of 0 gives an empty result, but a new file still receives its
                        // header line.
                        cmd.Parameters.Add("@rowsToArchive", SqlDbType.Int).Value = rowsToArchive;
                        using SqlDataReader reader = await cmd.ExecuteReaderAsync();
                        // Column names come from the reader's schema before any row is read, so
                        // they are available even when the query returns nothing.
                        var columnNames = GetColumnNames(reader).ToArray();
                        int numFields = columnNames.Length;
                        try
                        {

                            // One array is reused for every row; each slot is overwritten on each
                            // pass, so no value from an earlier row remains.
                            string[] arrayStrings = new string[numFields];
                            // AppendText keeps existing content, so repeated archival runs add to
                            // the same file instead of replacing it.
                            using (StreamWriter? outFile = File.AppendText(fileName))
                            {
                                // Writes the header only for a file that did not exist at the
                                // start of this call.
                                if (!fileExists)
                                {
                                    csv.Clear();
                                    CSVBuilder.GenerateCSVString(csv, columnNames);
                                    await outFile.WriteLineAsync(csv.ToString());
                                }
                                if (reader.HasRows)
                                {
                                    while (await reader.ReadAsync())
                                    {
                                        csv.Clear();
                                        for (int i = 0; i < numFields; i++)
                                        {
                                            // A SQL NULL arrives as DBNull, whose ToString gives
                                            // an empty string, so NULL cells are written as empty
                                            // fields.
                                            arrayStrings[i] = reader.GetValue(i)?.ToString();
                                        }
                                        CSVBuilder.GenerateCSVString(csv, arrayStrings);
                                        await outFile.WriteLineAsync(csv.ToString());
                                        // Requires the parent table to have an Id column. After
                                        // the loop, this holds the Id of the last row written,
                                        // which is the highest row in sort order.
                                        lastId = reader["Id"].ToString();

                                    }
                                }
                            }
                        }
                        catch (IOException ex)
                        {
                            Log.Error(ex, "Exception while archiving data with IO exception");
                            // Only these two HResult values give DiskSpaceExceeded; any other
                            // IOException gives GenericIOError.
                            if (ex.HResult == unchecked((int)0x80070070) || ex.HResult == unchecked((int)0x80070027)) // insufficient user disk space/ insufficient disk space
                            {
                                return ArchivalStatusCode.DiskSpaceExceeded;
                            }
                            // Returning here skips the child export, so the parent file may hold a
                            // partial batch while no child rows are written.
                            return ArchivalStatusCode.GenericIOError;
                        }
                        catch (UnauthorizedAccessException ex)
                        {
                            Log.Error(ex, "Exception while archiving data with unauthorized exception");
                            // File.AppendText raises this when the process may not write to the
                            // path.
                            return ArchivalStatusCode.UserPermissionError;
                        }
                        catch (ArgumentException ex)
                        {
                            Log.Error(ex, "Exception while archiving data with argument exception");
                            // File.AppendText raises ArgumentException for an empty path or a path
                            // with invalid characters.
                            return ArchivalStatusCode.InvalidFilePathForArchival;
                        }
                    }
                    // Child rows are archived only when both a child table and a child file are
                    // given and the parent query returned rows. Otherwise only the parent table is
                    // exported.
                    if (!string.IsNullOrEmpty(childTableName) && !string.IsNullOrEmpty(childFileName) && !string.IsNullOrEmpty(lastId))
                    {
                        // Checked before the file is opened, for the same header reason as the
                        // parent file.
                        bool childFileExists = File.Exists(childFileName);

                        using (var cmd = new SqlCommand(childSelectQuery, sqlConnection))
                        {
                            // lastId holds the Id of the last parent row written above.
                            cmd.Parameters.Add("@LastId", SqlDbType.Int).Value = int.Parse(lastId);
                            using SqlDataReader reader = await cmd.ExecuteReaderAsync();
                            // The @LastId value above is parsed as a 32-bit int, so the parent Id
                            // must be numeric and within the Int32 range. A failed parse lands in
                            // the outer catch as GenericArchivalError.
                            var columnNames = GetColumnNames(reader).ToArray();
                            int numFields = columnNames.Length;
                            try
                            {
                                // Unlike the parent file, the child file is opened only when child
                                // rows exist, so an empty child result creates no file and no
                                // header.
                                if (reader.HasRows)
                                {
                                    using (StreamWriter? outFile = File.AppendText(childFileName))
                                    {
                                        if (!childFileExists)
                                        {
                                            csv.Clear();
                                            CSVBuilder.GenerateCSVString(csv, columnNames);
                                            await outFile.WriteLineAsync(csv.ToString());
                                        }
                                        string[] arrayStrings = new string[numFields];
                                        while (await reader.ReadAsync())
                                        {
                                            csv.Clear();
                                            for (int i = 0; i < numFields; i++)
                                            {
                                                arrayStrings[i] = reader.GetValue(i)?.ToString();
                                            }
                                            CSVBuilder.GenerateCSVString(csv, arrayStrings);
                                            await outFile.WriteLineAsync(csv.ToString());
                                        }
                                    }
                                }
                            }
                            catch (IOException ex)
                            {
                                Log.Error(ex, "Exception while archiving data with IO exception ");
                                if (ex.HResult == unchecked((int)0x80070070) || ex.HResult == unchecked((int)0x80070027)) // insufficient user disk space/ insufficient disk space
                                {
                                    return ArchivalStatusCode.DiskSpaceExceeded;
                                }
                                return ArchivalStatusCode.GenericIOError;
                            }
                            catch (UnauthorizedAccessException ex)
                            {
                                Log.Error(ex, "Exception while archiving data with unauthorized exception");
                                return ArchivalStatusCode.UserPermissionError;
                            }
                            catch (ArgumentException ex)
                            {
                                Log.Error(ex, "Exception while archiving data with argument exception");
                                return ArchivalStatusCode.InvalidFilePathForArchival;
                            }
                        }
                    }
                    // The using block would close the connection anyway. Success is returned only
                    // after both exports have finished without a handled error.
                    await sqlConnection.CloseAsync();
                    return ArchivalStatusCode.Success;
                }
            }
            catch (Exception ex)
            {
                // Logs both table names and both file names, because the failure may have come
                // from either the parent export or the child export.
                Log.Error(ex,
                          "Generic exception in archival for table {TableName} {ChildTableName} and file to be archived {FileName} {ChildFileName} exception",
                          tableName,
                          childTableName,
                          fileName,
                          childFileName);
                return ArchivalStatusCode.GenericArchivalError;
            }
        }

        /// <summary>
        /// Archives the full database before migrational drop asynchronous.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="numericPkPropertyName">Name of the numeric pk property.</param>
        [TestSqlCall("$connStrHistoricalDb", "file", "StateHistory", "")]
        public static async Task ArchiveFullDatabaseBeforeMigrationalDropAsync(string connectionString,
                                                                               string fileName,
                                                                               string tableName,
                                                                               string numericPkPropertyName)
        {
            // Unlike ArchiveDatabaseAsync, this method rethrows after logging, so the caller sees
            // every failure and can stop before any drop that follows.
            try
            {
                StringBuilder csv = new StringBuilder();
                Log.Debug("Archival initiated for {TableName} exported to file {FileName}", tableName, fileName);

                // Rows per query. It also serves as the stop test for the paging loop.
                const int pageSize = 25000;

                // Keyset paging: each page takes up to 25000 rows whose key is greater than the
                // last key written, in key order. The first query uses -1 and returns keys such as
                // 1 to 25000; the next query starts after 25000. No row is read twice and no
                // offset scan is needed.
                string pageQuery = $"select top ({pageSize}) * from [{tableName?.Replace("]", "]]")}] where [{numericPkPropertyName?.Replace("]", "]]")}] > @lastId order by [{numericPkPropertyName?.Replace("]", "]]")}]";

                // Starting at -1 means rows with a key of -1 or below are never exported, so the
                // key must be non-negative for a complete export.
                long lastId = -1;
                long pageItemsCount = -1;
                bool firstPage = true;

                // ZipFile.Open in Create mode creates a new archive, and it throws when the file
                // already exists. The archive is closed only after the CSV entry writer is
                // disposed, because the usings nest.
                using (var sqlConnection = new SqlConnection(connectionString))
                using (var zip = ZipFile.Open(fileName, ZipArchiveMode.Create))
                {
                    // The whole table goes into one CSV entry named after the table.
                    var entry = zip.CreateEntry(tableName + ".csv");
                    using (var zipEntryStream = entry.Open())
                    using (StreamWriter writer = new StreamWriter(zipEntryStream))
                    {
                        await sqlConnection.OpenAsync();
                        int numFields = 0;
                        // Sized once from the first page's schema and reused for every row of
                        // every page.
                        string[]? arrayStrings = null;

                        do
                        {
                            using (var cmd = new SqlCommand(pageQuery, sqlConnection))
                            {
                                // AddWithValue with a long sends a bigint parameter, so the
                                // comparison works for both int and bigint keys.
                                cmd.Parameters.AddWithValue("@lastId", lastId);
                                // Allows each page query up to 120 seconds, so a slow page on a
                                // large table does not hit the default timeout.
                                cmd.CommandTimeout = 120;

                                using (var reader = await cmd.ExecuteReaderAsync())
                                {
                                    // The header is written once, from the first page's schema,
                                    // even when the table is empty; in that case the file holds
                                    // only the header line.
                                    if (firstPage)
                                    {
                                        var columnNames = GetColumnNames(reader).ToArray();
                                        numFields = columnNames.Length;
                                        arrayStrings = new string[numFields];

                                        CSVBuilder.GenerateCSVString(csv, columnNames);
                                        await writer.WriteLineAsync(csv.ToString());
                                        firstPage = false;
                                    }

                                    // The count restarts at zero for each page. Only a full page
                                    // of 25000 keeps the loop going: with 60000 rows the pages
                                    // hold 25000, 25000 and 10000, and the short page stops it;
                                    // with exactly 50000 rows a third query returns 0 and stops
                                    // it.
                                    pageItemsCount = 0;
                                    if (reader.HasRows)
                                    {
                                        while (await reader.ReadAsync())
                                        {
                                            csv.Clear();
                                            for (int i = 0; i < numFields; i++)
                                            {
                                                arrayStrings![i] = reader.GetValue(i)?.ToString();
                                            }
                                            CSVBuilder.GenerateCSVString(csv, arrayStrings!);
                                            await writer.WriteLineAsync(csv.ToString());

                                            // The key column must parse as a long. Its last value
                                            // becomes the lower bound for the next page.
                                            lastId = long.Parse(reader[numericPkPropertyName].ToString());
                                            pageItemsCount++;
                                        }
                                    }
                                }
                            }
                        } while (pageItemsCount == pageSize);

                        await sqlConnection.CloseAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the table and file, then rethrows the original exception with its stack
                // trace kept.
                Log.Error(ex, "Failed to Archival initiated for {TableName} exported to file {FileName}", tableName, fileName);
                throw;
            }
        }

        /// <summary>
        /// Does the current SQL user have sys admin role asynchronously.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <returns>Current system user.</returns>
        [TestSqlCall("$connStrMainDb")]
        public static async Task<(bool, string)> DoesCurrentSqlUserHaveSysAdminRoleAsync(string connectionString)
        {
            using (var sqlConnection = new SqlConnection(connectionString))
            {
                await sqlConnection.OpenAsync();

                // IS_SRVROLEMEMBER returns 1 for a member, 0 for a non-member, or NULL when the
                // login or role is not valid.
                var serverRoleQuery = "SELECT IS_SRVROLEMEMBER('sysadmin', @systemUser) as isSysAdmin";
                // Runs on the same connection before the role query. Its reader is disposed inside
                // FetchCurrentSystemUserAsync, so the second command can run on this connection.
                var systemUser = await FetchCurrentSystemUserAsync(sqlConnection.CreateCommand());
                bool isSysAdmin = false;

                using (var cmd = new SqlCommand(serverRoleQuery, sqlConnection))
                {
                    // The login name is passed as a parameter rather than placed into the SQL
                    // text.
                    cmd.Parameters.Add("@systemUser", SqlDbType.NVarChar);
                    cmd.Parameters["@systemUser"].Value = systemUser;
                    using (var reader = await cmd.ExecuteReaderAsync())
                    {
                        // With no row, the result is false together with the login name.
                        if (!await reader.ReadAsync())
                        {
                            return (false, systemUser);
                        }

                        // Compared as text: a 1 gives true, while 0 or NULL (DBNull gives an empty
                        // string) both leave the result false.
                        if (reader["isSysAdmin"].ToString() == "1")
                        {
                            isSysAdmin = true;
                        }
                    }
                }

                return (isSysAdmin, systemUser);
            }
        }

        /// <summary>
        /// Overwrites the text of the command it is given and reads SYSTEM_USER, the login of the
        /// current connection. It returns an empty string when no row comes back.
        /// </summary>
        private static async Task<string?> FetchCurrentSystemUserAsync(SqlCommand cmd)
        {
            string systemUser = "";
            cmd.CommandText = "select SYSTEM_USER as systemUser";
            using (var reader = await cmd.ExecuteReaderAsync())
            {
                if (await reader.ReadAsync())
                {
                    systemUser = reader["systemUser"].ToString();
                }
            }
            return systemUser;
        }

        /// <summary>
        /// Check if a database has any tables
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="dbName">Checking database name as string</param>
        /// <returns>True if has any table otherwise False</returns>
        [TestSqlCall("$connStrMainDb", "DratavoConnectManagementServer")]
        public static async Task<bool> CheckIfDbHasAnyTableAsync(string connectionString, string dbName)
        {
            // The USE statement switches this connection to dbName, with any "]" doubled, and then
            // counts that database's tables in the dbo schema in the same batch.
            var query = $"USE [{dbName?.Replace("]", "]]")}]; SELECT count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = 'dbo'";
            bool tableExists = false;
            try
            {
                using (var sqlConnection = new SqlConnection(connectionString))
                {
                    await sqlConnection.OpenAsync();
                    using (var cmd = new SqlCommand(query, sqlConnection))
                    {
                        // Because of the USE statement, the count is taken in dbName's database
                        // rather than the one named in the connection string.
                        var reader = await cmd.ExecuteReaderAsync();

                        // The result is true only when the count is above 1: a database holding a
                        // single dbo table counts as not created, so the migrator drops it and runs
                        // every script again. Any exception is logged and also gives false.
                        if (await reader.ReadAsync() && int.TryParse(reader[0].ToString(), out var count) && count > 1)
                        {
                            tableExists = true;
                        }
                        await reader.CloseAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception in checking if table exists");
            }

            // Stays false when the count is 0 or 1, when the count cannot be parsed, or when an
            // exception was caught.
            return tableExists;
        }

        /// <summary>
        /// Query Product information table under main database if any records are there
        /// </summary>
        /// <param name="connectionString">DB connection string</param>
        /// <returns>FQDN</returns>
        [TestSqlCall("$connStrMainDb")]
        public static async Task<string?> QueryProductInformationFqdnAsync(string connectionString)
        {
            // The scalar result is cast to string?, so the fqdn column must come back as text; the
            // same holds for the two queries below.
            return (string?)await ExecQueryScalarAsync(connectionString, "SELECT TOP(1) fqdn FROM ProductInformations", null); // CT IRRLEVANT, NO LONG-TERM PUSH
        }

        /// <summary>
        /// Query Product information table under main database if any records are there
        /// </summary>
        /// <param name="connectionString">DB connection string</param>
        /// <returns>ProductVersion</returns>
        [TestSqlCall("$connStrMainDb")]
        public static async Task<string?> QueryProductInformationVersionAsync(string connectionString)
        {
            // A null result here is what the update methods below take to mean that no product
            // record exists yet.
            return (string?)await ExecQueryScalarAsync(connectionString, "SELECT TOP(1) ProductVersion FROM ProductInformations", null); // CT IRRLEVANT, NO LONG-TERM PUSH
        }

        /// <summary>
        /// Query Product information table under main database if any records are there
        /// </summary>
        /// <param name="connectionString">DB connection string</param>
        /// <returns>InstallationId</returns>
        [TestSqlCall("$connStrMainDb")]
        public static async Task<string?> QueryProductInformationInstallationIdAsync(string connectionString)
        {
            // Reads the installation id from the first row the server returns.
            return (string?)await ExecQueryScalarAsync(connectionString, "SELECT TOP(1) InstallationId FROM ProductInformations", null); // CT IRRLEVANT, NO LONG-TERM PUSH
        }

        /// <summary>
        /// Update Management service product information version, eula settings if version changed
        /// </summary>
        /// <param name="connectionString">DB connection string</param>
        /// <param name="newVersion">Current MS version</param>
        /// <param name="gitHash">GIT commit ID</param>
        public static async Task UpdateMsProductInformationVersionIfRequiredAsync(string connectionString, string newVersion, string gitHash, string fqdn) // CT IRRLEVANT, NO LONG-TERM PUSH
        {
            // The version read decides between inserting a new record and updating the existing
            // one.
            string? currentVersion = await QueryProductInformationVersionAsync(connectionString);
            if (currentVersion == null)
            {
                // create row
                var query = $"INSERT INTO ProductInformations values (newid(), '{newVersion?.Replace("'", "''")}', 0, '{gitHash?.Replace("'", "''")}', '{fqdn?.Replace("'", "''")}')";
                // The INSERT gives its values by position with no column list: a new GUID, the
                // version, EulaAccepted as 0, the git hash and the FQDN. This relies on the
                // table's column order, and a new record always starts with the EULA not accepted.
                await ExecQueryAsync(connectionString, query, null); // CT IRRLEVANT, NO LONG-TERM PUSH
            }
            else
            {
                // Logs the old version before it is overwritten.
                Log.Information("Previous Product Version: {OldVersion}", currentVersion);
                // The UPDATE has no WHERE clause, so every row is rewritten, and EULA acceptance
                // is reset to 0 only when the version changes. Single quotes are doubled because
                // the values are placed straight into the SQL text.
                var query =
                    $"UPDATE ProductInformations set ProductVersion = '{newVersion?.Replace("'", "''")}', EulaAccepted = {(currentVersion == newVersion ? "EulaAccepted" : "0")}, GitHash = '{gitHash?.Replace("'", "''")}', Fqdn = '{fqdn?.Replace("'", "''")}';";
                // For example, with stored version 1.2 and new version 1.3, the SQL text contains
                // EulaAccepted = 0; with both at 1.3 it contains EulaAccepted = EulaAccepted,
                // which keeps the current value.
                await ExecQueryAsync(connectionString, query, null); // CT IRRLEVANT, NO LONG-TERM PUSH
            }
        }

        /// <summary>
        /// Update Management service product information version, set FQDN only
        /// </summary>
        /// <param name="connectionString">DB connection string</param>
        /// <param name="fqdn">FQDN to be set</param>
        public static async Task UpdateMsProductInformationFqdnOnlyAsync(string connectionString, string fqdn) // CT IRRLEVANT, NO LONG-TERM PUSH
        {
            // The FQDN query is used only to find out whether a product record exists; its value
            // is logged as the old FQDN.
            string? currentFqdn = await QueryProductInformationFqdnAsync(connectionString);
            if (currentFqdn == null)
            {
                // This should never happen, because without product information table record this won't register
                Log.Error("Could not update MS Product Information -> FQDN. Product information record not found.");
            }
            else
            {
                Log.Information("Updating MS FQDN from: {OldFqdn} to: {Fqdn}", currentFqdn, fqdn);
                // With no WHERE clause, every row gets the new FQDN. Single quotes are doubled
                // because the value is placed into the SQL text.
                var query = "UPDATE ProductInformations set Fqdn = '" + fqdn?.Replace("'", "''") + "';";
                await ExecQueryAsync(connectionString, query, null); // CT IRRLEVANT, NO LONG-TERM PUSH
            }
        }


        /// <summary>
        /// Update File storage service product information version if changed
        /// </summary>
        /// <param name="connectionString">DB connection string</param>
        /// <param name="newVersion">Current FS version</param>
        public static async Task UpdateFsProductInformationVersionIfRequiredAsync(string connectionString, string newVersion)
        {
            // This one-value INSERT succeeds only against a ProductInformations table whose rows
            // take a single value, unlike the five-value insert used above.
            string? currentVersion = await QueryProductInformationVersionAsync(connectionString);
            if (currentVersion == null)
            {
                // create row
                var query = "INSERT INTO ProductInformations values ('" + newVersion?.Replace("'", "''") + "')";
                await ExecQueryAsync(connectionString, query, null); // CT IRRLEVANT, NO LONG-TERM PUSH
                // Returns straight after creating the record, so a new record is never followed by
                // an update.
                return;
            }

            Log.Information("Previous File Store Product Version: {OldFsVersion}" , currentVersion);
            // Runs even when the version has not changed, and with no WHERE clause it rewrites
            // every row.
            var updateQuery = "UPDATE ProductInformations set ProductVersion = '" + newVersion?.Replace("'", "''") + "'";
            await ExecQueryAsync(connectionString, updateQuery, null); // CT IRRLEVANT, NO LONG-TERM PUSH
        }

    /// <summary>
    /// Query Boss instance info from ClusterManagementServers table, if record is not found return null
    /// </summary>
    /// <param name="connStr">Connection string</param>
    /// <returns>Boss instance info or null</returns>
    /// <exception cref="ArgumentException">When record format is unexpected</exception>
    public static async Task<BossInstanceInfo?> QueryBossInstanceInfoAsync(string connStr)
    {
        // Boss records should always be here since ManagementService is responsible for registration; work like a cache here, handling arising exceptions
        BossInstanceInfo? value;
        // Only SqlException is turned into null. Other exceptions from the internal query, such as
        // a failed cast of a record value, reach the caller.
        try
        {
            value = await QueryBossInstanceInfoInternalAsync(connStr);
        }
        catch (SqlException ex)
        {
            // Can happen initially, during installation (no DB)
            Log.Warning(ex, "Exception when getting BossInstanceInfo");
            // Null here means the same as no Boss record, so callers cannot tell the two cases
            // apart.
            value = null;
        }

        return value;
    }

    /// <summary>
    /// The internal query reads the row whose ComponentMode equals the Boss value, using the enum's
    /// integer value in the SQL text.
    /// </summary>
    [TestSqlCall("$connStrMainDb")]
    private static async Task<BossInstanceInfo?> QueryBossInstanceInfoInternalAsync(string connStr)
    {
        // record format is based on ClusterManagementService registration logic, by ClusterManagementServiceComponentDefinition
        // if nothing is found or record has unexpected format we encounter exceptions
        // and will need to transfer to Boss bootstrap process to initiate StartListening Ping again
        var bossInfoQuery = $"SELECT * FROM ClusterManagementServers WHERE ComponentMode = {(int)ComponentMode.Boss}";
        // ExecQuerySingleRowAsync returns a column-keyed record; a record with no entries means no
        // row matched.
        var record = await ExecQuerySingleRowAsync(connStr, bossInfoQuery); // CT IRRLEVANT, NO LONG-TERM PUSH
        if (record.Count > 0)
        {
            // ComponentId must be a non-null string. ProductVersion is built from its string form,
            // so a malformed value throws from this construction.
            var value = new BossInstanceInfo()
            {
                ComponentId = (string)record["ComponentId"]!,
                ProductVersion = new((string)record["ProductVersion"]!)
            };

            Log.Information("Found record of Boss MS instance: {BossComponentComponentId}, version {BossComponentProductVersion}", value.ComponentId, value.ProductVersion);
            return value;
        }
        // Null tells the caller that no Boss is registered.
        Log.Information("No record of Boss MS instance, probably a standalone installation");
        return null;
    }


        /// <summary>
        /// Try to get Boss id from [ClusterManagementServerBoss] table with an info about active lock
        /// </summary>
        public static async Task<(string? id, bool isLocked)> GetBossIdWithActiveLockAsync(string connection, int? timeout = null) // CT GaranTOTORY, has TIMEOUT
        {
            // This overload owns its connection: it opens the connection, delegates to the
            // overload that takes an opened connection, and disposes it in finally even when the
            // query throws.
            SqlConnection? conn = default;

            try
            {
                conn = new SqlConnection(connection);
                await conn.OpenAsync();

                return await GetBossIdWithActiveLockAsync(conn, timeout);
            }
            finally
            {
                conn?.Dispose();
            }
        }

        /// <summary>
        /// Try to get Boss id from [ClusterManagementServerBoss] table with an info about active lock, using an opened connection
        /// </summary>
        public static async Task<(string? id, bool isLocked)> GetBossIdWithActiveLockAsync(SqlConnection connection, int? timeout = null)
        {
            // These stay null and false if the batch returns no row.
            string? bossId = null;
            bool isLocked = false;

            using (var cmd = connection.CreateCommand())
            {
                // The batch reads the first Boss id without taking locks. If any row's ActiveUntil
                // is still in the future, it reports the lock as held. Otherwise it tries a no-op
                // update with NOWAIT, which fails at once if another transaction holds the rows,
                // and the CATCH block reports that as locked too. When no row matches, the update
                // touches nothing and the result is unlocked with a NULL id.
                cmd.CommandText = @"
                declare @ComponentId nvarchar(128)
                declare @Islocked bit = 0

                select top (1) @ComponentId = ComponentId
                from ClusterManagementServerBoss with (nolock)
                where ComponentType = @ComponentType

                if exists ( select 1
                            from ClusterManagementServerBoss with (nolock)
                            where ComponentType = @ComponentType
                              and ActiveUntil > GETUTCDATE())
                begin
                    select @Islocked = 1
                end
                else
                begin

                    begin try

                        update ClusterManagementServerBoss with (nowait)
                        set [LockCheck] = 0
                        where ComponentType = @ComponentType

                        select @Islocked = 0

                    end try
                    begin catch
                        select @Islocked = 1
                    end catch

                end

                select @ComponentId as ComponentId,
                       @Islocked as IsLocked";
                // A null timeout falls back to the class's ConnectTimeoutSeconds.
                cmd.CommandTimeout = timeout ?? ConnectTimeoutSeconds;

                // The enum value is sent as an Int parameter. It selects the rows for the
                // management server component type in all three statements of the batch.
                var componentTypeParameter = new SqlParameter()
                {
                    ParameterName = "@ComponentType",
                    SqlDbType = SqlDbType.Int,
                    Direction = ParameterDirection.Input,
                    Value = ComponentType.ManagementServer
                };
                cmd.Parameters.Add(componentTypeParameter);

                using (var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false))
                {
                    // The batch always ends with one SELECT, so normally exactly one row arrives;
                    // the guard covers an empty result.
                    if (reader.HasRows)
                    {
                        await reader.ReadAsync().ConfigureAwait(false);
                        // When no Boss row matched, @ComponentId is NULL, and DBNull.ToString
                        // gives an empty string, so the returned id is then empty rather than
                        // null.
                        bossId = reader["ComponentId"].ToString();
                        // The bit variable comes back as a bool. It is never NULL because it is
                        // declared with a default of 0.
                        isLocked = (bool)reader["IsLocked"];
                    }
                }
            }

            return (bossId, isLocked);
        }

        /// <summary>
        /// Check if a table is presented into configurable schema
        /// </summary>
        /// <param name="connStr">Connection string</param>
        /// <param name="tableName">Table name</param>
        /// <returns>True if presented otherwise False</returns>
        [TestSqlCall("$connStrMainDb", "any")]
        public static async Task<bool> IsTablePresentInSchemaAsync(string connStr, string tableName)
        {
            // Matches by table name only, in any schema of the connection's database.
            // INFORMATION_SCHEMA.TABLES also lists views, so a view with that name counts as
            // present.
            const string Query = @"
              SELECT Count(*)
              FROM INFORMATION_SCHEMA.TABLES 
              WHERE TABLE_NAME = @TableName";  // GUARANTOTORY, CANCELATION IRRELEVANT, NO LONG-TERM PUSH

            try
            {
                using var connection = new SqlConnection(connStr);
                await connection.OpenAsync();
                
                using var cmd = new SqlCommand(Query, connection);
                cmd.Parameters.Add("@TableName", SqlDbType.NVarChar);
                cmd.Parameters["@TableName"].Value = tableName;

                // Count(*) returns an int, so the unboxing cast succeeds, and any count above zero
                // gives true.
                return (int)await cmd.ExecuteScalarAsync().ConfigureAwait(false) > 0;
            }
            catch (SqlException ex)
            {
                // Only SqlException is logged here; it is then rethrown so the caller still sees
                // the failure.
                Log.Error(ex, "Fail to check presence of '{TableName}' table", tableName ?? "?");
                throw;
            }
        }

        [TestSqlCall("$connStrMainDb", "any", 1)]
        public static async Task DefineMaintenanceTimeAsync(string connStr, string componentId, int maintenancePeriodSec)
        {
            // Sets the finish time to the server's current UTC time plus the given seconds. For
            // example, 300 gives a time five minutes ahead, and a negative value gives a time
            // already in the past.
            const string query = @"
              update [ClusterManagementServers]
              set MaintenanceFinishTime = DATEADD(second, @PeriodSec, GETUTCDATE())
              where ComponentId = @ComponentId";  // GUARANTOTORY, CANCELATION IRRELEVANT, NO LONG-TERM PUSH

            try
            {
                using var connection = new SqlConnection(connStr);
                await connection.OpenAsync();
                
                using var cmd = new SqlCommand(query, connection);
                cmd.Parameters.Add("@ComponentId", SqlDbType.NVarChar);
                cmd.Parameters["@ComponentId"].Value = componentId;
                cmd.Parameters.Add("@PeriodSec", SqlDbType.Int);
                cmd.Parameters["@PeriodSec"].Value = maintenancePeriodSec;

                // No error is raised when no row has the given ComponentId; the update just
                // changes nothing.
                await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
            }
            catch (SqlException ex)
            {
                // The exception is rethrown after logging, like the other maintenance methods
                // below.
                Log.Error(ex, "Fail to define a maintenance time ({MaintenancePeriodSec} sec) for {ComponentId}", maintenancePeriodSec, componentId ?? "?");
                throw;
            }
        }

        /// <summary>
        /// Same update as DefineMaintenanceTimeAsync, but it selects rows by the Boss component
        /// mode instead of by id, so every row in Boss mode gets the same finish time.
        /// </summary>
        public static async Task DefineMaintenanceTimeForBossAsync(string connStr, int maintenancePeriodSec)
        {
            const string query = @"
              update [ClusterManagementServers]
              set MaintenanceFinishTime = DATEADD(second, @PeriodSec, GETUTCDATE())
              where ComponentMode = @componentMode";  // GUARANTOTORY, CANCELATION IRRELEVANT, NO LONG-TERM PUSH

            try
            {
                using var connection = new SqlConnection(connStr);
                await connection.OpenAsync();
                
                using var cmd = new SqlCommand(query, connection);
                cmd.Parameters.Add("@PeriodSec", SqlDbType.Int);
                cmd.Parameters["@PeriodSec"].Value = maintenancePeriodSec;
                cmd.Parameters.Add("@componentMode", SqlDbType.Int);
                // The enum is sent as its integer value to match the ComponentMode column.
                cmd.Parameters["@componentMode"].Value = (int)ComponentMode.Boss;

                await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
            }
            catch (SqlException ex)
            {
                Log.Error(ex, "Fail to define a maintenance time ({MaintenancePeriodSec} sec) for Boss", maintenancePeriodSec);
                throw;
            }
        }

        [TestSqlCall("$connStrMainDb", "any", 1)]
        public static async Task CleanMaintenanceTimesAsync(string connStr)
        {
            // With no WHERE clause, this clears the maintenance finish time of every registered
            // component at once.
            const string query = @"
              update [ClusterManagementServers]
              set MaintenanceFinishTime = NULL";  // GUARANTOTORY, CANCELATION IRRELEVANT, NO LONG-TERM PUSH

            try
            {
                using var connection = new SqlConnection(connStr);
                await connection.OpenAsync();
                
                using var cmd = new SqlCommand(query, connection);
                await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
            }
            catch (SqlException ex)
            {
                Log.Error(ex, "Fail to define a clean maintenance time");
                throw;
            }
        }

        [TestSqlCall("$connStrMainDb", "")]
        public static async Task CleanMaintenanceTimeAsync(string connStr, string componentId)
        {
            // Clears the finish time only for the given component; other rows keep their values.
            const string query = @"
              update [ClusterManagementServers]
              set MaintenanceFinishTime = NULL
              where ComponentId = @ComponentId";  // GUARANTOTORY, CANCELATION IRRELEVANT, NO LONG-TERM PUSH

            try
            {
                using var connection = new SqlConnection(connStr);
                await connection.OpenAsync();
                
                using var cmd = new SqlCommand(query, connection);
                cmd.Parameters.Add("@ComponentId", SqlDbType.NVarChar);
                cmd.Parameters["@ComponentId"].Value = componentId;

                // An id that matches no row affects nothing and raises no error.
                await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
            }
            catch (SqlException ex)
            {
                Log.Error(ex, "Fail to clean a maintenance time for {ComponentId}", componentId ?? "?");
                throw;
            }
        }
    }
}
