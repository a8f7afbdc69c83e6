/*
 * Wraps common SQL Server administration tasks. It lists databases and their states from
 * sys.databases, reads and changes database settings, backs up and restores databases, records and
 * reads migration history, drops databases, creates or resets users, and builds connection
 * strings. Each method opens its own SqlConnection from the connection string it is given, so the
 * only shared state is the logger and the constants. The existence checks are layered:
 * DatabaseExistsAsync and DatabaseExistsAndOnlineAsync call GetDatabaseStateAsync, which calls the
 * filtering ListDatabasesAsync overload, which in turn calls the unfiltered overload. The two
 * connection-string builders return the real string together with a copy whose password is masked
 * for logging.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Serilog;
using Dratavo.IoT.Common.Cloning;
using Dratavo.IoT.Common.Databases;
namespace Dratavo.IoT.Common
{
    public static partial class SQLHelper
    {
        /// <summary>
        /// Tags every log entry with SQLHelper as its source context, so this class's messages can
        /// be filtered.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(typeof(SQLHelper));
        /// <summary>
        /// Default connect timeout in seconds. BuildSQLConnectionString uses it when the caller
        /// passes none, and the legacy builder always uses it.
        /// </summary>
        private const int ConnectTimeoutSeconds = 30;
        /// <summary>
        /// AddUserAsync and SetDBPropertiesAsync compare SqlException.Number against this value to
        /// choose the username-and-password error message.
        /// </summary>
        public static readonly int sqlInvalidCredCode = 18456;
        public static readonly int sqlServerNotFound = 26;
        public static readonly int sqlInvalidCredDomainCode = 4060;
        public static readonly int sqlNoProcessOnPipe = 64;
        public static readonly int sqlAccountDisabled = 18463;
        private static ApplicationConfigTableSchema _defaultAppConfigSchema = new("ApplicationConfigs", "Key", "Value");
        private static ApplicationConfigTableSchema _loggingServiceAppConfigSchema = new("Settings", "Name", "Json");
        /// <summary>
        /// Returns true for any non-empty state string, so a database reported as RESTORING or
        /// OFFLINE still counts as existing.
        /// </summary>
        public static async Task<bool> DatabaseExistsAsync(string masterConnectionString, string databaseName)
        {
            var dbState = await GetDatabaseStateAsync(masterConnectionString, databaseName);
            return !string.IsNullOrEmpty(dbState);
        }
        /// <summary>
        /// Unlike DatabaseExistsAsync, this requires the exact state text ONLINE, compared
        /// case-sensitively.
        /// </summary>
        public static async Task<bool> DatabaseExistsAndOnlineAsync(string masterConnectionString, string databaseName)
        {
            var dbState = await GetDatabaseStateAsync(masterConnectionString, databaseName);
            return dbState == "ONLINE";
        }
        public static async Task<string> GetDatabaseStateAsync(string masterConnectionString, string databaseName)
        {
            // Returns the state of the first database whose name matches case-insensitively, or
            // null when none matches. A null databaseName makes a one-element array that matches
            // no name, so the result is also null.
            return (await ListDatabasesAsync(masterConnectionString, new string[] { databaseName })).Select(x => x.State).FirstOrDefault();
        }
        /// <summary>
        /// Synchronous twin of the one-argument ListDatabasesAsync; it runs the same query and
        /// builds the same list.
        /// </summary>
        public static List<(string Name, string State)> ListDatabases(string connectionString)
        {
            var existingDbs = new List<(string Name, string State)>();
            // Reads every database on the server, so the login needs visibility of sys.databases.
            // Both columns are taken as text through ToString.
            var newDatabaseContent = "select name, state_desc from sys.databases";
            using (var connection = new SqlConnection(connectionString))
            {
                using (var command = new SqlCommand(newDatabaseContent, connection))
                {
                    connection.Open();
                    var reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        var foundDb = reader["name"].ToString();
                        var state = reader["state_desc"].ToString();
                        existingDbs.Add((Name: foundDb, State: state));
                        // Each database row is logged at Debug level, so a server with many
                        // databases produces one entry per database.
                        Log.Debug("found existing db: {FoundDbName} {State}", foundDb, state);
                    }
            }
            }
            return existingDbs;
        }
        /// <summary>
        /// Awaits each step of opening, executing and reading, and returns the same name/state
        /// pairs as ListDatabases.
        /// </summary>
        public static async Task<List<(string Name, string State)>> ListDatabasesAsync(string connectionString)
        {
            var existingDbs = new List<(string Name, string State)>();
            var newDatabaseContent = "select name, state_desc from sys.databases";
            using (var sqlConnection = new SqlConnection(connectionString))
            {
                using (var command = new SqlCommand(newDatabaseContent, sqlConnection))
                {
                    await sqlConnection.OpenAsync();
                    var reader = await command.ExecuteReaderAsync();
                    while (await reader.ReadAsync())
                    {
                        var foundDb = reader["name"].ToString();
                        var state = reader["state_desc"].ToString();
                        existingDbs.Add((Name: foundDb, State: state));
                        Log.Debug("found existing db: {FoundDbName} {State}", foundDb, state);
                    }
            }
            }
            return existingDbs;
        }
        /// <summary>
        /// Narrows the full list to the requested names. Passing null or an empty array returns
        /// every database unchanged.
        /// </summary>
        public static async Task<List<(string Name, string State)>> ListDatabasesAsync(string connectionString, string[] expectedDbNames)
        {
            var allFoundDatabases = await ListDatabasesAsync(connectionString);
            if (expectedDbNames == null || !expectedDbNames.Any())
            {
                return allFoundDatabases;
            }
            // Name matching ignores case. For example, expected {"main"} against databases master
            // and MAIN yields the single pair for MAIN. A duplicate in expectedDbNames does not
            // duplicate the output.
            return allFoundDatabases.Where(x => expectedDbNames.Any(e => string.Equals(e, x.Name, StringComparison.OrdinalIgnoreCase))).ToList();
        }
        /// <summary>
        /// With expectedDbNames left at its default of null, this returns the names of all
        /// databases.
        /// </summary>
        public static async Task<string[]> GetDatabasesNamesAsync(string connectionString, string[] expectedDbNames = null)
        {
            return (await ListDatabasesAsync(connectionString, expectedDbNames)).Select(x => x.Name).ToArray();
        }
        /// <summary>
        /// Returns null when no database has that name. The typed getters mean compatibility_level
        /// is read as a byte (tinyint) and the two flags as bit columns.
        /// </summary>
        public static async Task<DatabaseInfo> GetDatabasePropertiesAsync(string connectionString, string dbName)
        {
            using (var sqlConnection = new SqlConnection(connectionString))
            {
                await sqlConnection.OpenAsync();
                var query = @"SELECT compatibility_level, collation_name, recovery_model_desc, is_auto_close_on, is_auto_shrink_on FROM sys.databases WHERE name = @dbName";
                using (var command = new SqlCommand(query, sqlConnection))
                {
                    command.Parameters.AddWithValue("@dbName", dbName);
                    using (var reader = await command.ExecuteReaderAsync())
                    {
                        if (await reader.ReadAsync())
                        {
                            return new DatabaseInfo
                            {
                                CompatibilityLevel = reader.GetByte("compatibility_level"),
                                CollationName = reader.GetString("collation_name"),
                                RecoveryModel = reader.GetString("recovery_model_desc"),
                                IsAutoCloseOn = reader.GetBoolean("is_auto_close_on"),
                                IsAutoShrinkOn = reader.GetBoolean("is_auto_shrink_on"),
                            };
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Returns true only when the script reached BACKUP DATABASE and selected 1. A missing
        /// database yields false instead of an error.
        /// </summary>
        public static async Task<bool> BackupDatabaseIfExistsAsync(string connectionString, string dbName, string backupFileName, bool singleUserMode = false)
        {
            using (var sqlConnection = new SqlConnection(connectionString))
            {
                await sqlConnection.OpenAsync();
                // Doubles each closing bracket so the name can be placed inside [ ] in ALTER
                // DATABASE, which cannot take a parameter. BACKUP DATABASE accepts a variable, so
                // there the parameter is used instead.
                var safeDbName = dbName?.Replace("]", "]]");
                // In single-user mode the script exits early with 0 when the database is missing.
                // It then forces SINGLE_USER, rolling back other sessions, and returns the
                // database to MULTI_USER both after the backup and in the CATCH block before
                // rethrowing.
                var query = singleUserMode ? $@"
                IF NOT EXISTS (select 1 from sys.databases where name = @param_dbName) BEGIN
                    SELECT 0
                    RETURN
                END
                ALTER DATABASE [{safeDbName}] SET SINGLE_USER WITH ROLLBACK IMMEDIATE;
                BEGIN TRY
                    IF EXISTS (select 1 from sys.databases where name = @param_dbName) BEGIN
                		BACKUP DATABASE @param_dbName TO DISK = @param_backupFileName
                		SELECT 1
                	END ELSE SELECT 0
                END TRY
                BEGIN CATCH
                    ALTER DATABASE [{safeDbName}] SET MULTI_USER; 
                    THROW;
                END CATCH
                ALTER DATABASE [{safeDbName}] SET MULTI_USER;
            " : @"
                IF EXISTS (select 1 from sys.databases where name = @param_dbName) BEGIN
                    BACKUP DATABASE @param_dbName TO DISK = @param_backupFileName
                    SELECT 1
                END ELSE SELECT 0
            ";
                var c = new SqlCommand(query, sqlConnection);
                c.Parameters.AddWithValue("@param_dbName", dbName);
                c.Parameters.AddWithValue("@param_backupFileName", backupFileName);
                // A CommandTimeout of 0 removes the client-side limit, so a long backup is not cut
                // off.
                c.CommandTimeout = 0;
                var o = await c.ExecuteScalarAsync();
                // ExecuteScalarAsync returns the first column of the first result set, which is
                // the integer 0 or 1 from the script, so the cast to int matches it.
                var result = (int)o;
                await sqlConnection.CloseAsync();
                return result == 1;
        }
        }
        /// <summary>
        /// Reads the instance's BackupDirectory registry value through xp_instance_regread and
        /// returns the Data column of the single row.
        /// </summary>
        public static async Task<string> GetDatabaseBackupPathAsync(string connectionString)
        {
            var query = @"EXEC master.dbo.xp_instance_regread N'HKEY_LOCAL_MACHINE', N'Software\Microsoft\MSSQLServer\MSSQLServer',N'BackupDirectory'";
            var dr = await ExecQuerySingleRowAsync(connectionString, query);
            return (string)dr["Data"];
        }
        /// <summary>
        /// Overwrites dbName from the backup file with REPLACE. Names are inserted into the text:
        /// the database name has closing brackets doubled for the [ ] identifier, and the file name
        /// has quotes doubled for the string literal. For example, O'Brien.bak becomes
        /// 'O''Brien.bak'.
        /// </summary>
        public static async Task RestoreDatabaseAsync(string connectionString, string dbName, string backupFileName)
        {
            // SINGLE_USER is set first so that other connections are rolled back before RESTORE.
            // The CATCH block restores MULTI_USER before rethrowing so that a failed restore does
            // not leave the database locked to one session.
            var query = string.Format(@" 
            
                ALTER DATABASE [{0}] SET SINGLE_USER WITH ROLLBACK IMMEDIATE;
                BEGIN TRY
                    RESTORE DATABASE [{0}] FROM DISK = '{1}' WITH REPLACE
                END TRY
                BEGIN CATCH
                    ALTER DATABASE [{0}] SET MULTI_USER; 
                    THROW;
                END CATCH
                ALTER DATABASE [{0}] SET MULTI_USER; 
            ", dbName?.Replace("]", "]]"), backupFileName?.Replace("'", "''"));
            await ExecuteSimpleQueryAsync(connectionString, query.ToString(), 0);
        }
        /// <summary>
        /// Restores a backup whose logical file names are dbName and dbName_log, moving them to
        /// physical paths on this server. Existing file locations of the database are reused;
        /// otherwise the paths come from the instance defaults.
        /// </summary>
        public static async Task RestoreDatabaseWithBackupOfAnotherServerAsync(string connectionString, string dbName, string backupFileName)
        {
            // {0} is the name with doubled quotes for string literals, {1} is the backup file with
            // doubled quotes, and {2} is the name with doubled closing brackets for [ ]
            // identifiers.
            var query = string.Format(@"DECLARE @dataPath nvarchar(max), @logPath nvarchar(max)
SELECT @dataPath = mdf.physical_name, @logPath = ldf.physical_name
FROM (SELECT * FROM sys.master_files WHERE type_desc = 'ROWS') mdf
JOIN (SELECT * FROM sys.master_files WHERE type_desc = 'LOG') ldf ON mdf.database_id = ldf.database_id
JOIN sys.databases db ON db.database_id = mdf.database_id
WHERE db.name = '{0}'

IF @dataPath IS NULL
BEGIN
    SELECT @dataPath = CONCAT(CONVERT(nvarchar(max), SERVERPROPERTY('InstanceDefaultDataPath')), '{0}.mdf')
END
IF @logPath IS NULL
BEGIN
    SELECT @logPath = CONCAT(CONVERT(nvarchar(max), SERVERPROPERTY('InstanceDefaultLogPath')), '{0}_log.ldf')
END

IF EXISTS (SELECT name from sys.databases WHERE name = '{0}')
BEGIN
	ALTER DATABASE [{2}] SET SINGLE_USER WITH ROLLBACK IMMEDIATE;
END
BEGIN TRY
    RESTORE DATABASE [{2}] FROM DISK = '{1}' WITH MOVE '{0}' TO @dataPath, MOVE '{0}_log' TO @logPath, REPLACE
END TRY
BEGIN CATCH
	IF EXISTS (SELECT name from sys.databases WHERE name = '{0}')
	BEGIN
		ALTER DATABASE [{2}] SET MULTI_USER;
	END;
	THROW;
END CATCH
IF EXISTS (SELECT name from sys.databases WHERE name = '{0}')
BEGIN
	ALTER DATABASE [{2}] SET MULTI_USER;
END", dbName?.Replace("'", "''"), backupFileName?.Replace("'", "''"), dbName?.Replace("]", "]]"));
            // Passes 0 as the last argument, as RestoreDatabaseAsync does.
            await ExecuteSimpleQueryAsync(connectionString, query, 0);
        }
        /// <summary>
        /// Uses a three-part name, so the insert goes to dbName's dbo._MigrationHistory whatever
        /// database the connection opened. Because there is no column list, the table's
        /// non-identity columns must be, in order, the file name and then the timestamp. The
        /// timestamp is the current UTC time.
        /// </summary>
        public static async Task InsertMigrationRecordAsync(string connectionString, string dbName, string migrationFileName)
        {
            var newDatabaseContent = "INSERT INTO [" + dbName?.Replace("]", "]]") + "].dbo._MigrationHistory values (@FileName, @Timestamp)";
            using (var sqlConnection = new SqlConnection(connectionString))
            {
                using (var command = new SqlCommand(newDatabaseContent, sqlConnection))
                {
                    command.Parameters.Add("@FileName", SqlDbType.NVarChar).Value = migrationFileName;
                    command.Parameters.Add("@Timestamp", SqlDbType.DateTimeOffset).Value = DateTimeOffset.UtcNow;
                    await sqlConnection.OpenAsync();
                    await command.ExecuteNonQueryAsync();
                }
            }
            return;
        }
        /// <summary>
        /// Reads _MigrationHistory in the connection's database and reports the row with the
        /// highest MigrationId as text, for example "latest migration applied is: id=7, file=x.sql,
        /// time=…". An empty table yields the "none yet" text.
        /// </summary>
        public static async Task<string> GetLatestCustomMigrationRecordAsync(string connectionString)
        {
            var response = "error";
            using (var con = new SqlConnection(connectionString))
            {
                using (var cmd = new SqlCommand("select TOP 1 * from _MigrationHistory order by MigrationId desc", con))
                {
                    cmd.CommandType = CommandType.Text;
                    await con.OpenAsync();
                    var reader = await cmd.ExecuteReaderAsync();
                    if (reader.HasRows)
                    {
                        await reader.ReadAsync();
                        var time = reader["TimeStamp"];
                        var file = reader["Filename"];
                        var id = reader["MigrationId"];
                        response = $"latest migration applied is: id={id}, file={file}, time={time}";
                    }
                    else
                    {
                        response = "latest migration applied is: none yet";
                    }
                }
            }
            return response;
        }
        /// <summary>
        /// Tries the EF Core history table __EFMigrationsHistory first. Any exception there, such
        /// as a missing table, is swallowed and the legacy __MigrationHistory table is tried next.
        /// If both attempts throw, the method throws "Failed to find migration table".
        /// </summary>
        public static async Task<string> GetLatestEfCoreMigrationRecordAsync(string connectionString)
        {
            var response = "error";
            using (var con = new SqlConnection(connectionString))
            {
                await con.OpenAsync();
                try
                {
                    // Returns from inside the try block, so the fallback query runs only when this
                    // query throws.
                    using (var cmd = new SqlCommand("select TOP 1 * from __EFMigrationsHistory order by MigrationId desc", con))
                    {
                        cmd.CommandType = CommandType.Text;
                        var reader = await cmd.ExecuteReaderAsync();
                        if (reader.HasRows)
                        {
                            await reader.ReadAsync();
                            var id = reader["MigrationId"];
                            response = $"latest EF Core migration applied is: id={id}";
                        }
                        else
                        {
                            response = "latest EF Core migration applied is: none yet";
                        }
                        return response;
                    }
                }
                catch
                {
                }
                try
                {
                    using (var cmd = new SqlCommand("select TOP 1 * from __MigrationHistory order by MigrationId desc", con))
                    {
                        cmd.CommandType = CommandType.Text;
                        var reader = await cmd.ExecuteReaderAsync();
                        if (reader.HasRows)
                        {
                            await reader.ReadAsync();
                            var id = reader["MigrationId"];
                            response = $"latest migration applied is: id={id}";
                        }
                        else
                        {
                            response = "latest migration applied is: none yet";
                        }
                        return response;
                    }
                }
                catch
                {
                }
                throw new Exception("Failed to find migration table");
            }
        }
        /// <summary>
        /// Returns false only when a SqlException is thrown; any other exception propagates. A null
        /// dbName is sent as an empty string, which matches no database, so the loop never runs.
        /// </summary>
        public static async Task<bool> DropDatabaseAsync(string connectionString, string dbName)
        {
            try
            {
                // While the database exists, the loop builds one "Kill n;" statement per other
                // session attached to it, runs those statements, drops the database by its
                // QUOTENAME-quoted name, waits two seconds and checks again. @DBName is
                // varchar(50), so only the first 50 characters of the name are looked up.
                var newDatabaseContent = @"
                    DECLARE @DBName varchar(50) = @param_dbName
                    WHILE EXISTS(select NULL from sys.databases where name = @DBName )
                    BEGIN
                        DECLARE @SQL varchar(max)
                        SELECT @SQL = COALESCE(@SQL, '') + 'Kill ' + Convert(varchar, SPId) + ';'
                            FROM MASTER..SysProcesses
                            WHERE DBId = DB_ID(@DBName) AND SPId <> @@SPId
                        EXEC(@SQL)
                        EXEC('DROP DATABASE ' + QUOTENAME(@DBName))
                        WAITFOR DELAY '00:00:02';  
                    END";
                using (var sqlConnection = new SqlConnection(connectionString))
                {
                    await sqlConnection.OpenAsync();
                    var command = new SqlCommand(newDatabaseContent, sqlConnection);
                    command.Parameters.AddWithValue("@param_dbName", dbName ?? string.Empty);
                    await command.ExecuteNonQueryAsync();
                    await sqlConnection.CloseAsync();
                    return true;
            }
            }
            catch (SqlException e)
            {
                Log.Error(e, "Failed to drop {DbName} database", dbName);
                return false;
            }
        }
        /// <summary>
        /// Creates or resets a SecurityUsers row for username, then replaces all of that user's
        /// role links with one link to the role named rollName. For an existing user, the update
        /// re-enables the account, unlocks it, resets failed attempts, sets the source to local and
        /// clears the last login and last password change.
        /// </summary>
        [TestSqlCall("$connStrMainDb", "username", "pass", "Administrator", true)]
        public static async Task AddUserAsync(string connectionString, string username, string passwordHash, string rollName, bool mustChangePassword, ProductVersion version = null)
        {
            try
            {
                // The flag is inserted into the SQL text as the literal 0 or 1 for
                // IsPasswordChangeRequired, not passed as a parameter.
                var password = "0";
                if (mustChangePassword)
                {
                    password = "1";
                }
                // When the username is not found, the script inserts a row, and SCOPE_IDENTITY
                // supplies the new Id, which the role statements below then use as @UID.
                var newDatabaseContent = $@"
                    DECLARE @UID int
                    SELECT @UID = Id from SecurityUsers where username = @param_username;
                    declare @theNow datetime
		            select @theNow = GETUTCDATE()
                    IF @UID is not null BEGIN
	                    Update SecurityUsers set 
		                    IsEnabled = 1,
		                    FullName = @param_username,
                            Email = null,
		                    PasswordHash = @param_hashword,
		                    Anonymized = 0,
		                    IsPasswordChangeRequired = {password},
		                    LastLogin = null,
		                    LastPasswordChange = null,
                            Source = '{IDPSource.Local}',
                            LastModified = @theNow,
                            IsLoggedIn = 0,
                            IsLockedOut = 0,
                            FailedLoginAttempts = 0
	                    Where Id = @UID	
                    END ELSE BEGIN
                        Insert into SecurityUsers 
                            (IsEnabled, FullName, Email, PasswordHash, UserName, Anonymized, IsPasswordChangeRequired, Source, ExternalId, Created, LastModified, IsLoggedIn, FailedLoginAttempts, IsLockedOut)
                        values (1, @param_username, '', @param_hashword, @param_username, 0, {password}, '{IDPSource.Local}', NEWID(), @theNow, @theNow, 0, 0, 0);
                        SELECT @UID = SCOPE_IDENTITY();
                    END
                    Declare @roleAdminId int
                    Select @roleAdminId = Id from SecurityRoles where Name = @param_rollName
                    DELETE SecurityUserRoles where SecurityUserId = @UID;
                    INSERT INTO SecurityUserRoles values (@UID, @roleAdminId);
                                ";
                var sqlConnection = new SqlConnection(connectionString);
                await sqlConnection.OpenAsync();
                // A null rollName is sent as DBNull. The role lookup `Name = NULL` then matches no
                // row, so @roleAdminId stays NULL for the inserted link.
                var command = new SqlCommand(newDatabaseContent, sqlConnection) { Parameters = { { "@param_username", SqlDbType.NVarChar } } };
                command.Parameters["@param_username"].Value = username;
                command.Parameters.Add("@param_hashword", SqlDbType.NVarChar);
                command.Parameters["@param_hashword"].Value = passwordHash;
                command.Parameters.Add("@param_rollName", SqlDbType.NVarChar);
                command.Parameters["@param_rollName"].Value = (object)rollName ?? DBNull.Value;
                await command.ExecuteNonQueryAsync();
                await sqlConnection.CloseAsync();
            }
            catch (SqlException e)
            {
                // The exception thrown here is not caught by the general catch below, because
                // catch clauses of the same try never handle each other's throws. Only the message
                // text is kept; the original exception is not attached.
                if (e.Number == sqlInvalidCredCode)
                {
                    Log.Error("There was a problem connecting to the SQL database. Please check your username and password");
                    throw new Exception("There was a problem connecting to the SQL database. Please check your username and password");
                }
                Log.Error("SQL Server Exception: {SeMessage}", e.Message);
                throw new Exception("SQL Server Exception: " + e.Message);
            }
            catch (Exception ex)
            {
                // Covers failures other than SqlException, such as an invalid connection string,
                // and rethrows them with an "Exception: " prefix.
                Log.Error("Generic Exception: {ExMessage}", ex.Message);
                throw new Exception("Exception: " + ex.Message);
            }
        }
        /// <summary>
        /// ExecuteScalarAsync yields null when no row matches, so any matching SecurityUsers row
        /// gives true.
        /// </summary>
        [TestSqlCall("$connStrMainDb", "username")]
        public static async Task<bool> DoesUserExistAsync(string connectionString, string username)
        {
            string query = @"SELECT Id FROM SecurityUsers WHERE username = @param_username";
            using (var sqlConnection = new SqlConnection(connectionString))
            {
                await sqlConnection.OpenAsync();
                var command = new SqlCommand(query, sqlConnection);
                command.Parameters.AddWithValue("@param_username", username);
                var result = await command.ExecuteScalarAsync();
                return result != null;
            }
        }
        /// <summary>
        /// Turns AUTO_CLOSE off and forces delayed durability on dbName. Errors are mapped to
        /// messages the same way as in AddUserAsync.
        /// </summary>
        public static async Task SetDBPropertiesAsync(string connectionString, string dbName)
        {
            try
            {
                var safeDbName = dbName?.Replace("]", "]]");
                var newDatabaseContent = $@"
	                ALTER DATABASE  [{safeDbName}] SET AUTO_CLOSE OFF
                    ALTER DATABASE  [{safeDbName}] SET DELAYED_DURABILITY = FORCED;
                   ";
                var sqlConnection = new SqlConnection(connectionString);
                await sqlConnection.OpenAsync();
                var command = new SqlCommand(newDatabaseContent, sqlConnection);
                await command.ExecuteNonQueryAsync();
                await sqlConnection.CloseAsync();
            }
            catch (SqlException e)
            {
                if (e.Number == sqlInvalidCredCode)
                {
                    Log.Error("There was a problem connecting to the SQL database. Please check your username and password");
                    throw new Exception("There was a problem connecting to the SQL database. Please check your username and password");
                }
                Log.Error("SQL Server Exception: {SeMessage}", e.Message);
                throw new Exception("SQL Server Exception: " + e.Message);
            }
            catch (Exception ex)
            {
                Log.Error("Generic Exception: {ExMessage}", ex.Message);
                throw new Exception("Exception: " + ex.Message);
            }
        }
        /// <summary>
        /// Applies every setting held in properties. Paired with GetDatabasePropertiesAsync, it can
        /// copy one database's settings onto another. Values go into the text unchanged; for
        /// example, CompatibilityLevel 150 and RecoveryModel FULL give "SET COMPATIBILITY_LEVEL =
        /// 150" and "SET RECOVERY FULL".
        /// </summary>
        public static async Task SetDBPropertiesAsync(string connectionString, string dbName, DatabaseInfo properties)
        {
            using (var sqlConnection = new SqlConnection(connectionString))
            {
                await sqlConnection.OpenAsync();
                var safeDbName = dbName?.Replace("]", "]]");
                var q = $@"ALTER DATABASE [{safeDbName}] COLLATE {properties.CollationName};
ALTER DATABASE [{safeDbName}] SET COMPATIBILITY_LEVEL = {properties.CompatibilityLevel};
ALTER DATABASE [{safeDbName}] SET RECOVERY {properties.RecoveryModel};
ALTER DATABASE [{safeDbName}] SET AUTO_CLOSE {(properties.IsAutoCloseOn ? "ON" : "OFF")};
ALTER DATABASE [{safeDbName}] SET AUTO_SHRINK {(properties.IsAutoShrinkOn ? "ON" : "OFF")};";
                // Logs the full ALTER script at Debug level before it runs.
                Log.Debug(q);
                using (var command = new SqlCommand(q, sqlConnection))
                {
                    await command.ExecuteNonQueryAsync();
                }
            }
        }
        /// <summary>
        /// Requires a server name and, unless integrated security is chosen, both a username and a
        /// password that are non-empty. The returned connection string sets TrustServerCertificate.
        /// </summary>
        public static (string cs, string csForTraceLogs) BuildSQLConnectionString(bool isIntegratedSecurity, string server, string initialDb, string username = null,
            string password = null, string appName = null, int? connectionTimeoutSeconds = null, int? commandTimeoutSeconds = null)
        {
            if (string.IsNullOrEmpty(server))
            {
                Log.Error("Server Name is required");
                throw new Exception("Server Name is required in connection string");
            }
            var validOptsSqlUser = !string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password);
            if (!isIntegratedSecurity && !validOptsSqlUser)
            {
                Log.Error("Username and Password are required");
                throw new Exception("Connection string must have username and password");
            }
            var conStringBuilder = new SqlConnectionStringBuilder()
            {
                IntegratedSecurity = isIntegratedSecurity,
                DataSource = server,
                TrustServerCertificate = true
            };
            if (!isIntegratedSecurity)
            {
                conStringBuilder.UserID = username;
                conStringBuilder.Password = password ?? string.Empty;
            }
            if (!string.IsNullOrEmpty(appName))
            {
                conStringBuilder.ApplicationName = appName;
            }
            if (!string.IsNullOrEmpty(initialDb))
            {
                conStringBuilder.InitialCatalog = initialDb;
            }
            // Example: passing null gives Connect Timeout=30, while passing 5 gives 5. A command
            // timeout is written only when the caller supplies one.
            conStringBuilder.ConnectTimeout = connectionTimeoutSeconds ?? ConnectTimeoutSeconds;
            if (commandTimeoutSeconds.HasValue)
            {
                conStringBuilder.CommandTimeout = commandTimeoutSeconds.Value;
            }

            // The real string is captured before the password is masked, so cs keeps the actual
            // password.
            var cs = conStringBuilder.ConnectionString;
            if (!string.IsNullOrEmpty(conStringBuilder.Password))
            {
                // The builder is reused for the logging copy. With integrated security no password
                // is set, so both returned strings are identical.
                conStringBuilder.Password = "?????";
            }
            var csForTraceLogs = conStringBuilder.ConnectionString;
            return (cs, csForTraceLogs);
        }

        /// <summary>
        /// Differs from BuildSQLConnectionString by setting Encrypt to false instead of trusting
        /// the server certificate. It always uses the 30-second connect timeout and never sets a
        /// command timeout.
        /// </summary>
        public static (string cs, string csForTraceLogs) BuildSQLConnectionStringLegacy(bool isIntegratedSecurity, string server, string initialDb, string username = null,
            string password = null, string appName = null)
        {
            if (string.IsNullOrEmpty(server))
            {
                Log.Error("Server Name is required");
                throw new Exception("Server Name is required in connection string");
            }
            var validOptsSqlUser = !string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password);
            if (!isIntegratedSecurity && !validOptsSqlUser)
            {
                Log.Error("Username and Password are required");
                throw new Exception("Connection string must have username and password");
            }
            var conStringBuilder = new SqlConnectionStringBuilder()
            {
                IntegratedSecurity = isIntegratedSecurity,
                DataSource = server,
                Encrypt = false
            };
            if (!isIntegratedSecurity)
            {
                conStringBuilder.UserID = username;
                conStringBuilder.Password = password ?? string.Empty;
            }
            if (!string.IsNullOrEmpty(appName))
            {
                conStringBuilder.ApplicationName = appName;
            }
            if (!string.IsNullOrEmpty(initialDb))
            {
                conStringBuilder.InitialCatalog = initialDb;
            }
            conStringBuilder.ConnectTimeout = ConnectTimeoutSeconds;
            var cs = conStringBuilder.ConnectionString;
            if (!string.IsNullOrEmpty(conStringBuilder.Password))
            {
                // As in the main builder, only the second returned string has its password
                // replaced by "?????".
                conStringBuilder.Password = "?????";
            }
            var csForTraceLogs = conStringBuilder.ConnectionString;
            return (cs, csForTraceLogs);
        }
    }
}
