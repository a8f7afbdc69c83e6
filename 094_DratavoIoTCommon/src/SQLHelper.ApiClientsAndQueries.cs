/*
 * Static data-access helpers that each open their own SqlConnection from a connection string, run
 * one command, and return plain values, tuples, dictionaries or a DataTable. One group writes and
 * reads rows in ApiClients, with a shared routine binding the same parameter set for the insert
 * and upsert paths. Another group reports sizes and free space through sp_spaceused, the sys
 * catalog views and volume stats, with a digit parser turning textual KB values into numbers.
 * Generic runners execute arbitrary SQL text, or a script file split on GO lines into chunks run
 * one after another. The rest seed product and encryption-key rows, adjust certificate rows and
 * count aged rows in a named table.
 */
using Microsoft.Data.SqlClient;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common.Databases;
using Dratavo.IoT.Common.Encryption;
using Dratavo.IoT.Common.Extensions;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;

namespace Dratavo.IoT.Common
{
    public static partial class SQLHelper
    {
        [TestSqlCall("$connStrMainDb", "name", "clientId", "clientSecret", true)]
        public static async Task UpsertApiClientAsync(string connectionString, string name, string clientId, string clientSecretSecured, bool isEditable)
        {
            // When a row with this clientId exists only its secret is replaced; Description,
            // IsEditable and the other columns keep their stored values. Otherwise a new enabled
            // row is inserted.
            const string query = $@"
                IF EXISTS (SELECT Id FROM ApiClients WHERE clientId = @param_clientId)
                UPDATE ApiClients SET clientSecret = @param_clientSecret WHERE clientId = @param_clientId;
                ELSE
                INSERT INTO ApiClients (Description, IsEnabled, ClientId, ClientSecret, IsEditable, LoginTimeoutInMin) VALUES (@param_name, 1, @param_clientId, @param_clientSecret, @param_isEditable, @param_loginTimeout);
                ";

            var sqlConnection = new SqlConnection(connectionString);
            await sqlConnection.OpenAsync();
            var cmd = new SqlCommand(query, sqlConnection);

            // The same binder serves the insert path, so the upsert sends @param_name,
            // @param_isEditable and @param_loginTimeout even when only the UPDATE branch runs.
            SetApiClientCommandParameters(cmd, name, clientId, clientSecretSecured, isEditable);

            await cmd.ExecuteNonQueryAsync();
            await sqlConnection.CloseAsync();
        }

        [TestSqlCall("$connStrMainDb", "name", "clientId", "clientSecret", true)]
        public static async Task AddApiClientAsync(string connectionString, string name, string clientId, string clientSecretSecured, bool isEditable)
        {
            // Plain insert with no existence check, so what happens on a repeated ClientId or
            // Description depends on constraints on the ApiClients table.
            const string query = $@"                
                INSERT INTO ApiClients (Description, IsEnabled, ClientId, ClientSecret, IsEditable, LoginTimeoutInMin) VALUES (@param_name, 1, @param_clientId, @param_clientSecret, @param_isEditable, @param_loginTimeout);
                ";

            var sqlConnection = new SqlConnection(connectionString);
            await sqlConnection.OpenAsync();
            var cmd = new SqlCommand(query, sqlConnection);

            SetApiClientCommandParameters(cmd, name, clientId, clientSecretSecured, isEditable);

            await cmd.ExecuteNonQueryAsync();
            await sqlConnection.CloseAsync();
        }

        /// <summary>
        /// Binds the five parameters that the ApiClients insert and upsert statements expect; the
        /// login timeout is always bound as 0 here, unlike AddOrFetchApiClientAsync, which takes it
        /// from its caller.
        /// </summary>
        private static void SetApiClientCommandParameters(SqlCommand cmd, string name, string clientId, string clientSecretSecured, bool isEditable)
        {
            cmd.Parameters.Add("@param_name", SqlDbType.NVarChar);
            cmd.Parameters["@param_name"].Value = name;
            cmd.Parameters.Add("@param_clientId", SqlDbType.NVarChar);
            cmd.Parameters["@param_clientId"].Value = clientId;
            cmd.Parameters.Add("@param_clientSecret", SqlDbType.NVarChar);
            // A parameter whose Value is null counts as not supplied in SqlClient, so a missing
            // secret is sent as DBNull to store NULL instead.
            if (clientSecretSecured == null)
                cmd.Parameters["@param_clientSecret"].Value = DBNull.Value;
            else
                cmd.Parameters["@param_clientSecret"].Value = clientSecretSecured;
            cmd.Parameters.Add("@param_isEditable", SqlDbType.Bit);
            // Bit parameter fed 1 or 0 from the bool, so true is stored as 1.
            cmd.Parameters["@param_isEditable"].Value = isEditable ? 1 : 0;
            cmd.Parameters.Add("@param_loginTimeout", SqlDbType.Int);
            cmd.Parameters["@param_loginTimeout"].Value = 0;
        }

