/*
 * Provides static SQL Server helpers built on Microsoft.Data.SqlClient, where each public method
 * opens its own SqlConnection from the given connection string and disposes it through using
 * blocks, so no connection state is shared between calls. The methods change database options,
 * write and read rows in ApiClients, ProductInformations, DataEncryptionKeys and
 * ConnectCertificates, read sizes from sp_spaceused and system views, and run caller-supplied SQL
 * as a non-query, scalar, table, single row or script file. A script file is split on GO lines by
 * SplitSqlStatements, and each chunk then goes through ExecQueryAsync in order. Row values in the
 * ApiClients, key and certificate-deactivation methods are sent as SQL parameters, while database
 * names are written into ALTER DATABASE text after EscapeIdentifier doubles their closing
 * brackets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Cloning;
using Dratavo.Connect.Common.Databases;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Common.Extensions;

namespace Dratavo.Connect.Common
{
    public static partial class SQLHelper
    {
        /// <summary>
        /// Turns AUTO_CLOSE off and forces DELAYED_DURABILITY on the named database in one batch.
        /// Every failure is logged and rethrown as a plain Exception, so callers never see the
        /// SqlException type. A SqlException whose Number equals sqlInvalidCredCode gets the
        /// username/password message; any other SqlException carries the server message.
        /// </summary>
        public static async Task SetDBPropertiesAsync(string connectionString, string dbName)
        {
            try
            {
                // The query wraps the name in square brackets, so doubling ']' keeps it one
                // identifier: a name such as a]b becomes [a]]b].
                var safeDbName = EscapeIdentifier(dbName);
                var query = $@"
					ALTER DATABASE  [{safeDbName}] SET AUTO_CLOSE OFF
					ALTER DATABASE  [{safeDbName}] SET DELAYED_DURABILITY = FORCED;
				   ";

                using var connection = new SqlConnection(connectionString);
                await connection.OpenAsync();
                // Both ALTER statements travel in one batch on one open connection, and a server
                // error from either surfaces here as a SqlException for the catch below.
                await new SqlCommand(query, connection).ExecuteNonQueryAsync();
                await connection.CloseAsync();
            }
            catch (SqlException e)
            {
                if (e.Number == sqlInvalidCredCode)
                {
                    Log.Error("There was a problem connecting to the SQL database. Please check your username and password");
                    throw new Exception("There was a problem connecting to the SQL database. Please check your username and password");
                }
                else
                {
                    Log.Error("SQL Server Exception: {SeMessage}", e.Message);
                    throw new Exception("SQL Server Exception: " + e.Message);
                }
            }
            catch (Exception ex)
            {
                // Reached by failures that are not SqlException, for example an ArgumentException
                // from a malformed connection string, since the SqlConnection constructor also
                // runs inside the try.
                Log.Error("Generic Exception: {ExMessage}", ex.Message);
                throw new Exception("Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Applies collation, compatibility level, recovery model, auto-close and auto-shrink from
        /// a DatabaseInfo in one batch. Unlike the two-argument overload it has no catch, so a
        /// SqlException reaches the caller unchanged. The DatabaseInfo values are written into the
        /// text as they are, and only the two booleans are mapped to ON or OFF; for example
        /// CompatibilityLevel 150 and RecoveryModel SIMPLE give SET COMPATIBILITY_LEVEL = 150 and
        /// SET RECOVERY SIMPLE.
        /// </summary>
        public static async Task SetDBPropertiesAsync(string connectionString, string dbName, DatabaseInfo properties)
        {
            using var connection = new SqlConnection(connectionString);
            await connection.OpenAsync();
            var safeDbName = EscapeIdentifier(dbName);
            var query = $@"ALTER DATABASE [{safeDbName}] COLLATE {properties.CollationName};
ALTER DATABASE [{safeDbName}] SET COMPATIBILITY_LEVEL = {properties.CompatibilityLevel};
ALTER DATABASE [{safeDbName}] SET RECOVERY {properties.RecoveryModel};
ALTER DATABASE [{safeDbName}] SET AUTO_CLOSE {(properties.IsAutoCloseOn ? "ON" : "OFF")};
ALTER DATABASE [{safeDbName}] SET AUTO_SHRINK {(properties.IsAutoShrinkOn ? "ON" : "OFF")};";
            // The whole batch is logged at debug level before it runs, so a failing statement can
            // be matched against the logged text.
            Log.Debug(query);
            using var command = new SqlCommand(query, connection);
            await command.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Escapes only ']', which is the one character that can end a bracket-quoted name; callers
        /// must add the surrounding brackets themselves. Null input gives null.
        /// </summary>
        static string EscapeIdentifier(string name)
        {
            return name?.Replace("]", "]]");
        }

        /// <summary>
        /// Looks the row up by ClientId. When it exists, only ClientSecret is updated and
        /// Description, IsEditable and LoginTimeoutInMin keep their stored values. Otherwise an
        /// enabled row is inserted with login timeout 0, which comes from
        /// SetApiClientCommandParameters. The existence check and the write are two separate
        /// statements in one batch.
        /// </summary>
        [TestSqlCall("$connStrMainDb", "name", "clientId", "clientSecret", true)]
        public static async Task UpsertApiClientAsync(string connectionString, string name, string clientId, string clientSecretSecured, bool isEditable)
        {
            var query = @"
                IF EXISTS (SELECT Id FROM ApiClients WHERE clientId = @param_clientId)
                UPDATE ApiClients SET clientSecret = @param_clientSecret WHERE clientId = @param_clientId;
                ELSE
                INSERT INTO ApiClients (Description, IsEnabled, ClientId, ClientSecret, IsEditable, LoginTimeoutInMin) VALUES (@param_name, 1, @param_clientId, @param_clientSecret, @param_isEditable, @param_loginTimeout);
                ";
            using var connection = new SqlConnection(connectionString);
            await connection.OpenAsync();
            using var command = new SqlCommand(query, connection);
            SetApiClientCommandParameters(command, name, clientId, clientSecretSecured, isEditable);
            await command.ExecuteNonQueryAsync();
            await connection.CloseAsync();
        }

        /// <summary>
        /// Inserts an enabled row with login timeout 0 and makes no existence check first, unlike
        /// UpsertApiClientAsync.
        /// </summary>
        [TestSqlCall("$connStrMainDb", "name", "clientId", "clientSecret", true)]
        public static async Task AddApiClientAsync(string connectionString, string name, string clientId, string clientSecretSecured, bool isEditable)
        {
            var query = @"                
                INSERT INTO ApiClients (Description, IsEnabled, ClientId, ClientSecret, IsEditable, LoginTimeoutInMin) VALUES (@param_name, 1, @param_clientId, @param_clientSecret, @param_isEditable, @param_loginTimeout);
                ";
            using var connection = new SqlConnection(connectionString);
            await connection.OpenAsync();
            using var command = new SqlCommand(query, connection);
            SetApiClientCommandParameters(command, name, clientId, clientSecretSecured, isEditable);
            await command.ExecuteNonQueryAsync();
            await connection.CloseAsync();
        }

        static void SetApiClientCommandParameters(SqlCommand cmd, string name, string clientId, string clientSecretSecured, bool isEditable)
        {
            cmd.Parameters.Add("@param_name", System.Data.SqlDbType.NVarChar);
            cmd.Parameters["@param_name"].Value = name;
            cmd.Parameters.Add("@param_clientId", System.Data.SqlDbType.NVarChar);
            cmd.Parameters["@param_clientId"].Value = clientId;
            cmd.Parameters.Add("@param_clientSecret", System.Data.SqlDbType.NVarChar);
            if (clientSecretSecured == null)
                cmd.Parameters["@param_clientSecret"].Value = DBNull.Value;
            else
                cmd.Parameters["@param_clientSecret"].Value = clientSecretSecured;
            // The bool becomes 1 or 0 for the Bit column.
            cmd.Parameters.Add("@param_isEditable", System.Data.SqlDbType.Bit);
            cmd.Parameters["@param_isEditable"].Value = isEditable ? 1 : 0;
            cmd.Parameters.Add("@param_loginTimeout", System.Data.SqlDbType.Int);
            cmd.Parameters["@param_loginTimeout"].Value = 0;
        }

        /// <summary>
        /// Matches on Description, not ClientId, and reads only the first row; with several rows of
        /// the same description, the first one is not fixed because the query has no ORDER BY.
        /// Returns (null, null) when no row matches and a null secret when that column is NULL.
        /// ClientId is read with GetString, which throws if the stored value is NULL.
        /// </summary>
        [TestSqlCall("$connStrMainDb", "name")]
        public static async Task<(string clientId, string encryptedClientSecret)> FetchApiClientAsync(string connectionString, string name)
        {
            var query = "SELECT ClientId, ClientSecret FROM ApiClients WHERE Description = @name";

            using var connection = new SqlConnection(connectionString);
            await connection.OpenAsync();
            using var command = new SqlCommand(query, connection);
            command.Parameters.AddWithValue("@name", name);
            using var reader = await command.ExecuteReaderAsync();
            if (await reader.ReadAsync())
            {
                return (reader.GetString(0), reader.IsDBNull(1) ? null : reader.GetString(1));
            }

            return (null, null);
        }

        /// <summary>
        /// Returns the stored ClientId when a row with this Description exists; otherwise it
        /// inserts a row and returns the clientId passed in. Only the SELECT branch yields a result
        /// set, so after an INSERT HasRows is false and newId keeps the caller's value. Example:
        /// with "svc" absent and clientId "abc", a row is inserted and "abc" is returned; with
        /// "svc" present under ClientId "xyz", nothing is inserted and "xyz" is returned.
        /// </summary>
        [TestSqlCall("$connStrMainDb", "name", "clientId", "clientSecret", true, 30)]
        public static async Task<string> AddOrFetchApiClientAsync(string connectionString, string name, string clientId, string clientSecretSecured, bool isEditable, int loginTimeoutInMin)
        {
            var query = "\r\n" +
                "                IF EXISTS (SELECT * FROM ApiClients where Description = @param_name) BEGIN\r\n" +
                "                    SELECT * FROM ApiClients where Description = @param_name                    \r\n" +
                "                END ELSE BEGIN\r\n" +
                "                    INSERT INTO ApiClients (Description, IsEnabled, ClientId, ClientSecret, IsEditable, LoginTimeoutInMin) VALUES (@param_name, 1, @param_clientId, @param_clientSecret, @param_isEditable, @param_loginTimeout);\r\n" +
                "                END";
            using var connection = new SqlConnection(connectionString);
            await connection.OpenAsync();
            using var command = new SqlCommand(query, connection);
            command.Parameters.Add("@param_name", System.Data.SqlDbType.NVarChar);
            command.Parameters["@param_name"].Value = name;
            command.Parameters.Add("@param_clientId", System.Data.SqlDbType.NVarChar);
            command.Parameters["@param_clientId"].Value = clientId;
            command.Parameters.Add("@param_clientSecret", System.Data.SqlDbType.NVarChar);
            if (clientSecretSecured == null)
                command.Parameters["@param_clientSecret"].Value = DBNull.Value;
            else
                command.Parameters["@param_clientSecret"].Value = clientSecretSecured;
            command.Parameters.Add("@param_isEditable", System.Data.SqlDbType.Bit);
            command.Parameters["@param_isEditable"].Value = isEditable ? 1 : 0;
            command.Parameters.Add("@param_loginTimeout", System.Data.SqlDbType.Int);
            command.Parameters["@param_loginTimeout"].Value = loginTimeoutInMin;
            var newId = clientId;
            using var dataReader = await command.ExecuteReaderAsync();
            if (dataReader.HasRows)
            {
                await dataReader.ReadAsync();
                newId = dataReader["ClientId"].ToString();
                var _ = dataReader["ClientSecret"].ToString();
            }
            await connection.CloseAsync();
            return newId;
        }

        /// <summary>
        /// Runs the stored procedure RebuildIndex and gathers the first column of every row in its
        /// first result set as strings, keeping row order. A NULL value becomes an empty string
        /// through DBNull.ToString.
        /// </summary>
        public static async Task<List<string>> CallRebuildIndexAsync(string connectionString,
            int requestTimeoutSec)
        {
            var logs = new List<string>();
            using (var sqlConnection = new SqlConnection(connectionString))
            {
                await sqlConnection.OpenAsync();
                using (var cmd = new SqlCommand("RebuildIndex", sqlConnection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    // Adds requestTimeoutSec to the command's existing timeout rather than
                    // replacing it. With the default of 30 seconds and 600 passed in, the limit is
                    // 630 seconds.
                    cmd.CommandTimeout += requestTimeoutSec;
                    var dataReader = await cmd.ExecuteReaderAsync();
                    while (await dataReader.ReadAsync())
                    {
                        logs.Add(dataReader[0].ToString());
                    }
                }
            }
            return logs;
        }

        /// <summary>
        /// Runs sp_spaceused for one table and returns its row count together with the reserved
        /// space, parsed from text and kept in kilobytes; for example reserved "1032 KB" gives
        /// 1032. Returns null when the procedure yields no rows.
        /// </summary>
        [TestSqlCall("$connStrMainDb", "ApiClients")]
        public static async Task<DBTableStats> GetTableSizeGbAsync(string connectionString, string tablename)
        {
            using (var sqlConnection = new SqlConnection(connectionString))
            {
                await sqlConnection.OpenAsync();
                using (var cmd = new SqlCommand("sp_spaceused", sqlConnection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@objname", tablename);
                    var result = await cmd.ExecuteReaderAsync();
                    if (result.HasRows)
                    {
                        await result.ReadAsync();
                        int res = GetDigitsFromResult(result["reserved"].ToString());
                        return new DBTableStats() { rows = Convert.ToInt32(result["rows"]), datatSizeKb = res };
                    }
                }
            }
            return null;
        }

        public static async Task<double> GetDBSizeMBAsync(string connectionString)
        {
            using (var sqlConnection = new SqlConnection(connectionString))
            {
                await sqlConnection.OpenAsync();
                using (var cmd = new SqlCommand("sp_spaceused", sqlConnection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    var result = await cmd.ExecuteReaderAsync();
                    if (await result.NextResultAsync() && await result.ReadAsync())
                        return ((long)GetDigitsFromResult(result["reserved"].ToString())).KilobytesToMegaBytes();
                }
            }
            return -1;
        }

        /// <summary>
        /// sys.master_files.size counts 8 KB pages, so sum * 8 / 1024 gives megabytes over data and
        /// log files together, rounded down by integer division. For example, 1000 pages gives 8000
        /// / 1024 = 7 MB. Only databases whose names match the LIKE prefix are included, and GROUP
        /// BY gives one row per name, which then becomes one dictionary key.
        /// </summary>
        public static async Task<Dictionary<string, int>> GetDBSizesMBAsync(string connectionString)
        {
            var dbSizes = new Dictionary<string, int>();
            using (var sqlConnection = new SqlConnection(connectionString))
            {
                await sqlConnection.OpenAsync();
                var sql =
@"select DB.Name, sum (MF.size) * 8 / 1024 as sizeMB
from sys.master_files MF 
    left join sys.databases DB on MF.database_id = DB.database_id 
where DB.[name] like 'DratavoConnect%'
group by DB.[name]";
                using (var cmd = new SqlCommand(sql, sqlConnection))
                {
                    var result = await cmd.ExecuteReaderAsync();
                    while (await result.ReadAsync())
                    {
                        var name = result["Name"].ToString();
                        var size = Convert.ToInt32(result["sizeMB"]);
                        Log.Debug("Size of {DBName}: {Size}MB (ldf + mdf)", name, size);
                        dbSizes[name] = size;
                    }
                }
            }
            return dbSizes;
        }

        /// <summary>
        /// Builds a number from every digit character in the text and skips all other characters,
        /// so "1,024 KB" gives 1024 and text with no digits gives 0. Digits separated by other
        /// characters run together, so "12.5 MB" gives 125. The arithmetic has no overflow check,
        /// and a null string throws when the foreach starts.
        /// </summary>
        static int GetDigitsFromResult(string reserved)
        {
            var num = 0;
            foreach (char c in reserved)
            {
                if (char.IsDigit(c))
                {
                    num = num * 10 + (c - '0');
                }
            }
            return num;
        }

        /// <summary>
        /// Returns the mount point and free megabytes of a volume that holds a file of a database
        /// whose name matches the pattern, with master as the default. The value is a LIKE pattern,
        /// so % and _ act as wildcards, and it is matched against database names through DB_NAME.
        /// TOP(1) has no ORDER BY, so with several matching files the row picked is not fixed.
        /// Returns (null, 0) when nothing matches.
        /// </summary>
        public static async Task<(string Drive, double FreeSpace)> GetFreeDiskSpaceAsync(string connectionString, string tableNameQuery = null)
        {
            if (tableNameQuery == null)
            {
                tableNameQuery = "master";
            }
            string query = "SELECT TOP(1) \r\n" +
                        "dovs.volume_mount_point AS Drive,\r\n" +
                        "dovs.available_bytes AS FreeSpace\r\n" +
                        "FROM sys.master_files mf\r\n" +
                        "CROSS APPLY sys.dm_os_volume_stats(mf.database_id, mf.FILE_ID) dovs\r\n" +
                        "WHERE DB_NAME(dovs.database_id) like @tableNameQuery";

            using (var sqlConnection = new SqlConnection(connectionString))
            {
                await sqlConnection.OpenAsync();
                using (var cmd = new SqlCommand(query, sqlConnection))
                {
                    cmd.Parameters.AddWithValue("@tableNameQuery", tableNameQuery);
                    var reader = await cmd.ExecuteReaderAsync();
                    if (reader.HasRows)
                    {
                        await reader.ReadAsync();
                        // available_bytes is bigint, so the value is cast to long before
                        // BytesToMegabytes converts it.
                        return (Drive: (string)reader["Drive"], FreeSpace: ((long)reader["FreeSpace"]).BytesToMegabytes());
                    }
                }
            }
            return (null, 0);
        }

        /// <summary>
        /// Sends the text as a single batch, so it must not contain GO lines; ExecFileScriptAsync
        /// splits those out first. A null timeout leaves the command's default in place.
        /// </summary>
        public static async Task ExecQueryAsync(string connectionString, string query, int? commandTimeoutSeconds = null)
        {
            using (var sqlConnection = new SqlConnection(connectionString))
            {
                await sqlConnection.OpenAsync();
                using (var cmd = new SqlCommand(query, sqlConnection))
                {
                    if (commandTimeoutSeconds.HasValue)
                    {
                        cmd.CommandTimeout = commandTimeoutSeconds.Value;
                    }

                    await cmd.ExecuteNonQueryAsync();
                }
                await sqlConnection.CloseAsync();
            }
        }

        /// <summary>
        /// Returns the first column of the first row, null when there are no rows, and DBNull.Value
        /// when that cell is SQL NULL.
        /// </summary>
        public static async Task<object> ExecQueryScalarAsync(string connectionString, string query, int? commandTimeout = null)
        {
            using (var sqlConnection = new SqlConnection(connectionString))
            {
                await sqlConnection.OpenAsync();
                object result;
                using (var cmd = new SqlCommand(query, sqlConnection))
                {
                    if (commandTimeout.HasValue)
                    {
                        cmd.CommandTimeout = commandTimeout.Value;
                    }

                    result = await cmd.ExecuteScalarAsync();
                }
                await sqlConnection.CloseAsync();
                return result;
            }
        }

        /// <summary>
        /// Fill loads the first result set into the table on the connection that is already open
        /// and runs synchronously, so this method blocks while the rows load.
        /// </summary>
        public static async Task<System.Data.DataTable> ExecQueryDataTableAsync(string connectionString, string query)
        {
            var dataTable = new System.Data.DataTable();
            using (var sqlConnection = new SqlConnection(connectionString))
            {
                await sqlConnection.OpenAsync();
                using (var cmd = new SqlCommand(query, sqlConnection))
                using (var dataAdapter = new SqlDataAdapter(cmd))
                {
                    dataAdapter.Fill(dataTable);
                }
                await sqlConnection.CloseAsync();
            }
            return dataTable;
        }

        /// <summary>
        /// Maps each column name of the first row to its value, with SQL NULL kept as DBNull.Value,
        /// and returns an empty dictionary when there are no rows. With duplicate column names,
        /// reader[col] returns the first column of that name and the dictionary keeps a single
        /// entry for it.
        /// </summary>
        public static async Task<Dictionary<string, object>> ExecQuerySingleRowAsync(string connectionString, string query)
        {
            var dict = new Dictionary<string, object>();
            using (var sqlConnection = new SqlConnection(connectionString))
            {
                await sqlConnection.OpenAsync();
                using (var cmd = new SqlCommand(query, sqlConnection))
                {
                    var reader = await cmd.ExecuteReaderAsync();
                    if (reader.HasRows)
                    {
                        await reader.ReadAsync();
                        var colNames = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToList();
                        foreach (var col in colNames)
                        {
                            dict[col] = reader[col];
                        }
                    }
                }
                await sqlConnection.CloseAsync();
            }
            return dict;
        }

        /// <summary>
        /// Reads the whole file, splits it into GO-separated chunks and runs each chunk in order on
        /// its own connection. The chunks share no transaction, so when one fails the earlier ones
        /// stay applied. The failure is logged with the chunk text and rethrown unchanged, which
        /// skips the remaining chunks.
        /// </summary>
        public static async Task ExecFileScriptAsync(string connectionString, string scriptFileName, int? commandTimeoutSeconds = null)
        {
            var statements = SplitSqlStatements(await File.ReadAllTextAsync(scriptFileName));

            // Execute each chunk
            foreach (string chunk in statements)
            {
                try
                {
                    await ExecQueryAsync(connectionString, chunk, commandTimeoutSeconds);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "exception running sql chunk {Chunk}", chunk);
                    throw;
                }
            }
        }

        /// <summary>
        /// Splits only on a line holding the uppercase text GO alone, so GO inside other words,
        /// names or strings is kept. Lowercase go is not a separator. Only spaces, CR and LF are
        /// trimmed, and blank chunks are dropped.
        /// </summary>
        static IEnumerable<string> SplitSqlStatements(string sqlScript)
        {
            // Split by "GO" statements
            var statements =
                Regex.Split(sqlScript, @"^\s*GO\s*$", RegexOptions.Multiline).Select(x => x.Trim(' ', '\r', '\n'))
                .Where(x => !string.IsNullOrWhiteSpace(x));

            // Regex.Split runs here, but the trimming and filtering are lazy and only run while
            // the caller's foreach walks the sequence.
            return statements;
        }

        /// <summary>
        /// When any ProductInformations row with id &gt; 0 exists, sets EulaAccepted to 1 on all of
        /// them. Otherwise it inserts one row with a new uppercase GUID, fixed version text,
        /// EulaAccepted 1, fixed hash text and localhost. The INSERT lists no columns, so these
        /// five values must match the table's column order.
        /// </summary>
        [TestSqlCall("$connStrMainDb")]
        public static async Task AcceptEulaAsync(string connectionString)
        {
            using var sqlConnection = new SqlConnection(connectionString);
            await sqlConnection.OpenAsync();
            using (var cmd = new SqlCommand
            (
                "\r\n" +
                "                IF EXISTS (SELECT * FROM ProductInformations WHERE id > 0) BEGIN\r\n" +
                "                    UPDATE ProductInformations SET EulaAccepted = 1 WHERE id > 0\r\n" +
                "                END ELSE BEGIN\r\n" +
                "                    INSERT INTO ProductInformations VALUES (@param_installationid, @param_productversion, 1,  @param_githash, @param_fqdn);\r\n" +
                "                END", sqlConnection
            ))
            {
                cmd.Parameters.Add("@param_installationid", System.Data.SqlDbType.NVarChar);
                // Format "D" gives the 36-character hyphenated form, which is then uppercased.
                cmd.Parameters["@param_installationid"].Value = Guid.NewGuid().ToString("D").ToUpper();
                cmd.Parameters.Add("@param_productversion", System.Data.SqlDbType.NVarChar);
                cmd.Parameters["@param_productversion"].Value = "1.0.0.3159";
                cmd.Parameters.Add("@param_githash", System.Data.SqlDbType.NVarChar);
                cmd.Parameters["@param_githash"].Value = "ccaaaa123";
                cmd.Parameters.Add("@param_fqdn", System.Data.SqlDbType.NVarChar);
                cmd.Parameters["@param_fqdn"].Value = "localhost";

                await cmd.ExecuteNonQueryAsync();
            }
            await sqlConnection.CloseAsync();
        }

        /// <summary>
        /// Inserts one row holding the fixed first value and the given key text, with no existence
        /// check. The INSERT names no columns, so it relies on the table's column order.
        /// </summary>
        [TestSqlCall("$connStrMainDb", "dek")]
        public static async Task AddSecuredDataEncryptionKeysAsync(string connectionString, string dekSecured)
        {
            var query = "\r\n" +
                "                INSERT INTO DataEncryptionKeys VALUES ('MS_DEK', @param_dekSecured);\r\n" +
                "                ";
            using var connection = new SqlConnection(connectionString);
            await connection.OpenAsync();
            using var command = new SqlCommand(query, connection)
            {
                Parameters =
				{
					{
						"@param_dekSecured",
						System.Data.SqlDbType.NVarChar
					}
				}
            };
            // The collection initializer above only declares the parameter and its type; its value
            // is set here, before the command runs.
            command.Parameters["@param_dekSecured"].Value = dekSecured;
            await command.ExecuteNonQueryAsync();
            await connection.CloseAsync();
        }

        /// <summary>
        /// Uses one open connection for both FetchEmptyCertificateDataAsync, which receives the
        /// data protector, and TryUpdateEmptyCertificateDataAsync, which receives label, component
        /// and protocol. Does nothing when the fetch returns no entries. A false result from the
        /// update throws inside the try, so the outer catch logs it a second time. Every failure
        /// ends as a new Exception carrying the same message, and the finally closes the connection
        /// in all cases.
        /// </summary>
        [TestSqlCall("$connStrMainDb", "label", "component", "protocol", "$baseDataProtector")]
        public static async Task UpdateEmptyCertificateDataFromInstallerAsync(string connectionString, string label, string component, string protocol, BaseDataProtector dataProtector)
        {
            Log.Debug(
                "Get the list of null thumbprints and expiry date from certificates to be updated"
            );
            using (var sqlConnection = new SqlConnection(connectionString))
            {
                await sqlConnection.OpenAsync();
                try
                {
                    var certInfo = await FetchEmptyCertificateDataAsync(sqlConnection, dataProtector);
                    if (certInfo.Any())
                    {
                        var isUpdated = await TryUpdateEmptyCertificateDataAsync(sqlConnection, certInfo, label, component, protocol);
                        if (!isUpdated)
                        {
                            Log.Error("Could not update empty thumbprint and expiry date");
                            throw new Exception("Could not update empty thumbprint and expiry date");
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, "Could not update empty thumbprint and expiry date");
                    throw new Exception("Could not update empty thumbprint and expiry date");
                }
                finally
                {
                    await sqlConnection.CloseAsync();
                }
            }
        }

        /// <summary>
        /// Sets IsActive to 0 on every active row whose Protocol equals the name of Protocol.Http,
        /// narrowed to one component when one is given. A null component deactivates active HTTP
        /// rows across all components. Matching depends on the table storing the same enum names
        /// that Enum.GetName returns. Failures are logged and rethrown as an Exception that keeps
        /// only the message.
        /// </summary>
        public static async Task DeactivatePreviousHttpCertificateAsync(string connectionString, ComponentType? component = null)
        {
            Log.Debug(
                "Deactivating HTTP certificate"
            );
            using (var sqlConnection = new SqlConnection(connectionString))
            {
                await sqlConnection.OpenAsync();
                try
                {
                    string query = @"UPDATE [ConnectCertificates] SET [IsActive] = 0 
                            WHERE [IsActive] = 1 AND [Protocol] = @protocol";

                    // The extra clause here and the @component parameter added below rest on the
                    // same null check, so the query text and its parameters always agree.
                    if (component != null)
                    {
                        query += " AND [Component] = @component";
                    }
                    using (var cmd = new SqlCommand(query, sqlConnection))
                    {
                        cmd.Parameters.Add("@protocol", System.Data.SqlDbType.NVarChar);
                        cmd.Parameters["@protocol"].Value = Enum.GetName(typeof(Protocol), Protocol.Http);

                        if (component != null)
                        {
                            cmd.Parameters.Add("@component", System.Data.SqlDbType.NVarChar);
                            cmd.Parameters["@component"].Value = Enum.GetName(typeof(ComponentType), component.Value);
                        }
                        await cmd.ExecuteNonQueryAsync();
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, "Could not deactivate http certificates in db");
                    throw new Exception("Exception: " + e.Message);
                }
                finally
                {
                    await sqlConnection.CloseAsync();
                }
            }
        }
    }
}
