/*
 * Exports SQL Server rows to CSV files and reads or writes product, boss and maintenance records
 * in shared tables. Two exporters stream query results through CSVBuilder. One appends a capped,
 * ordered batch of parent rows, plus their child rows, to plain files and maps failures to
 * ArchivalStatusCode values. The other pages through a whole table by numeric key into a single
 * zip entry. Role checks read SYSTEM_USER and IS_SRVROLEMEMBER, and most other methods open their
 * own connection for one short command, some through ExecQueryAsync, ExecQueryScalarAsync or
 * ExecQuerySingleRowAsync.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Serilog;
using Dratavo.IoT.Common.Archival;
using Dratavo.IoT.Common.Databases;

namespace Dratavo.IoT.Common
{
  public static partial class SQLHelper
  {
    /// <summary>
    /// Appends up to rowsToArchive rows of tableName, ordered by sortProperty, as CSV lines to
    /// fileName. It then appends the child rows whose foreignIdProperty is at most the last
    /// exported Id to childFileName. Rows are only read, never removed. File and argument faults
    /// during writing map to specific status codes, and any other exception, SQL errors included,
    /// ends in GenericArchivalError through the outer catch.
    /// </summary>
    [TestSqlCall("$connStrHistoricalDb", 1, "file", "StateHistory", null, null)]
    // ReSharper disable once MethodOverloadWithOptionalParameter
    public static async Task<ArchivalStatusCode> ArchiveDatabaseAsync(string connectionString, int rowsToArchive, string fileName, string tableName, string sortProperty, string? childTableName = null, string? childFileName = null, string? foreignIdProperty = null)
    {
      try
      {
        // One builder is cleared and refilled for each header and row line in both files, so every
        // write must follow a Clear.
        StringBuilder csv = new StringBuilder();
        Log.Debug("Archival initiated for {TableName} {ChildTableName} with {RowsToArchive} rows to be archived and exported to file {FileName} {ChildFileName}",
          tableName, childTableName, rowsToArchive, fileName, childFileName);
        // Doubling each "]" keeps a table or column name inside a single bracketed identifier; the
        // row cap goes in as a parameter instead of text.
        string selectQuery =
          $"select top (@rowsToArchive)* from [{tableName?.Replace("]", "]]")}] order by [{sortProperty?.Replace("]", "]]")}]";
        // Built up front even when no child export follows; @LastId is bound only when it does.
        string childSelectQuery = $"select * from [{childTableName?.Replace("]", "]]")}] where [{foreignIdProperty?.Replace("]", "]]")}] <= @LastId";
        // Stays empty when no parent row is read, and the empty value later skips the child
        // export.
        string lastId = string.Empty;
        // Checked before AppendText creates the file, so the header line is written only into a
        // file this call starts.
        bool fileExists = File.Exists(fileName);

        using (var sqlConnection = new SqlConnection(connectionString))
        {
          await sqlConnection.OpenAsync();
          var cmd = new SqlCommand(selectQuery, sqlConnection);
          using (cmd)
          {
            cmd.Parameters.Add("@rowsToArchive", SqlDbType.Int).Value = rowsToArchive;

            using (var reader = await cmd.ExecuteReaderAsync())
            {
              // Column names come from the reader's schema, so the header and each row carry the
              // same column count and order.
              var columnNames = GetColumnNames(reader).ToArray();
              var numFields = columnNames.Length;
              try
              {
                // Reused for every row; each slot is overwritten before the row is formatted, so
                // no value carries over from the previous row.
                string[] arrayStrings = new string[numFields];
                await using (var outFile = File.AppendText(fileName))
                {
                  // A file that already exists keeps its earlier header and only gains rows, so
                  // repeated calls grow one CSV. A new file gets its header even when no rows
                  // follow.
                  if (!fileExists)
                  {
                    csv.Clear();
                    CSVBuilder.GenerateCSVString(csv, columnNames);
                    await outFile.WriteLineAsync(csv.ToString());
                  }

                  if (reader.HasRows)
                  {
                    //Iterating through each row and write to csv file
                    while (await reader.ReadAsync())
                    {
                      csv.Clear();
                      for (int i = 0; i < numFields; i++) //iterating through each column and adding them to comma seperated string
                      {
                        // A database NULL arrives as DBNull, whose text is empty, so it becomes an
                        // empty CSV field.
                        arrayStrings[i] = reader.GetValue(i)?.ToString();
                      }

                      CSVBuilder.GenerateCSVString(csv, arrayStrings);
                      await outFile.WriteLineAsync(csv.ToString());
                      // Always read from a column named Id, not from sortProperty, so after the
                      // loop it holds the Id of the last row written. Example: with rowsToArchive
                      // 3 and rows with Id 10, 11 and 12, it ends as "12".
                      lastId = (reader["Id"].ToString())!;
                    }
                  }
                }
              }
              catch (IOException ioException)
              {
                Log.Error(ioException, "Exception while archiving data with IO exception");
                //To get the exact reason for the exception, As it's not easy to find out specific exception.
                //https://docs.microsoft.com/en-us/dotnet/standard/io/handling-io-errors
                //Following are error code from https://docs.microsoft.com/en-us/windows/win32/debug/system-error-codes--0-499-
                //0x80070027 : ERROR_HANDLE_DISK_FULL	39 (0x27), The disk is full.
                //0x80070070 : ERROR_DISK_FULL	112 (0x70), There is not enough space on the disk.
                if ((uint)ioException.HResult == 0x80070027 || (uint)ioException.HResult == 0x80070070)
                {
                  return ArchivalStatusCode.DiskSpaceExceeded;
                }

                // Any other IO failure during the parent write is reported as a generic IO error.
                return ArchivalStatusCode.GenericIOError;
              }
              catch (UnauthorizedAccessException ue)
              {
                Log.Error(ue, "Exception while archiving data with unauthorized exception");
                return ArchivalStatusCode.UserPermissionError;
              }
              catch (ArgumentException ae)
              {
                Log.Error(ae, "Exception while archiving data with argument exception");
                // ArgumentException, which includes ArgumentNullException, comes from AppendText
                // rejecting the path, such as an empty or null fileName.
                return ArchivalStatusCode.InvalidFilePathForArchival;
              }
            }
          }

          // Child export runs only when both the child table and the child file are given and
          // parent rows were read. Otherwise the parent export alone is a success.
          if (!string.IsNullOrEmpty(childTableName) && !string.IsNullOrEmpty(childFileName) && !string.IsNullOrEmpty(lastId))
          {
            // Read before the child file is opened, for the same header rule as the parent file.
            bool childFileExists = File.Exists(childFileName);
            // The parent command was disposed by its using block, so a fresh command is assigned
            // to the same variable on the still-open connection.
            cmd = new SqlCommand(childSelectQuery, sqlConnection);
            using (cmd)
            {
              // The Id text from the parent loop must parse as an int. Non-numeric or out-of-range
              // text throws FormatException or OverflowException, which only the outer catch
              // handles. Example: lastId "12" matches every child row whose key is 12 or less,
              // with no lower bound.
              cmd.Parameters.Add("@LastId", SqlDbType.Int).Value = int.Parse(lastId);
              using (var childReader = await cmd.ExecuteReaderAsync())
              {
                var childColumnNames = GetColumnNames(childReader).ToArray();
                var numFields = childColumnNames.Length;
                try
                {
                  // The child file is opened only when rows exist, so an empty child result
                  // neither creates the file nor writes a header.
                  if (childReader.HasRows)
                  {
                    await using (var outFile = File.AppendText(childFileName))
                    {
                      if (!childFileExists)
                      {
                        csv.Clear();
                        CSVBuilder.GenerateCSVString(csv, childColumnNames);
                        await outFile.WriteLineAsync(csv.ToString());
                      }

                      string[] arrayStrings = new string[numFields];

                      //Iterating through each row and write to csv file
                      while (await childReader.ReadAsync())
                      {
                        csv.Clear();
                        for (int i = 0;
                          i < numFields;
                          i++) //iterating through each column and adding them to comma seperated string
                        {
                          arrayStrings[i] = childReader.GetValue(i)?.ToString();
                        }

                        CSVBuilder.GenerateCSVString(csv, arrayStrings);
                        await outFile.WriteLineAsync(csv.ToString());
                      }
                    }
                  }
                }
                catch (IOException ioException)
                {
                  Log.Error(ioException, "Exception while archiving data with IO exception ");
                  //To get the exact reason for the exception, As it's not easy to find out specific exception.
                  //https://docs.microsoft.com/en-us/dotnet/standard/io/handling-io-errors
                  //Following are error code from https://docs.microsoft.com/en-us/windows/win32/debug/system-error-codes--0-499-
                  //0x80070027 : ERROR_HANDLE_DISK_FULL	39 (0x27), The disk is full.
                  //0x80070070 : ERROR_DISK_FULL	112 (0x70), There is not enough space on the disk.
                  if ((uint) ioException.HResult == 0x80070027 || (uint) ioException.HResult == 0x80070070)
                  {
                    return ArchivalStatusCode.DiskSpaceExceeded;
                  }

                  return ArchivalStatusCode.GenericIOError;
                }
                catch (UnauthorizedAccessException ue)
                {
                  Log.Error(ue, "Exception while archiving data with unauthorized exception");
                  return ArchivalStatusCode.UserPermissionError;
                }
                catch (ArgumentException ae)
                {
                  Log.Error(ae, "Exception while archiving data with argument exception");
                  return ArchivalStatusCode.InvalidFilePathForArchival;
                }
              }
            }
          }

          // Reached after both exports, or after the parent export alone when the child step was
          // skipped; disposing the connection would also close it.
          await sqlConnection.CloseAsync();
          return ArchivalStatusCode.Success;
        }
      }
      catch (Exception e)
      {
        Log.Error(e, "Generic exception in archival for table {TableName} {ChildTableName} and file to be archived {FileName} {ChildFileName} exception",
          tableName, childTableName, fileName, childFileName);
        return ArchivalStatusCode.GenericArchivalError;
      }
    }

    /// <summary>
    /// Writes the whole table to a new zip archive holding one entry named after the table. It
    /// pages by numericPkPropertyName in ascending order, so no page re-reads earlier rows. Unlike
    /// the batch exporter, every failure is logged and rethrown to the caller.
    /// </summary>
    [TestSqlCall("$connStrHistoricalDb", "file", "StateHistory", "")]
    public static async Task ArchiveFullDatabaseBeforeMigrationalDropAsync(string connectionString, string fileName, string tableName, string numericPkPropertyName)
    {
      // The page size; a page shorter than this ends the loop.
      const long pageMaxSize = 25000;
      try
      {
        var csv = new StringBuilder();
        Log.Debug("Archival initiated for {TableName} exported to file {FileName}", tableName, fileName);
        // The doubled braces leave a {0} placeholder in the text, and string.Format fills it with
        // the last key of each page. Example: the first page asks for keys above -1, and the next
        // asks for keys above the last key of the first page.
        var pageQuery = $"select top ({pageMaxSize}) * from [{tableName?.Replace("]", "]]")}] where [{numericPkPropertyName?.Replace("]", "]]")}] > {{0}} order by [{numericPkPropertyName?.Replace("]", "]]")}]";
        // -1 places the first page below any non-negative key; rows with keys of -1 or lower never
        // match.
        long lastId = -1;
        long pageItemsCount = -1;
        bool firstPage = true;

        using (var sqlConnection = new SqlConnection(connectionString))
        {
          // ZipArchiveMode.Create opens the path as a new file, so an existing file at fileName
          // makes this throw before any query runs.
          using (var zip = ZipFile.Open(fileName, ZipArchiveMode.Create))
          {
            var entry = zip.CreateEntry(tableName + ".csv");
            using (var zipEntryStream = entry.Open())
            {
              using (var writer = new StreamWriter(zipEntryStream))
              {
                // The connection opens only after the archive and its entry stream exist.
                await sqlConnection.OpenAsync();
                var numFields = 0;
                string[]? arrayStrings = null;

                do
                {
                  // The key is a long formatted into the query text, so no parameter is bound for
                  // it.
                  var query = string.Format(pageQuery, lastId);
                  using (var cmd = new SqlCommand(query, sqlConnection))
                  {
                    // Each page query may run for up to 120 seconds.
                    cmd.CommandTimeout = 120;
                    using (var reader = await cmd.ExecuteReaderAsync())
                    {
                      // Column names are read from the first page's reader only, so an empty table
                      // still gets a header line.
                      if (firstPage)
                      {
                        var columnNames = GetColumnNames(reader).ToArray();
                        numFields = columnNames.Length;
                        arrayStrings = new string[numFields];

                        CSVBuilder.GenerateCSVString(csv, columnNames);
                        await writer.WriteLineAsync(csv.ToString());
                        firstPage = false;
                      }

                      // Reset for each page, and a full page of 25000 rows asks for another.
                      // Example: 60000 rows give pages of 25000, 25000 and 10000, and the third
                      // page ends the loop. Exactly 50000 rows cost one more query, which returns
                      // nothing.
                      pageItemsCount = 0;
                      if (reader.HasRows)
                      {
                        //Iterating through each row and write to csv file
                        while (await reader.ReadAsync())
                        {
                          csv.Clear();
                          for (int i = 0;
                            i <
                            numFields; //iterating through each column and adding them to comma separated string
                            i++)
                          {
                            // arrayStrings is allocated on the first page, which always runs
                            // first, so it is set by the time any row is read.
                            arrayStrings![i] = reader.GetValue(i)?.ToString();
                          }

                          CSVBuilder.GenerateCSVString(csv, arrayStrings!);

                          await writer.WriteLineAsync(csv.ToString());
                          // The key column must parse as a long, and its value becomes the lower
                          // bound of the next page.
                          lastId = long.Parse((string) reader[numericPkPropertyName].ToString()!);
                          pageItemsCount++;
                        }
                      }
                    }
                  }
                } while (pageItemsCount == pageMaxSize);

                await sqlConnection.CloseAsync();
              }
            }
          }
        }
      }
      catch (Exception e)
      {
        // Logs the table and file, then rethrows the same exception so the caller sees the
        // failure.
        Log.Error(e, "Failed to Archival initiated for {TableName} exported to file {FileName}", tableName, fileName);
        throw;
      }
    }

    /// <summary>
    /// Asks the server whether the login reported by SYSTEM_USER holds the sysadmin server role.
    /// The name is fetched first on the same open connection, then passed to IS_SRVROLEMEMBER as a
    /// parameter.
    /// </summary>
    [TestSqlCall("$connStrMainDb")]
    public static async Task<(bool isSysAdmin, string systemUser)> DoesCurrentSqlUserHaveSysAdminRoleAsync(string connectionString)
    {
      using (var sqlConnection = new SqlConnection(connectionString))
      {
        await sqlConnection.OpenAsync();
        string serverRoleQuery =
          "SELECT IS_SRVROLEMEMBER('sysadmin', @systemUser) as isSysAdmin";

        string systemUser = await FetchCurrentSystemUserAsync(sqlConnection.CreateCommand());
        bool isSysAdmin = false;
        using (var cmd = new SqlCommand(serverRoleQuery, sqlConnection))
        {
          // Bound as NVarChar, so a login name containing quotes needs no escaping.
          cmd.Parameters.Add("@systemUser", SqlDbType.NVarChar);
          cmd.Parameters["@systemUser"].Value = systemUser;
          using (var reader = await cmd.ExecuteReaderAsync())
          {
            // No row means no answer, which counts as not sysadmin.
            if (!await reader.ReadAsync())
            {
              return (false, systemUser);
            }

            //IS_SRVROLEMEMBER returns 1 for a member, 0 for a non-member and NULL for invalid input, see https://docs.microsoft.com/en-us/sql/t-sql/functions/is-srvrolemember-transact-sql?view=sql-server-ver15
            var sysAdmin = (string) reader["isSysAdmin"].ToString()!;
            // A NULL answer becomes empty text and, like 0, leaves isSysAdmin false.
            if (sysAdmin == "1")
            {
              isSysAdmin = true;
            }
          }
        }

        return (isSysAdmin, systemUser);
      }
    }

    /// <summary>
    /// Returns the SYSTEM_USER name, whether the connection's login is sysadmin, and the Windows
    /// groups in its login token. The last two come from one batch with two result sets. The group
    /// list returned here is never null, although the type allows it.
    /// </summary>
    [TestSqlCall("$connStrMainDb")]
    public static async Task<(bool isSysAdmin, string systemUser, List<string>?errors)> DoesCurrentWindowsUserHasSysAdminRoleAsync(string connectionString)
    {
      using var sqlConnection = new SqlConnection(connectionString);
      await sqlConnection.OpenAsync();
      string systemUserQuery = "select SYSTEM_USER as systemUser";

      string systemUser = "";
      using (var cmd = new SqlCommand(systemUserQuery, sqlConnection))
      {
        using (var reader = await cmd.ExecuteReaderAsync())
        {
          // When no row comes back, the user name stays empty.
          if (await reader.ReadAsync())
          {
            systemUser = (string) reader["systemUser"].ToString()!;
          }
        }
      }

      string serverRoleQuery =
        "SELECT IS_SRVROLEMEMBER('sysadmin') AS IsAdmin;\r\nSELECT name FROM sys.login_token WHERE type = 'WINDOWS GROUP';";
      bool isSysAdmin = false;
      var groups = new List<string>();
      using (var cmd = new SqlCommand(serverRoleQuery, sqlConnection))
      {
        using (var reader = await cmd.ExecuteReaderAsync())
        {
          if (await reader.ReadAsync())
          {
            // IS_SRVROLEMEMBER without a login checks the connection's own login, Windows groups
            // included. It returns 1, 0 or NULL; only 1 counts as sysadmin.
            isSysAdmin = reader["IsAdmin"].ToString() == "1";
          }

          // The Windows groups of the login's token, which the caller names when the role is
          // missing.
          await reader.NextResultAsync();
          while (await reader.ReadAsync())
          {
            groups.Add(reader.GetString(0));
          }
        }
      }

      return (isSysAdmin, systemUser, groups);
    }

    /// <summary>
    /// Runs SYSTEM_USER on the given command and returns its text, or an empty string when no row
    /// comes back. The caller's command is reused by overwriting its text.
    /// </summary>
    private static async Task<string> FetchCurrentSystemUserAsync(SqlCommand cmd)
    {
      string systemUser = "";
      cmd.CommandText = "select SYSTEM_USER as systemUser";
      using (var reader = await cmd.ExecuteReaderAsync())
      {
        if (await reader.ReadAsync())
        {
          systemUser = (string) reader["systemUser"].ToString()!;
        }
      }

      return systemUser;
    }

    /// <summary>
    /// Switches the connection to dbName and counts that database's tables in the dbo schema. It
    /// returns true only when the count is above one, so a database with exactly one dbo table
    /// gives false. Any failure, such as an unknown database, is logged and reported as false.
    /// </summary>
    [TestSqlCall("$connStrMainDb", "DratavoConnectManagementServer")]
    public static async Task<bool> CheckIfDbHasAnyTableAsync(string connectionString, string dbName)
    {
      string query = "USE [" + dbName?.Replace("]", "]]") + "]; SELECT count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = 'dbo'";
      bool tableExists = false;
      try
      {
        using (var sqlConnection = new SqlConnection(connectionString))
        {
          await sqlConnection.OpenAsync();
          using (var cmd = new SqlCommand(query, sqlConnection))
          {
            var reader = await cmd.ExecuteReaderAsync();
            if (await reader.ReadAsync())
            {
              // A count that fails to parse leaves size at 0.
              int.TryParse(reader[0].ToString(), out var size);
              if (size > 1)
              {
                tableExists = true;
              }
            }

            await reader.CloseAsync();
          }
        }
      }
      catch (Exception e)
      {
        Log.Error(e, "Exception in checking if table exists");
      }

      return tableExists;
    }

    /// <summary>
    /// TOP(1) without an order reads whichever row the server returns first. The update methods
    /// below write every row alike.
    /// </summary>
    [TestSqlCall("$connStrMainDb")]
    public static async Task<string?> QueryProductInformationFqdnAsync(string connectionString)
    {
      var result = (string?) await ExecQueryScalarAsync(connectionString, "SELECT TOP(1) fqdn FROM ProductInformations");
      return result;
    }

    [TestSqlCall("$connStrMainDb")]
    public static async Task<string?> QueryProductInformationVersionAsync(string connectionString)
    {
      var result = (string?) await ExecQueryScalarAsync(connectionString, "SELECT TOP(1) ProductVersion FROM ProductInformations");
      return result;
    }

    [TestSqlCall("$connStrMainDb")]
    public static async Task<string?> QueryProductInformationInstallationIdAsync(string connectionString)
    {
      var result = (string?) await ExecQueryScalarAsync(connectionString, "SELECT TOP(1) InstallationId FROM ProductInformations");
      return result;
    }

    /// <summary>
    /// Inserts a product information row when no version is read; otherwise it rewrites version,
    /// git hash and fqdn on every row. Values are embedded as SQL literals, with each single quote
    /// doubled so the text stays inside its literal.
    /// </summary>
    public static async Task UpdateMsProductInformationVersionIfRequiredAsync(string connectionString, string newVersion,
      string gitHash, string fqdn)
    {
      var existingVersion = await QueryProductInformationVersionAsync(connectionString);
      // The EULA flag is written as 0 on insert, and on update only when the version changes, so
      // a version change clears an earlier acceptance.
      string addEula = "0";
      if (existingVersion == null)
      {
        //if product version table exist, add the reecord
        string query = $"INSERT INTO ProductInformations values (newid(), '{newVersion?.Replace("'", "''")}', {addEula}, '{gitHash?.Replace("'", "''")}', '{fqdn?.Replace("'", "''")}')";
        // The insert lists values by position: a newid() key, the version, the EULA flag, the git
        // hash and the fqdn. It therefore depends on the table's column order.
        await ExecQueryAsync(connectionString, query);
      }
      else
      {
        Log.Information("Previous Product Version: {OldVersion}", existingVersion);
        // Example: a stored "2.1" with a new "2.1" keeps EulaAccepted as it is; a new "2.2" sets
        // it to 0.
        var query =
          $"UPDATE ProductInformations set ProductVersion = '{newVersion?.Replace("'", "''")}', EulaAccepted = {(existingVersion == newVersion ? "EulaAccepted" : addEula)}, GitHash = '{gitHash?.Replace("'", "''")}', Fqdn = '{fqdn?.Replace("'", "''")}';";
        await ExecQueryAsync(connectionString, query);
      }
    }

    /// <summary>
    /// Changes only the fqdn, on every row, and only when the fqdn read returns a value. Otherwise
    /// it logs an error and writes nothing.
    /// </summary>
    public static async Task UpdateMsProductInformationFqdnOnlyAsync(string connectionString, string fqdn)
    {
      var existingVersion = await QueryProductInformationFqdnAsync(connectionString);
      if (existingVersion == null)
      {
        Log.Error("Could not update MS Product Information -> FQDN. Product information record not found.");
        return;
      }

      Log.Information("Updating MS FQDN from: {OldFqdn} to: {Fqdn}", existingVersion, fqdn);
      var query = $"UPDATE ProductInformations set Fqdn = '{fqdn?.Replace("'", "''")}';";
      await ExecQueryAsync(connectionString, query);
    }

    /// <summary>
    /// The file store counterpart: its insert supplies one value, the version, and its update sets
    /// ProductVersion alone on every row.
    /// </summary>
    public static async Task UpdateFsProductInformationVersionIfRequiredAsync(string connectionString, string newVersion)
    {
      var existingVersion = await QueryProductInformationVersionAsync(connectionString);
      if (existingVersion == null)
      {
        //if product version table exist, add the reecord
        string query = $"INSERT INTO ProductInformations values ('{newVersion?.Replace("'", "''")}')";
        await ExecQueryAsync(connectionString, query);
      }
      else
      {
        Log.Information("Previous File Store Product Version: {OldFsVersion}", existingVersion);
        var query = $"UPDATE ProductInformations set ProductVersion = '{newVersion?.Replace("'", "''")}'";
        await ExecQueryAsync(connectionString, query);
      }
    }

    /// <summary>
    /// Wraps the boss lookup so that SQL errors, such as a missing table, are logged as warnings
    /// and returned as null; other exceptions still propagate.
    /// </summary>
    public static async Task<BossInstanceInfo?> QueryBossInstanceInfoAsync(string connStr)
    {
      try
      {
        return await QueryBossInstanceInfoInternalAsync(connStr);
      }
      catch (SqlException sqlEx)
      {
        Log.Warning(sqlEx, "Exception when getting BossInstanceInfo");
      }

      return null;
    }

    /// <summary>
    /// Reads the ClusterManagementServers row whose ComponentMode is 2 and builds the boss info
    /// from its ComponentId and ProductVersion, casting both to strings. An empty record is taken
    /// as no such row, and null is returned.
    /// </summary>
    [TestSqlCall("$connStrMainDb")]
    private static async Task<BossInstanceInfo?> QueryBossInstanceInfoInternalAsync(string connStr)
    {
      var query = "SELECT * FROM ClusterManagementServers WHERE ComponentMode = 2";
      var record = await ExecQuerySingleRowAsync(connStr, query);
      if (record.Count > 0)
      {
        var info = new BossInstanceInfo
        {
          ComponentId = (string) record["ComponentId"],
          ProductVersion = new ProductVersion((string) record["ProductVersion"])
        };
        Log.Information("Found record of Boss MS instance: {BossComponentComponentId}, version {BossComponentProductVersion}",
          info.ComponentId, info.ProductVersion);
        return info;
      }

      Log.Information("No record of Boss MS instance, probably a standalone installation");
      return null;
    }

    /// <summary>
    /// Opens a connection from the string and delegates to the overload below; the connection is
    /// disposed once the result is returned.
    /// </summary>
    public static async Task<(string? ComponentId, bool IsLocked)> GetBossIdWithActiveLockAsync(
      string connection,
      int? timeout = null)
    {
      using var conn = new SqlConnection(connection);
      await conn.OpenAsync();
      return await GetBossIdWithActiveLockAsync(conn, timeout);
    }

    /// <summary>
    /// One batch reports the first boss ComponentId for the management server type and whether the
    /// boss lock is held. The lock counts as held when any row for that type has ActiveUntil in the
    /// future. Otherwise an UPDATE with the NOWAIT hint probes for row locks. If another session
    /// holds one, the update fails at once and the catch reports the lock as held.
    /// </summary>
    public static async Task<(string? ComponentId, bool IsLocked)> GetBossIdWithActiveLockAsync(
      SqlConnection connection,
      int? timeout = null)
    {
      string? bossId = null;
      bool isLocked = false;

      using var cmd = connection.CreateCommand();
      // The assignment selects and the UPDATE return no result set, so the final select is the
      // only result set the reader sees.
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

      // With no timeout given, the command uses ConnectTimeoutSeconds.
      cmd.CommandTimeout = timeout ?? ConnectTimeoutSeconds;
      var param = new SqlParameter
      {
        ParameterName = "@ComponentType",
        SqlDbType = SqlDbType.Int,
        Direction = ParameterDirection.Input,
        Value = ComponentType.ManagementServer
      };

      cmd.Parameters.Add(param);

      using var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false);

      if (reader.HasRows)
      {
        await reader.ReadAsync().ConfigureAwait(false);
        bossId = reader["ComponentId"].ToString();
        // The bit column unboxes to bool. Example: with no row for the type, the existence check
        // fails, and the update touches nothing and succeeds. The method then returns an empty
        // string, the text of the DBNull ComponentId, with IsLocked false.
        isLocked = (bool) reader["IsLocked"];
      }

      return (bossId, isLocked);
    }

    /// <summary>
    /// Counts entries of that name in INFORMATION_SCHEMA.TABLES, which covers tables and views in
    /// every schema, and returns true for one or more. SQL errors are logged and rethrown.
    /// </summary>
    [TestSqlCall("$connStrMainDb", "any")]
    public static async Task<bool> IsTablePresentInSchemaAsync(string connStr, string tableName)
    {
      var query = @"
              SELECT Count(*)
              FROM INFORMATION_SCHEMA.TABLES 
              WHERE TABLE_NAME = @TableName";

      try
      {
        using var sqlConnection = new SqlConnection(connStr);
        await sqlConnection.OpenAsync();

        using var cmd = new SqlCommand(query, sqlConnection);
        cmd.Parameters.Add("@TableName", SqlDbType.NVarChar);
        cmd.Parameters["@TableName"].Value = tableName;

        // COUNT(*) yields an int, which the cast unboxes before the comparison.
        return (int) await cmd.ExecuteScalarAsync().ConfigureAwait(false) > 0;
      }
      catch (SqlException sqlEx)
      {
        Log.Error(sqlEx, "Fail to check presence of '{TableName}' table", tableName ?? "?");
        throw;
      }
    }

    /// <summary>
    /// Sets one component's maintenance finish time to the current UTC time plus
    /// maintenancePeriodSec; for example, 600 puts it ten minutes ahead. An unknown componentId
    /// updates nothing and raises no error.
    /// </summary>
    [TestSqlCall("$connStrMainDb", "any", 1)]
    public static async Task DefineMaintenanceTimeAsync(string connStr, string componentId, int maintenancePeriodSec)
    {
      var query = @"
              update [ClusterManagementServers]
              set MaintenanceFinishTime = DATEADD(second, @PeriodSec, GETUTCDATE())
              where ComponentId = @ComponentId";

      try
      {
        using var sqlConnection = new SqlConnection(connStr);
        await sqlConnection.OpenAsync();

        using var cmd = new SqlCommand(query, sqlConnection);
        cmd.Parameters.Add("@ComponentId", SqlDbType.NVarChar);
        cmd.Parameters["@ComponentId"].Value = componentId;
        cmd.Parameters.Add("@PeriodSec", SqlDbType.Int);
        cmd.Parameters["@PeriodSec"].Value = maintenancePeriodSec;

        await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
      }
      catch (SqlException sqlEx)
      {
        Log.Error(sqlEx, "Fail to define a maintenance time ({MaintenancePeriodSec} sec) for {ComponentId}",
          maintenancePeriodSec, componentId ?? "?");
        throw;
      }
    }

    /// <summary>
    /// Same as above, but for every row with ComponentMode 2, the mode the boss lookup reads.
    /// </summary>
    public static async Task DefineMaintenanceTimeForBossAsync(string connStr, int maintenancePeriodSec)
    {
      var query = @"
              update [ClusterManagementServers]
              set MaintenanceFinishTime = DATEADD(second, @PeriodSec, GETUTCDATE())
              where ComponentMode = 2";

      try
      {
        using var sqlConnection = new SqlConnection(connStr);
        await sqlConnection.OpenAsync();

        using var cmd = new SqlCommand(query, sqlConnection);
        cmd.Parameters.Add("@PeriodSec", SqlDbType.Int);
        cmd.Parameters["@PeriodSec"].Value = maintenancePeriodSec;

        await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
      }
      catch (SqlException sqlEx)
      {
        Log.Error(sqlEx, "Fail to define a maintenance time ({MaintenancePeriodSec} sec) for Boss", maintenancePeriodSec);
        throw;
      }
    }

    /// <summary>
    /// Clears the finish time on every row, with errors logged and rethrown.
    /// </summary>
    [TestSqlCall("$connStrMainDb", "any", 1)]
    public static async Task CleanMaintenanceTimesAsync(string connStr)
    {
      var query = @"
              update [ClusterManagementServers]
              set MaintenanceFinishTime = NULL";

      try
      {
        using var sqlConnection = new SqlConnection(connStr);
        await sqlConnection.OpenAsync();

        using var cmd = new SqlCommand(query, sqlConnection);
        await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
      }
      catch (SqlException sqlEx)
      {
        Log.Error(sqlEx, "Fail to define a clean maintenance time");
        throw;
      }
    }

    /// <summary>
    /// Clears the finish time of the one component matching componentId.
    /// </summary>
    [TestSqlCall("$connStrMainDb", "")]
    public static async Task CleanMaintenanceTimeAsync(string connStr, string componentId)
    {
      var query = @"
              update [ClusterManagementServers]
              set MaintenanceFinishTime = NULL
              where ComponentId = @ComponentId";

      try
      {
        using var sqlConnection = new SqlConnection(connStr);
        await sqlConnection.OpenAsync();

        using var cmd = new SqlCommand(query, sqlConnection);
        cmd.Parameters.Add("@ComponentId", SqlDbType.NVarChar);
        cmd.Parameters["@ComponentId"].Value = componentId;

        await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
      }
      catch (SqlException sqlEx)
      {
        Log.Error(sqlEx, "Fail to clean a maintenance time for {ComponentId}", componentId ?? "?");
        throw;
      }
    }
  }
}