        [TestSqlCall("$connStrMainDb", "name")]
        public static async Task<(string clientId, string clientSecretSecured)> FetchApiClientAsync(string connectionString, string name)
        {
            // Looks a client up by its Description column, not by ClientId, so the name passed
            // here must match the value inserted as @param_name.
            const string query = @"SELECT ClientId, ClientSecret FROM ApiClients WHERE Description = @name";

            using var sqlConnection = new SqlConnection(connectionString);
            await sqlConnection.OpenAsync();
            var cmd = new SqlCommand(query, sqlConnection);
            cmd.Parameters.AddWithValue("@name", name);

            using var reader = await cmd.ExecuteReaderAsync();
            // Only the first matching row is read; GetString throws if either column holds NULL,
            // so a client stored with a NULL secret cannot be fetched through this method.
            if (await reader.ReadAsync())
                return (reader.GetString(0), reader.GetString(1));

            // (null, null) signals that no client has this Description.
            return (null, null);
        }

        [TestSqlCall("$connStrMainDb", "name", "clientId", "clientSecret", true, 30)]
        public static async Task<string> AddOrFetchApiClientAsync(string connectionString, string name, string clientId, string clientSecretSecured, bool isEditable, int loginTimeoutInMin)
        {
            // Keyed on Description: an existing row is returned as a result set, otherwise a new
            // enabled row is inserted and the batch yields no rows.
            const string query = @"
                IF EXISTS (SELECT * FROM ApiClients where Description = @param_name) BEGIN
                    SELECT * FROM ApiClients where Description = @param_name                    
                END ELSE BEGIN
                    INSERT INTO ApiClients (Description, IsEnabled, ClientId, ClientSecret, IsEditable, LoginTimeoutInMin) VALUES (@param_name, 1, @param_clientId, @param_clientSecret, @param_isEditable, @param_loginTimeout);
                END";

            var sqlConnection = new SqlConnection(connectionString);
            await sqlConnection.OpenAsync();
            var cmd = new SqlCommand(query, sqlConnection);
            cmd.Parameters.Add("@param_name", SqlDbType.NVarChar);
            cmd.Parameters["@param_name"].Value = name;
            cmd.Parameters.Add("@param_clientId", SqlDbType.NVarChar);
            cmd.Parameters["@param_clientId"].Value = clientId;
            cmd.Parameters.Add("@param_clientSecret", SqlDbType.NVarChar);
            if (clientSecretSecured == null)
                cmd.Parameters["@param_clientSecret"].Value = DBNull.Value;
            else
                cmd.Parameters["@param_clientSecret"].Value = clientSecretSecured;
            cmd.Parameters.Add("@param_isEditable", SqlDbType.Bit);
            cmd.Parameters["@param_isEditable"].Value = isEditable ? 1 : 0;
            cmd.Parameters.Add("@param_loginTimeout", SqlDbType.Int);
            cmd.Parameters["@param_loginTimeout"].Value = loginTimeoutInMin;

            // Defaults to the caller's clientId, which is the value just inserted when no row
            // existed.
            var newId = clientId;
            var dataReader = await cmd.ExecuteReaderAsync();
            // HasRows is true only on the SELECT branch; for example, if a row named "svc" already
            // has ClientId "abc", calling with clientId "xyz" returns "abc" and inserts nothing.
            if (dataReader.HasRows)
            {
                await dataReader.ReadAsync();
                newId = dataReader["ClientId"].ToString();
                dataReader["ClientSecret"].ToString();
            }
            await sqlConnection.CloseAsync();
            return newId;
        }

