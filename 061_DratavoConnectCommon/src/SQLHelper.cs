using System.Data;
using Microsoft.Data.SqlClient;
using Serilog;
using Dratavo.Connect.Common.Cloning;
using Dratavo.Connect.Common.Databases;
using LogManager = Serilog.Log;

// ReSharper disable InconsistentNaming

namespace Dratavo.Connect.Common;

/// <summary>
///     Helper that query DB and contain query constants
/// </summary>
public static partial class SQLHelper
{
    private static readonly ILogger Log = LogManager.ForContext(typeof(SQLHelper));

    //sql exception codes.
    public static readonly int sqlInvalidCredCode = 18456;
    public static readonly int sqlServerNotFound = 26;
    public static readonly int sqlInvalidCredDomainCode = 4060;
    public static readonly int sqlNoProcessOnPipe = 64;
    public static readonly int sqlAccountDisabled = 18463;
    private const int ConnectTimeoutSeconds = 30;

    private static ApplicationConfigTableSchema? _defaultAppConfigSchema = new("ApplicationConfigs", "Key", "Value");
    private static ApplicationConfigTableSchema? _loggingServiceAppConfigSchema = new("Settings", "Name", "Json");

    /// <summary>
    ///     Builds the SQL connection string.
    /// </summary>
    /// <param name="isIntegratedSecurity">if set to <c>true</c> [is integrated security].</param>
    /// <param name="server">The server.</param>
    /// <param name="initialDb">The initial database.</param>
    /// <param name="username">The username.</param>
    /// <param name="password">The password.</param>
    /// <param name="appName">Name of the application.</param>
    /// <param name="connectionTimeoutSeconds"></param>
    /// <returns></returns>
    /// <exception cref="System.Exception">Server Name is required in connection string</exception>
    public static (string sqlconnectionstring, string sqlconnectionstringSafe) BuildSQLConnectionString(
        bool isIntegratedSecurity,
        string server,
        string initialDb,
        string? username = null,
        string? password = null,
        string? appName = null,
        int? connectionTimeoutSeconds = null,
        int? commandTimeoutSeconds = null)
    {
        //check we have a valid server
        if (string.IsNullOrEmpty(server))
        {
            Log.Error("Server Name is required");
            throw new Exception("Server Name is required in connection string");
        }

        //check we have a username and password if not using integrated security
        var isSqlAuthenticationUsable = !string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password);
        if (!isIntegratedSecurity && !isSqlAuthenticationUsable)
        {
            Log.Error("Username and Password are required");
            throw new Exception("Connection string must have username and password");
        }

        //create the connection
        var scsb = new SqlConnectionStringBuilder
        {
            IntegratedSecurity = isIntegratedSecurity,
            DataSource = server,
            TrustServerCertificate = true
        };

        //use username and password for none integrated connection
        if (!isIntegratedSecurity)
        {
            scsb.UserID = username;
            //pass a string to password, so we can build our unsafe connection string later
            scsb.Password = password ?? string.Empty;
        }

        //if we are supporting provider db connection, set it
        if (!string.IsNullOrEmpty(appName))
        {
            scsb.ApplicationName = appName;
        }

        //set the db catalog
        if (!string.IsNullOrEmpty(initialDb))
        {
            scsb.InitialCatalog = initialDb;
        }

        // When no timeout is given, the 30-second default applies. The command timeout is only set
        // when supplied; otherwise the builder's own default stays in place.
        scsb.ConnectTimeout = connectionTimeoutSeconds ?? ConnectTimeoutSeconds;
        if (commandTimeoutSeconds != null)
        {
            scsb.CommandTimeout = commandTimeoutSeconds.Value;
        }

        //build the sql connection string from connection string builder object
        //this produces the regular sql connection string
        var sqlconnectionstring = scsb.ConnectionString;

        //safe check to set password to empty and then build a safe string for logging
        if (!string.IsNullOrEmpty(scsb.Password))
        {
            scsb.Password = "?????";
        }