        /// <summary>
        /// Runs the RebuildIndex stored procedure and returns the first column of every row it
        /// sends back, in order, as text lines.
        /// </summary>
        public static async Task<List<string>> CallRebuildIndexAsync(string connectionString, int requestTimeoutSec)
        {
            var logs = new List<string>();

            using (var sqlConnection = new SqlConnection(connectionString))
            {
                await sqlConnection.OpenAsync();
                using (var cmd = new SqlCommand("RebuildIndex", sqlConnection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // The timeout is added to the command's existing value rather than replacing
                    // it; with SqlCommand's default of 30 seconds, passing 600 gives 630.
                    cmd.CommandTimeout += requestTimeoutSec;

                    var result = await cmd.ExecuteReaderAsync();
                    // Only the first result set is read; rows from any further result sets are not
                    // collected.
                    while (await result.ReadAsync())
                    {
                        logs.Add(result[0].ToString());
                    }
                }
            }
            return logs;
        }

        [TestSqlCall("$connStrMainDb", "ApiClients")]
        public static async Task<DBTableStats> GetTableSizeGbAsync(string connectionString, string tablename)
        {
            using var sqlConnection = new SqlConnection(connectionString);
            await sqlConnection.OpenAsync();
            using var cmd = new SqlCommand("sp_spaceused", sqlConnection);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@objname", tablename);

            var result = await cmd.ExecuteReaderAsync();
            if (result.HasRows)
            {
                await result.ReadAsync();
                // The digits of the reserved text are kept as a number of kilobytes, so "1024 KB"
                // becomes 1024.
                var reservedCells = GetDigitsFromResult(result["reserved"].ToString());

                //Get Reserved Cells from DB. Returns KB.
                return new DBTableStats
                {
                    rows = Convert.ToInt32(result["rows"]),
                    datatSizeKb = reservedCells
                };
            }

            // null is returned when sp_spaceused yields no rows.
            return null;
        }

        /// <summary>
        /// Without arguments sp_spaceused returns two result sets for the current database; the
        /// second one carries the database-wide reserved size.
        /// </summary>
        public static async Task<double> GetDBSizeMBAsync(string connectionString)
        {
            using var sqlConnection = new SqlConnection(connectionString);
            await sqlConnection.OpenAsync();
            using var cmd = new SqlCommand("sp_spaceused", sqlConnection);
            cmd.CommandType = CommandType.StoredProcedure;
            var result = await cmd.ExecuteReaderAsync();

            // NextResultAsync skips the first result set; both calls must succeed, otherwise -1.0
            // is returned as the "not available" value.
            if (await result.NextResultAsync() && await result.ReadAsync())
            {
                // Reserved is in KB, for example "10240 KB" gives 10240, which the
                // KilobytesToMegaBytes extension turns into megabytes.
                var reservedCells = GetDigitsFromResult(result["reserved"].ToString());
                //Get Reserved Cells from DB and convert it to megabytes
                return reservedCells.KilobytesToMegaBytes();
            }

            return -1.0;
        }

        /// <summary>
        /// Returns the on-disk size in MB of every database whose name starts with DratavoConnect,
        /// summing all of its data and log files.
        /// </summary>
        public static async Task<Dictionary<string, int>> GetDBSizesMBAsync(string connectionString)
        {
            var dbSizes = new Dictionary<string, int>();
            using (var sqlConnection = new SqlConnection(connectionString))
            {
                await sqlConnection.OpenAsync();
                // size in sys.master_files counts 8 KB pages, so pages * 8 / 1024 gives MB with
                // integer division, e.g. 1280 pages is 10240 KB, which is 10 MB; fractions are
                // truncated.
                const string query = @"select DB.Name, sum (MF.size) * 8 / 1024 as sizeMB
from sys.master_files MF 
    left join sys.databases DB on MF.database_id = DB.database_id 
where DB.[name] like 'DratavoConnect%'
group by DB.[name]";
                using (var cmd = new SqlCommand(query, sqlConnection))
                {
                    var result = await cmd.ExecuteReaderAsync();
                    while (await result.ReadAsync())
                    {
                        var dbName = result["Name"].ToString();
                        var size = Convert.ToInt32(result["sizeMB"]);
                        Log.Debug("Size of {DBName}: {Size}MB (ldf + mdf)", dbName, size);
                        // GROUP BY on the name yields one row per database, so each key is written
                        // once.
                        dbSizes[dbName] = size;
                    }
                }
            }
            return dbSizes;
        }

        /// <summary>
        /// Extracts just the integer digits of the input string as a single integer
        /// While the data needed shouldn't really need extracting - which typically
        /// would be converted to a regex in such cases, simply extracting the digits
        /// avoids testing complexities on the regex
        /// </summary>
        /// <param name="reserved">Reserved value to be extracted from, contains number + 'KB' units</param>
        /// <returns>Int representation of input string</returns>
        private static int GetDigitsFromResult(string reserved)
        {
            var result = 0;
            foreach (var character in reserved)
            {
                if (char.IsDigit(character))
                    result = result * 10 + (character - '0');
            }
            return result;
        }
        /// <summary>
        /// Returns the mount point and free space in MB of a volume that holds files of a database
        /// whose name matches the LIKE pattern, "master" when none is given.
        /// </summary>
        public static async Task<(string drive, double megabytes)> GetFreeDiskSpaceAsync(string connectionString, string tableNameQuery = null)
        {
            tableNameQuery ??= "master";

            // SQL dm_os_volume_stats() function requires the database id and file id(s) of any files we pass to it as arguments
            const string query = @"SELECT TOP(1) 
dovs.volume_mount_point AS Drive,
dovs.available_bytes AS FreeSpace
FROM sys.master_files mf
CROSS APPLY sys.dm_os_volume_stats(mf.database_id, mf.FILE_ID) dovs
WHERE DB_NAME(dovs.database_id) like @tableNameQuery";

            using var sqlConnection = new SqlConnection(connectionString);
            await sqlConnection.OpenAsync();
            var cmd = new SqlCommand(query, sqlConnection);
            // The value is used with LIKE, so a caller may pass wildcards such as "Dratavo%".
            cmd.Parameters.AddWithValue("@tableNameQuery", tableNameQuery);

            var reader = await cmd.ExecuteReaderAsync();
            if (reader.HasRows)
            {
                await reader.ReadAsync();
                // convert to megabytes
                return ((string)reader["Drive"], ((long)reader["FreeSpace"]).BytesToMegabytes());
            }

            //Returns an empty result if no rows are found
            return ((string)null, 0);
        }

        /// <summary>
        /// Executes arbitrary SQL text with no parameters; the command timeout is changed only when
        /// a value is supplied, otherwise the SqlCommand default applies.
        /// </summary>
        public static async Task ExecQueryAsync(string connectionString, string query, int? commandTimeoutSeconds = null)
        {
            using var sqlConnection = new SqlConnection(connectionString);
            await sqlConnection.OpenAsync();
            var cmd = new SqlCommand(query, sqlConnection);
            if (commandTimeoutSeconds.HasValue) cmd.CommandTimeout = commandTimeoutSeconds.Value;
            await cmd.ExecuteNonQueryAsync();
            await sqlConnection.CloseAsync();
        }

        /// <summary>
        /// ExecuteScalarAsync returns the first column of the first row, null when there are no
        /// rows and DBNull when that value is SQL NULL.
        /// </summary>
        public static async Task<object> ExecQueryScalarAsync(string connectionString, string query, int? commandTimeout = null)
        {
            using var sqlConnection = new SqlConnection(connectionString);
            await sqlConnection.OpenAsync();
            var cmd = new SqlCommand(query, sqlConnection);
            if (commandTimeout.HasValue) cmd.CommandTimeout = commandTimeout.Value;
            var result = await cmd.ExecuteScalarAsync();
            await sqlConnection.CloseAsync();
            return result;
        }

        /// <summary>
        /// Loads the whole result into a DataTable; Fill runs synchronously, uses the already open
        /// connection and leaves it open for the explicit close below.
        /// </summary>
        public static async Task<DataTable> ExecQueryDataTableAsync(string connectionString, string query)
        {
            using var sqlConnection = new SqlConnection(connectionString);
            await sqlConnection.OpenAsync();
            var cmd = new SqlCommand(query, sqlConnection);
            var dt = new DataTable();
            using (var da = new SqlDataAdapter(cmd))
                da.Fill(dt);

            await sqlConnection.CloseAsync();

            return dt;
        }

        /// <summary>
        /// Returns the first row as a column-name-to-value map, with SQL NULLs as DBNull; an empty
        /// result gives an empty dictionary.
        /// </summary>
        public static async Task<Dictionary<string, object>> ExecQuerySingleRowAsync(string connectionString, string query)
        {
            var dict = new Dictionary<string, object>();
            using (var sqlConnection = new SqlConnection(connectionString))
            {
                await sqlConnection.OpenAsync();
                var reader = await new SqlCommand(query, sqlConnection).ExecuteReaderAsync();

                if (reader.HasRows)
                {
                    await reader.ReadAsync();
                    // Values are taken by column name, so when two columns share a name both
                    // entries resolve to the first such column and only one key remains.
                    foreach (var name in Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToList())
                        dict[name] = reader[name];
                }

                await sqlConnection.CloseAsync();
            }

            return dict;
        }

        /// <summary>
        /// Each chunk runs through ExecQueryAsync on its own connection, strictly in file order.
        /// </summary>
        public static async Task ExecFileScriptAsync(string connectionString, string scriptFileName, int? commandTimeoutSeconds = null)
        {
            var sqlStatementChunks = SplitSqlStatements(await File.ReadAllTextAsync(scriptFileName));
            foreach (var chunk in sqlStatementChunks)
            {
                try
                {
                    await ExecQueryAsync(connectionString, chunk, commandTimeoutSeconds);
                }
                catch (Exception ex)
                {
                    // The failing chunk is logged and the exception rethrown, which stops the
                    // loop; chunks that already ran stay applied, since no transaction spans them.
                    Log.Error(ex, "exception running sql chunk {Chunk}", chunk);
                    throw;
                }
            }
        }

        /// <summary>
        /// Splits on lines holding only GO with optional whitespace, matched case-sensitively, then
        /// drops chunks that are empty after trimming. For "A\nGO\nB" the parts "A\n" and "\nB"
        /// become "A" and "B".
        /// </summary>
        private static IEnumerable<string> SplitSqlStatements(string sqlScript)
        {
            // Split by "GO" statements
            var statements = Regex.Split(sqlScript, @"^\s*GO\s*$", RegexOptions.Multiline);

            // Clean up whitespace
            return statements.Select(x => x.Trim(' ', '\r', '\n')).Where(x => !string.IsNullOrWhiteSpace(x));
        }

        [TestSqlCall("$connStrMainDb")]
        public static async Task AcceptEulaAsync(string connectionString)
        {
            // If any ProductInformations row exists, EulaAccepted is set on every row with id > 0.
            // Otherwise one row is inserted positionally, with 1 in the third column, so the
            // table's column order must match the VALUES list.
            const string query = @"
                IF EXISTS (SELECT * FROM ProductInformations WHERE id > 0) BEGIN
                    UPDATE ProductInformations SET EulaAccepted = 1 WHERE id > 0
                END ELSE BEGIN
                    INSERT INTO ProductInformations VALUES (@param_installationid, @param_productversion, 1,  @param_githash, @param_fqdn);
                END";

            var sqlConnection = new SqlConnection(connectionString);
            await sqlConnection.OpenAsync();
            using (var cmd = new SqlCommand(query, sqlConnection))
            {
                cmd.Parameters.Add("@param_installationid", SqlDbType.NVarChar);
                // "D" format gives the hyphenated 36-character GUID form, stored in upper case; a
                // new one is made on every call but is used only on the insert branch.
                cmd.Parameters["@param_installationid"].Value = Guid.NewGuid().ToString("D").ToUpper();
                cmd.Parameters.Add("@param_productversion", SqlDbType.NVarChar);
                // Fixed literal values used only when a new row is inserted.
                cmd.Parameters["@param_productversion"].Value = "1.0.0.3159";
                cmd.Parameters.Add("@param_githash", SqlDbType.NVarChar);
                cmd.Parameters["@param_githash"].Value = "ccaaaa123";
                cmd.Parameters.Add("@param_fqdn", SqlDbType.NVarChar);
                cmd.Parameters["@param_fqdn"].Value = "localhost";
                await cmd.ExecuteNonQueryAsync();
            }

            await sqlConnection.CloseAsync();
        }

        /// <summary>
        /// This method is only used when dek is not found and new dek is to be created. This method adds new dek without checking if previous one exists.
        /// </summary>
        /// <param name="connectionString">connection string</param>
        /// <param name="dekSecured">The new secure dek to be saved</param>
        [TestSqlCall("$connStrMainDb", "dek")]
        public static async Task AddSecuredDataEncryptionKeysAsync(string connectionString, string dekSecured)
        {
            // Positional VALUES: the fixed key name goes in the first column and the secured value
            // in the second, so the table's column order must match.
            const string query = $@"
                INSERT INTO DataEncryptionKeys VALUES ('MS_DEK', @param_dekSecured);
                ";

            var sqlConnection = new SqlConnection(connectionString);
            await sqlConnection.OpenAsync();
            var cmd = new SqlCommand(query, sqlConnection)
            {
                Parameters = {
                    { "@param_dekSecured", SqlDbType.NVarChar },
                }
            };

            // The value is assigned after the collection initializer created the parameter with
            // only its name and type.
            cmd.Parameters["@param_dekSecured"].Value = dekSecured;
            await cmd.ExecuteNonQueryAsync();
            await sqlConnection.CloseAsync();
        }

        /// <summary>
        /// While installing connect from the installer, this method is called to update the empty thumbprint and expiry date in the database.
        /// </summary>
        /// <param name="connectionString">connection string</param>
        /// <param name="label">certificate label</param>
        /// <param name="component">component name</param>
        /// <param name="protocol">certificate protocol</param> 
        [TestSqlCall("$connStrMainDb", "label", "component", "protocol", "$baseDataProtector")]
        public static async Task UpdateEmptyCertificateDataFromInstallerAsync(string connectionString, string label, string component, string protocol, BaseDataProtector dataProtector)
        {
            Log.Debug("Get the list of null thumbprints and expiry date from certificates to be updated");
            using var sqlConnection = new SqlConnection(connectionString);
            await sqlConnection.OpenAsync();

            // Every failure, including the one thrown just below, is caught and replaced by a
            // plain Exception with a fixed message; the original exception reaches only the log.
            try
            {
                //gets thumbprint and expiry date for each row
                var certData = await FetchEmptyCertificateDataAsync(sqlConnection, dataProtector);

                //update thumbprint and expiry date of the certificate
                if (certData.Any())
                {
                    var isUpdateSuccess = await TryUpdateEmptyCertificateDataAsync(sqlConnection, certData, label, component, protocol);
                    if (!isUpdateSuccess)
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

        /// <summary>
        /// Sets IsActive to 0 on every active HTTP certificate row, narrowed to one component when
        /// one is given.
        /// </summary>
        public static async Task DeactivatePreviousHttpCertificateAsync(string connectionString, ComponentType? component = null)
        {
            Log.Debug("Deactivating HTTP certificate");
            using var sqlConnection = new SqlConnection(connectionString);
            await sqlConnection.OpenAsync();
            try
            {
                var sql = $@"UPDATE [ConnectCertificates] SET [IsActive] = 0 
                            WHERE [IsActive] = 1 AND [Protocol] = @protocol";
                // The extra filter and its parameter are guarded by the same null check, so the
                // SQL never refers to an unbound @component.
                if (component != null) 
                    sql += $" AND [Component] = @component";

                using (var cmd = new SqlCommand(sql, sqlConnection))
                {
                    cmd.Parameters.Add("@protocol", SqlDbType.NVarChar);
                    // Stores the enum member's name as text, so the column is compared with
                    // "Http".
                    cmd.Parameters["@protocol"].Value = Enum.GetName(typeof(Protocol), Protocol.Http);
                    if (component != null)
                    {
                        cmd.Parameters.Add("@component", SqlDbType.NVarChar);
                        cmd.Parameters["@component"].Value = Enum.GetName(typeof(ComponentType), component);
                    }
                    await cmd.ExecuteNonQueryAsync();
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Could not deactivate http certificates in db");
                // Only the message is carried into the new exception; the original type and stack
                // trace are kept in the log entry only.
                throw new Exception($"Exception: {e.Message}");
            }
            finally
            {
                await sqlConnection.CloseAsync();
            }
        }

        [TestSqlCall("$connStrHistoricalDb", "StateHistory", 1)]
        public static async Task<int> GetCountOfRowsBasedOnTimeStampAsync(string connectionString, string tableName, int timeValue)
        {
            // The table name cannot be bound as a parameter, so it is bracketed with any "]"
            // doubled, e.g. a]b becomes [a]]b]. DATEDIFF counts calendar-day boundaries to today's
            // UTC date: with timeValue 1, rows stamped yesterday count and rows from today do not.
            var countQuery = $"select count(*) from [" + tableName?.Replace("]", "]]") + "] where DATEDIFF( day, CAST(TimeStamp as DATE), CAST(GetUtcDate() as DATE)) >= @timeValue";
            Log.Debug("Getting row count with query {CountQuery} and {TimeValue} days", countQuery, timeValue);
            var count = 0;
            using (var sqlConnection = new SqlConnection(connectionString))
            {
                await sqlConnection.OpenAsync();
                using (var cmd = new SqlCommand(countQuery, sqlConnection))
                {
                    cmd.Parameters.Add("@timeValue", SqlDbType.Int).Value = timeValue;
                    var reader = await cmd.ExecuteReaderAsync();
                    // COUNT(*) returns one row, so the default of 0 remains only if no row is
                    // read.
                    if (await reader.ReadAsync())
                    {
                        count = (int.Parse(reader.GetValue(0).ToString()));
                    }
                }
            }
            return count;
        }
    }
}