        var sqlconnectionstringSafe = scsb.ConnectionString;
        return (sqlconnectionstring, sqlconnectionstringSafe);
    }

    public static (string sqlconnectionstring, string sqlconnectionstringSafe) BuildSQLConnectionStringLegacy(
        bool isIntegratedSecurity,
        string server,
        string initialDb,
        string? username = null,
        string? password = null,
        string? appName = null)
    {
        //check we have a valid server
        if (string.IsNullOrEmpty(server))
        {
            Log.Error("Server Name is required");
            throw new Exception("Server Name is required in connection string");
        }

        //check we have a username and password if not using integrated security
        var isSqlAuthenticationUsable = !string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password);
        if (!isIntegratedSecurity && !isSqlAuthenticationUsable)
        {
            Log.Error("Username and Password are required");
            throw new Exception("Connection string must have username and password");
        }

        //create the connection
        var sqlConnStrBuilder = new SqlConnectionStringBuilder
        {
            IntegratedSecurity = isIntegratedSecurity,
            DataSource = server,
            Encrypt = false
        };

        //use username and password for none integrated connection
        if (!isIntegratedSecurity)
        {
            sqlConnStrBuilder.UserID = username;
            //pass a string to password, so we can build our unsafe connection string later
            sqlConnStrBuilder.Password = password ?? string.Empty;
        }

        //if we are supporting provider db connection, set it
        if (!string.IsNullOrEmpty(appName))
        {
            sqlConnStrBuilder.ApplicationName = appName;
        }

        //set the db catalog
        if (!string.IsNullOrEmpty(initialDb))
        {
            sqlConnStrBuilder.InitialCatalog = initialDb;
        }

        sqlConnStrBuilder.ConnectTimeout = ConnectTimeoutSeconds;

        //build the sql connection string from connection string builder object
        //this produces the regular sql connection string
        var sqlconnectionstring = sqlConnStrBuilder.ConnectionString;

        //safe check to set password to empty and then build a safe string for logging
        if (!string.IsNullOrEmpty(sqlConnStrBuilder.Password))
        {
            sqlConnStrBuilder.Password = "?????";
        }

        var sqlconnectionstringSafe = sqlConnStrBuilder.ConnectionString;
        return (sqlconnectionstring, sqlconnectionstringSafe);
    }

    public static async Task<bool> DatabaseExistsAsync(string masterConnectionString, string databaseName)
    {
        // An empty or null state means no row matched, so the database is absent.
        return !string.IsNullOrEmpty(await GetDatabaseStateAsync(masterConnectionString, databaseName));
    }

    public static async Task<bool> DatabaseExistsAndOnlineAsync(string masterConnectionString, string databaseName)
    {
        // The state must be exactly ONLINE; states such as RESTORING, RECOVERING or OFFLINE count
        // as not online.
        return (await GetDatabaseStateAsync(masterConnectionString, databaseName)) == "ONLINE";
    }

    public static async Task<string> GetDatabaseStateAsync(string masterConnectionString, string databaseName)
    {
        // Matching is case-insensitive. If more than one name matched, the first row's state is
        // taken; with no match the result is null.
        return (await ListDatabasesAsync(masterConnectionString, new[] { databaseName }))
            .Select(x => x.state)
            .FirstOrDefault();
    }
    public static List<(string dbname, string state)> ListDatabases(string connectionString)
    {
        var existingDbs = new List<(string dbname, string state)>();

        var sqlText = @"select name, state_desc from sys.databases";
        using var sqlConnection = new SqlConnection(connectionString);
        using var command = new SqlCommand(sqlText, sqlConnection);
        sqlConnection.Open();
        var reader = command.ExecuteReader();
        while (reader.Read())
        {
            var name = reader["name"].ToString() ?? string.Empty;
            var state = reader["state_desc"].ToString() ?? string.Empty;
            existingDbs.Add((name, state));
            Log.Debug("found existing db: {FoundDbName} {State}", name, state);
        }

        return existingDbs;
    }
    public static async Task<List<(string dbname, string state)>> ListDatabasesAsync(string connectionString)
    {
        var existingDbs = new List<(string dbname, string state)>();

        var sqlText = @"select name, state_desc from sys.databases";
        using var sqlConnection = new SqlConnection(connectionString);
        using var command = new SqlCommand(sqlText, sqlConnection);
        await sqlConnection.OpenAsync();
        var reader = await command.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            var name = reader["name"].ToString() ?? string.Empty;
            var state = reader["state_desc"].ToString() ?? string.Empty;
            existingDbs.Add((name, state));
            Log.Debug("found existing db: {FoundDbName} {State}", name, state);
        }

        return existingDbs;
    }

    public static async Task<List<(string dbname, string state)>> ListDatabasesAsync(string connectionString, string[] expectedDbNames)
    {
        var existingDbs = await ListDatabasesAsync(connectionString);
        // A null or empty filter returns every database rather than none.
        if (expectedDbNames == null || !expectedDbNames.Any())
        {
            return existingDbs;
        }
        // Names compare ordinally ignoring case, so "sales" matches a database named "Sales".
        return existingDbs.Where(x => expectedDbNames.Any(e => string.Equals(e, x.dbname, StringComparison.OrdinalIgnoreCase))).ToList();
    }


    public static async Task<string[]> GetDatabasesNamesAsync(
        string connectionString,
        string[]? expectedDbNames = null)
    {
        return (await ListDatabasesAsync(connectionString, expectedDbNames))
            .Select(x => x.dbname)
            .ToArray();
    }

    /// <summary>
    /// Queries SQL Server to get database specific settings (compatibility level, collation, recovery model) such that we
    /// can create a replica database with these settings when doing data cloning.
    /// </summary>
    /// <param name="connectionString">A connection string to the SQL instance with access to read from the sys.databases table</param>
    /// <param name="dbName">Name of the database to retrieve settings for</param>
    /// <returns></returns>
    public static async Task<DatabaseInfo?> GetDatabasePropertiesAsync(string connectionString, string dbName)
    {
        await using var sqlConnection = new SqlConnection(connectionString);
        await sqlConnection.OpenAsync();
        var sqlText = @"SELECT compatibility_level, collation_name, recovery_model_desc, is_auto_close_on, is_auto_shrink_on FROM sys.databases WHERE name = @dbName";
        await using var command = new SqlCommand(sqlText, sqlConnection);
        command.Parameters.AddWithValue("@dbName", dbName);
        await using var reader = await command.ExecuteReaderAsync();
        // Returns null when no database has that name. Columns are read with non-nullable getters,
        // so a NULL collation would throw.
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
        return null;
    }

    public static async Task<bool> BackupDatabaseIfExistsAsync(
        string connectionString,
        string dbName,
        string backupFileName,
        bool singleUserMode = false)
    {
        using var sqlConnection = new SqlConnection(connectionString);
        await sqlConnection.OpenAsync();

        // Note: we do use the [ ] characters around the database name, or SQL will fail
        // with SqlException: Incorrect syntax near '-'.
        string sqlText;
        if (singleUserMode)
        {
            // Single-user mode with ROLLBACK IMMEDIATE ends other sessions before the backup. The
            // CATCH block and the trailing statement both return the database to MULTI_USER so
            // that a failed backup does not leave it locked to one connection.
            sqlText = $@"
                IF NOT EXISTS (select 1 from sys.databases where name = @param_dbName) BEGIN
                    SELECT 0
                    RETURN
                END
                ALTER DATABASE {QuoteName(dbName)} SET SINGLE_USER WITH ROLLBACK IMMEDIATE;
                BEGIN TRY
                    IF EXISTS (select 1 from sys.databases where name = @param_dbName) BEGIN
                		BACKUP DATABASE @param_dbName TO DISK = @param_backupFileName
                		SELECT 1
                	END ELSE SELECT 0
                END TRY
                BEGIN CATCH
                    ALTER DATABASE {QuoteName(dbName)} SET MULTI_USER; 
                    THROW;
                END CATCH
                ALTER DATABASE {QuoteName(dbName)} SET MULTI_USER;
            ";
        }
        else
        {
            sqlText = @"
                IF EXISTS (select 1 from sys.databases where name = @param_dbName) BEGIN
                    BACKUP DATABASE @param_dbName TO DISK = @param_backupFileName
                    SELECT 1
                END ELSE SELECT 0
            ";
        }

        // A CommandTimeout of 0 disables the client-side timeout, because a backup of a large
        // database can run far longer than the default command timeout.
        using var command = new SqlCommand(sqlText, sqlConnection) { CommandTimeout = 0 };
        command.Parameters.AddWithValue("@param_dbName", dbName);
        command.Parameters.AddWithValue("@param_backupFileName", backupFileName);
        // The script returns 1 when the database existed and was backed up, 0 when it did not
        // exist. ExecuteScalar yields the first column of the first row, so the cast to int relies
        // on one of those SELECTs running; if the backup fails, the THROW surfaces as a
        // SqlException before the cast.
        var result = (int)(await command.ExecuteScalarAsync())!;
        await sqlConnection.CloseAsync();
        return result == 1;
    }

    public static async Task<string> GetDatabaseBackupPathAsync(string connectionString)
    {
        // Reads the instance's default backup directory from its registry settings. The result row
        // exposes the value in the "Data" column.
        var q = @"EXEC master.dbo.xp_instance_regread N'HKEY_LOCAL_MACHINE', N'Software\Microsoft\MSSQLServer\MSSQLServer',N'BackupDirectory'";
        var row = await ExecQuerySingleRowAsync(connectionString, q);
        return (string)row["Data"];
    }

    /// <summary>
    /// This only works when the database already exists on the server: ALTER DATABASE runs before
    /// the restore and fails otherwise. The data and log files stay at the paths recorded in the
    /// backup.
    /// </summary>
    public static async Task RestoreDatabaseAsync(string connectionString, string dbName, string backupFileName)
    {
        // Note: we do use the [ ] characters around the database name, or SQL will fail
        // with SqlException: Incorrect syntax near '-'.
        var sqlText = $@" 
            
                ALTER DATABASE {QuoteName(dbName)} SET SINGLE_USER WITH ROLLBACK IMMEDIATE;
                BEGIN TRY                    
                    RESTORE DATABASE {QuoteName(dbName)} FROM DISK = @backupFileName WITH REPLACE
                END TRY
                BEGIN CATCH
                    ALTER DATABASE {QuoteName(dbName)} SET MULTI_USER; 
                    THROW;
                END CATCH
                ALTER DATABASE {QuoteName(dbName)} SET MULTI_USER; 
            ";

        using var sqlConnection = new SqlConnection(connectionString);
        using var command = new SqlCommand(sqlText, sqlConnection);
        command.CommandTimeout = 0; //disable command execution timeouts
        command.Parameters.Add("@backupFileName", SqlDbType.NVarChar, 4000).Value = backupFileName;
        await sqlConnection.OpenAsync();
        await command.ExecuteNonQueryAsync();
    }

    /// <summary>
    /// Restores a database when the backup file comes from a different SQL server. This is because when 
    /// a database backup is restored and the MDF and LDF files don't exist on this server, the restore will fail.
    /// Therefore, we have to get the desired data and log directories where we would like to put the MDF and LDF
    /// files, then use the RESTORE...WITH MOVE SQL query's to place the files in the desired directory.
    /// We attempt to restore the MDF and LDF to the current MDF and LDF locations of the existing database,
    /// IF the database exists. Otherwise, we use the default SQL server data and log directories and crate new 
    /// MDF and LDF files with the same base filename as the database name.
    /// </summary>
    /// <param name="connectionString"></param>
    /// <param name="dbName"></param>
    /// <param name="backupFileName"></param>
    /// <returns></returns>
    public static async Task RestoreDatabaseWithBackupOfAnotherServerAsync(string connectionString, string dbName, string backupFileName)
    {
        // Doubling single quotes keeps the name valid inside the quoted MOVE literals: O'Brien
        // becomes O''Brien.
        var dbNameEscapedForBuiltInMoveFunction = dbName.Replace("'", "''");
        // The {0} slot takes the bracket-quoted name for ALTER and RESTORE. The {1} and {2} slots
        // are string literals inside MOVE, so single quotes are doubled there. They hold the
        // logical file names assumed to be in the backup: for database "Sales" they are 'Sales'
        // and 'Sales_log'. A backup whose logical names differ will not restore through this path.
        var sqlText = string.Format(@"DECLARE @dataPath nvarchar(max), @logPath nvarchar(max)
SELECT @dataPath = mdf.physical_name, @logPath = ldf.physical_name
FROM (SELECT * FROM sys.master_files WHERE type_desc = 'ROWS') mdf
JOIN (SELECT * FROM sys.master_files WHERE type_desc = 'LOG') ldf ON mdf.database_id = ldf.database_id
JOIN sys.databases db ON db.database_id = mdf.database_id
WHERE db.name = @param_dbName

IF @dataPath IS NULL
BEGIN
    SELECT @dataPath = CONCAT(CONVERT(nvarchar(max), SERVERPROPERTY('InstanceDefaultDataPath')), @param_dbName, '.mdf')
END
IF @logPath IS NULL
BEGIN
    SELECT @logPath = CONCAT(CONVERT(nvarchar(max), SERVERPROPERTY('InstanceDefaultLogPath')), @param_dbName, '_log.ldf')
END

IF EXISTS (SELECT name from sys.databases WHERE name = @param_dbName)
BEGIN
    ALTER DATABASE {0} SET SINGLE_USER WITH ROLLBACK IMMEDIATE;
END
BEGIN TRY
    RESTORE DATABASE {0} FROM DISK = @param_backupFileName WITH MOVE '{1}' TO @dataPath, MOVE '{2}' TO @logPath, REPLACE
END TRY
BEGIN CATCH
    IF EXISTS (SELECT name from sys.databases WHERE name = @param_dbName)
    BEGIN
        ALTER DATABASE {0} SET MULTI_USER;
    END;
    THROW;
END CATCH
IF EXISTS (SELECT name from sys.databases WHERE name = @param_dbName)
BEGIN
    ALTER DATABASE {0} SET MULTI_USER;
END", QuoteName(dbName), dbNameEscapedForBuiltInMoveFunction, dbNameEscapedForBuiltInMoveFunction + "_log");

        // The file paths come from the existing database when there is one. Otherwise they come
        // from the instance default data and log directories plus <dbName>.mdf and
        // <dbName>_log.ldf. MULTI_USER is restored only when the database exists, because a fresh
        // restore has no prior state to reset.
        using var sqlConnection = new SqlConnection(connectionString);
        using var command = new SqlCommand(sqlText, sqlConnection);
        command.CommandTimeout = 0; //disable command execution timeouts
        // 128 characters matches the sysname length SQL Server allows for database names.
        command.Parameters.Add("@param_dbName", SqlDbType.NVarChar, 128).Value = dbName;
        command.Parameters.Add("@param_backupFileName", SqlDbType.NVarChar, 4000).Value = backupFileName;
        await sqlConnection.OpenAsync();
        await command.ExecuteNonQueryAsync();
    }

    public static async Task InsertMigrationRecordAsync(
        string connectionString,
        string dbName,
        string migrationFileName,
        string migrationTableName = "_MigrationHistory")
    {
        // Closing brackets are doubled so that both names stay inside their [ ] delimiters. The
        // insert relies on the table having exactly two columns, file name then timestamp, in that
        // order.
        var sqlText = $"INSERT INTO [{dbName?.Replace("]", "]]")}].dbo.[{migrationTableName?.Replace("]", "]]")}] values (@FileName, @Timestamp)";
        using var sqlConnection = new SqlConnection(connectionString);
        using var command = new SqlCommand(sqlText, sqlConnection);
        command.Parameters.Add("@FileName", SqlDbType.NVarChar).Value = migrationFileName;
        command.Parameters.Add("@Timestamp", SqlDbType.DateTimeOffset).Value = DateTimeOffset.UtcNow;
        await sqlConnection.OpenAsync();
        await command.ExecuteNonQueryAsync();
    }

    public static async Task<string> GetLatestCustomMigrationRecordAsync(string connectionString)
    {
        var result = "error";
        using var con = new SqlConnection(connectionString);
        // Ordering by MigrationId descending takes the highest id as the latest, so ids must
        // increase with application order.
        using var cmd = new SqlCommand("select TOP 1 * from _MigrationHistory order by MigrationId desc", con);
        cmd.CommandType = CommandType.Text;
        await con.OpenAsync();
        var reader = await cmd.ExecuteReaderAsync();
        if (reader.HasRows)
        {
            await reader.ReadAsync();
            var timestamp = reader["TimeStamp"];
            var filename = reader["Filename"];
            var id = reader["MigrationId"];
            result = $"latest migration applied is: id={id}, file={filename}, time={timestamp}";
        }
        else
        {
            result = "latest migration applied is: none yet";
        }

        return result;
    }

    /// <summary>
    /// The EF Core history table is tried first, then __MigrationHistory. A failing query, such as
    /// a missing table, is swallowed and the next table is tried. Only when both fail does this
    /// throw.
    /// </summary>
    public static async Task<string> GetLatestEfCoreMigrationRecordAsync(string connectionString)
    {
        var result = "error";
        var found = false;
        using var con = new SqlConnection(connectionString);
        await con.OpenAsync();
        try
        {
            using var cmd = new SqlCommand("select TOP 1 * from __EFMigrationsHistory order by MigrationId desc", con);
            cmd.CommandType = CommandType.Text;
            var reader = await cmd.ExecuteReaderAsync();
            if (reader.HasRows)
            {
                await reader.ReadAsync();
                var id = reader["MigrationId"];
                result = $"latest EF Core migration applied is: id={id}";
            }
            else
            {
                result = "latest EF Core migration applied is: none yet";
            }
            found = true;
        }
        catch
        {
            found = false;
        }

        if (!found)
        {
            try
            {
                using var cmd = new SqlCommand("select TOP 1 * from __MigrationHistory order by MigrationId desc", con);
                cmd.CommandType = CommandType.Text;
                var reader = await cmd.ExecuteReaderAsync();
                if (reader.HasRows)
                {
                    await reader.ReadAsync();
                    var id = reader["MigrationId"];
                    result = $"latest migration applied is: id={id}";
                }
                else
                {
                    result = "latest migration applied is: none yet";
                }
                found = true;
            }
            catch
            {
                found = false;
            }
        }

        if (!found)
        {
            throw new Exception("Failed to find migration table");
        }

        return result;
    }

    /// <summary>
    /// The name as a bracket-quoted T-SQL identifier, as QUOTENAME does: "a]b" gives "[a]]b]".
    /// </summary>
    private static string QuoteName(string name) => "[" + name.Replace("]", "]]") + "]";

    public static async Task<bool> DropDatabaseAsync(string connectionString, string dbName)
    {
        try
        {
            using var sqlConnection = new SqlConnection(connectionString);

            //the following command forces dbName to be killed if it exists, even if it is in use
            //else, we will get a SqlException: Cannot drop the database because it is currently in use.
            const string sqlText = @"
                    DECLARE @DBName nvarchar(128) = @paramDbName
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
            using var command = new SqlCommand(sqlText, sqlConnection);
            command.Parameters.AddWithValue("@paramDbName", dbName);
            await sqlConnection.OpenAsync();
            await command.ExecuteNonQueryAsync();
            await sqlConnection.CloseAsync();

            // A true result means the script finished without error, whether or not the database
            // existed. Only a SqlException is turned into false; any other exception propagates.
            return true;
        }
        catch (SqlException e)
        {
            Log.Error(e, "Failed to drop {DbName} database", dbName);
            return false;
        }
    }

    [TestSqlCall("$connStrMainDb", "username", "pass", "Administrator", true)]
    public static async Task AddUserAsync(
        string connectionString,
        string username,
        string passwordHash,
        string rollName,
        bool mustChangePassword,
        ProductVersion? version = null)
    {
        try
        {
            // The flag is sent as a bit parameter, so true maps to 1 and false to 0.
            var mustChange = mustChangePassword == false ? 0 : 1;

            //query SecurityUsers table to see if the admin user exists
            var query = @"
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
							IsPasswordChangeRequired = @param_mustChange,
							LastLogin = null,
							LastPasswordChange = null,
							 Source = @param_source,
							 LastModified = @theNow,
							 IsLoggedIn = 0,
							 IsLockedOut = 0,
							 FailedLoginAttempts = 0
						Where Id = @UID	
					 END ELSE BEGIN
						 Insert into SecurityUsers 
							 (IsEnabled, FullName, Email, PasswordHash, UserName, Anonymized, IsPasswordChangeRequired, Source, ExternalId, Created, LastModified, IsLoggedIn, FailedLoginAttempts, IsLockedOut)
						 values (1, @param_username, '', @param_hashword, @param_username, 0, @param_mustChange, @param_source, NEWID(), @theNow, @theNow, 0, 0, 0);
						 SELECT @UID = SCOPE_IDENTITY();
					 END
					 Declare @roleAdminId int
					 Select @roleAdminId = Id from SecurityRoles where Name = @param_rollName
					 DELETE SecurityUserRoles where SecurityUserId = @UID;
					 INSERT INTO SecurityUserRoles values (@UID, @roleAdminId);
								 ";

            using var sqlConnection = new SqlConnection(connectionString);
            await sqlConnection.OpenAsync();
            using var command = new SqlCommand(query, sqlConnection)
            {
                Parameters =
                    {
                        { "@param_username", SqlDbType.NVarChar }
                    }
            };

            command.Parameters["@param_username"].Value = username;
            command.Parameters.Add("@param_hashword", SqlDbType.NVarChar);
            command.Parameters["@param_hashword"].Value = passwordHash;
            command.Parameters.Add("@param_source", SqlDbType.NVarChar);
            // Accounts created or reset here are always tagged with the Local identity source.
            command.Parameters["@param_source"].Value = IDPSource.Local.ToString();
            command.Parameters.Add("@param_mustChange", SqlDbType.Bit);
            command.Parameters["@param_mustChange"].Value = mustChange;
            command.Parameters.Add("@param_rollName", SqlDbType.NVarChar);
            command.Parameters["@param_rollName"].Value = rollName;
            await command.ExecuteNonQueryAsync();

            await sqlConnection.CloseAsync();
        }
        catch (SqlException ex)
        {
            // Error 18456 is a login failure, reported as a credentials problem. Other SQL errors
            // are logged and rethrown with their message. Every path wraps the cause in a plain
            // Exception, so callers lose the SqlException number and stack.
            if (ex.Number == sqlInvalidCredCode)
            {
                Log.Error("There was a problem connecting to the SQL database. Please check your username and password");
                throw new Exception("There was a problem connecting to the SQL database. Please check your username and password");
            }
            else
            {
                Log.Error("SQL Server Exception: {SeMessage}", ex.Message);
            }

            throw new Exception("SQL Server Exception: " + ex.Message);
        }
        catch (Exception ex)
        {
            Log.Error("Generic Exception: {ExMessage}", ex.Message);
            throw new Exception("Exception: " + ex.Message);
        }
    }

    [TestSqlCall("$connStrMainDb", "username")]
    public static async Task<bool> DoesUserExistAsync(string connectionString, string username)
    {
        var query = @"SELECT Id FROM SecurityUsers WHERE username = @param_username";

        using var sqlConnection = new SqlConnection(connectionString);

        await sqlConnection.OpenAsync();
        var command = new SqlCommand(query, sqlConnection);
        command.Parameters.AddWithValue("@param_username", username);
        var queryResponse = await command.ExecuteScalarAsync();

        // Any returned row counts as existing. The match uses the column's collation, which may
        // ignore case.
        var usernameExists = queryResponse != null;

        return usernameExists;
    }
}
