/*
 * Wraps ADO.NET access to SQL Server for installer and service code. It builds connection strings,
 * lists, backs up, restores and drops databases, and records migrations. It seeds users, API
 * clients, keys, product rows and certificates, exports old rows to CSV, and reads or writes
 * cluster, configuration, DTD package and logging settings. Nearly every method opens its own
 * SqlConnection from the string it is given and closes it before returning, so the only shared
 * state is the Log field and calls can come in any order. Several reads are layered:
 * DatabaseExists and DatabaseExistsAndOnline go through GetDatabaseState and ListDatabases,
 * product-information and single config lookups go through ExecQueryScalar, and the Boss lookup
 * goes through ExecQuerySingleRow. Public wrappers around the Internal methods turn SqlException
 * into a logged warning with a null or empty result, or no result for the void one, while the
 * Internal methods let it propagate.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using log4net;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Dratavo.IoT.NetStandardCommon.Archival;
using Dratavo.IoT.NetStandardCommon.Clusterization;
using Dratavo.IoT.NetStandardCommon.DeviceTypeDefinition;
using Dratavo.IoT.NetStandardCommon.Encryption;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Dratavo.IoT.NetStandardCommon.Databases;

namespace Dratavo.IoT.NetStandardCommon
{
    /// <summary>
    /// try to keep this class as free of Management Server specific queries
    /// </summary>
    public static class SQLHelper
    {
        /// <summary>
        /// Compared with SqlException.Number in AddUser and SetDBProperties; a match replaces the
        /// server's error text with a message asking to check the SQL username and password.
        /// </summary>
        public static readonly int sqlInvalidCredCode = 18456;
        /// <summary>
        /// The only static state besides that constant: one log4net logger named "SQLHelper",
        /// shared by all methods and used for debug traces and for logging errors before they are
        /// rethrown or turned into return values.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger("SQLHelper");

        // turn off autoclose to prevent contention errors when we query the db a lot

        // In SQL Server, DML operations are partially asynchronous from the user transaction..
        // It is possible in some instances to improve performance by introducing a one 
        // millisecond delay in transaction log flush operations and processerbulk to allow
        // for transaction flush piggybacking from different concurrent sessions.

        public static (string conn, string logString) BuildSQLConnectionString(
            bool isIntegratedSecurity,
            string server,
            string initialDb,
            string username = null,
            string password = null,
            string appName = null,
            int? connectionTimeoutSeconds = null)
        {
            // Returns conn, used to open connections, and logString, the same settings with the
            // password masked, meant for logs. Inputs are checked before anything is built: an
            // empty server throws, and unless integrated security is chosen both username and
            // password must be non-empty. Example: isIntegratedSecurity false with username "user"
            // and password "" throws, while isIntegratedSecurity true with no credentials passes.
            if (string.IsNullOrEmpty(server))
            {
                Log.Error(string.Format("Server Name is required"));
                throw new Exception("Server Name is required in connection string");
            }
            // Credentials count only when both parts are present; with integrated security this
            // flag does not matter, and any username or password passed in is then left out by the
            // branch below.
            bool hasSqlAuth = !string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password);
            if (!isIntegratedSecurity && !hasSqlAuth)
            {
                Log.Error(string.Format("Username and Password are required"));
                throw new Exception("Connection string must have username and password");
            }

            // SqlConnectionStringBuilder writes keyword=value text with values quoted as needed,
            // so a server name or password holding a semicolon or quote does not split into extra
            // keywords.
            var conial = new SqlConnectionStringBuilder
            {
                IntegratedSecurity = isIntegratedSecurity,
                DataSource = server,
            };
            // User ID and Password are set only for SQL authentication; an integrated-security
            // string carries no credentials even if some were passed in.
            if (!isIntegratedSecurity)
            {
                conial.UserID = username;
                conial.Password = password ?? string.Empty;
            }
            // Optional keywords are added only when given, so a null or empty appName or initialDb
            // leaves the builder's defaults in place.
            if (!string.IsNullOrEmpty(appName))
            {
                conial.ApplicationName = appName;
            }
            if (!string.IsNullOrEmpty(initialDb))
            {
                conial.InitialCatalog = initialDb;
            }
            // A null timeout keeps the builder's current ConnectTimeout; a value such as 5 gives
            // "Connect Timeout=5" in both returned strings.
            conial.ConnectTimeout = connectionTimeoutSeconds ?? conial.ConnectTimeout;
            // The usable string is captured before masking; moving this below the masking step
            // would hand callers a string whose password is the mask.
            string conn = conial.ConnectionString;

            // Masking changes the same builder, so every other keyword in logString matches conn;
            // with integrated security no password is set and logString equals conn.
            if (!string.IsNullOrEmpty(conial.Password))
            {
                conial.Password = "?????";
            }
            string logString = conial.ConnectionString;
            return (conn, logString);
        }

        /// <summary>
        /// you might need to also check if database is ONLINE or not
        /// </summary>
        /// <param name="masterConnectionString"></param>
        /// <param name="databaseName"></param>
        /// <returns></returns>
        public static bool DatabaseExists(string masterConnectionString, string databaseName)
        {
            // Any non-empty state counts, so a database that is OFFLINE, RESTORING or SUSPECT is
            // still reported as existing; only a name that is not listed gives false.
            return !string.IsNullOrEmpty(GetDatabaseState(masterConnectionString, databaseName));
        }

        public static bool DatabaseExistsAndOnline(string masterConnectionString, string databaseName)
        {
            // Compares with the exact text "ONLINE"; a missing database yields null and so false,
            // as does every other state.
            return GetDatabaseState(masterConnectionString, databaseName) == "ONLINE";
        }

        /// <summary>
        /// get one of:
        /// "ONLINE","OFFLINE","RESTORING", "RECOVERING", "RECOVERY_PENDING", "SUSPECT", "EMERGENCY"
        /// etc etc etc
        /// otherwise null
        /// </summary>
        /// <param name="masterConnectionString"></param>
        /// <param name="databaseName"></param>
        /// <returns></returns>
        public static string GetDatabaseState(string masterConnectionString, string databaseName)
        {
            // Filters the full list by this one name without regard to case and returns the
            // state_desc of the first match, or null when nothing matches. A null databaseName
            // still forms a one-element filter, which matches no row and so also gives null.
            return
                ListDatabases(masterConnectionString, new[] { databaseName })
                .Select(x => x.Item2)
                .FirstOrDefault();
        }

        /// <summary>
        /// Reads each row of sys.databases as a (name, state_desc) pair in the order the server
        /// returns them, with no filtering by state.
        /// </summary>
        public static List<(string, string)> ListDatabases(string connectionString)
        {
            var databaseNames = new List<(string, string)>();
            const string sql = "select name, state_desc from sys.databases";

            // catalog seems to be case insensitive
            // sys.schemas and sys.databases
            // to see all databases you need to use sys.server_principals (logins) and sys.database_principal (users)
            using (var conn = new SqlConnection(connectionString))
            using (var cmd = new SqlCommand(sql, conn))
            {
                conn.Open();
                var reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // Both columns are turned into text with ToString, so each tuple is the
                    // database name plus a state text such as "ONLINE".
                    string name = reader["name"].ToString();
                    string state = reader["state_desc"].ToString();
                    databaseNames.Add((name, state));
                    Log.Debug("found existing db: " + name + " " + state);
                }
            }

            return databaseNames;
        }

        /// <summary>
        /// With a null or empty filter the full list is returned unchanged. Otherwise each server
        /// row is kept when any expected name equals it under OrdinalIgnoreCase, so results keep
        /// the server's spelling and order, and a name repeated in the filter is not repeated in
        /// the result. Example: filter {"lookupdb", "LOOKUPDB"} against a row ("LookupDB",
        /// "ONLINE") returns that single tuple.
        /// </summary>
        public static List<(string, string)> ListDatabases(string connectionString, string[] expectedDbNames)
        {
            var allDatabases = ListDatabases(connectionString);
            if (expectedDbNames == null || !expectedDbNames.Any())
                return allDatabases;

            // case insensitive search
            var expectedDatabases = allDatabases
                .Where(x => expectedDbNames.Any(e => string.Equals(e, x.Item1, StringComparison.OrdinalIgnoreCase)))
                .ToList();
            return expectedDatabases;
        }


        /// <summary>
        /// returns all database names: "DratavoConnectManagementServer", "LookupDB"
        /// or... specific ones if you pass an array in
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="expectedDbNames"></param>
        /// <returns></returns>
        public static string[] GetDatabasesNames(string connectionString, string[] expectedDbNames = null)
        {
            // Projects the filtered list to names only, keeping the server's spelling; a null or
            // omitted filter returns every database name.
            return ListDatabases(connectionString, expectedDbNames)
                .Select(x => x.Item1)
                .ToArray();
        }

        /// <summary>
        /// Perform a whole-database backup of specified database (if exists, otherwise does nothing)
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="dbName">database name</param>
        /// <param name="backupFileName">target file name</param>
        /// <returns>true if operation was successful, false otherwise</returns>
        public static bool BackupDatabaseIfExists(string connectionString, string dbName, string backupFileName)
        {
            // The existence check and the backup run in one batch on the server, so the decision
            // uses the server's catalog at that moment. Returns true when the batch selected 1 and
            // false when no database of that name exists. The backup path is resolved by SQL
            // Server on its own machine, not by this process.
            using (var sqlConnection = new SqlConnection(connectionString))
            {
                sqlConnection.Open();

                // CommandTimeout 0 removes the client-side limit, so a long backup is not
                // cancelled by the default 30 second timeout. Both the database name and the path
                // go in as parameters, which BACKUP DATABASE accepts in place of literals.
                var SQLCommand = new SqlCommand(
                    @"
                IF EXISTS (select 1 from sys.databases where name = @param_dbName) BEGIN
                    BACKUP DATABASE @param_dbName TO DISK = @param_backupFileName
                    SELECT 1
                END ELSE SELECT 0
            ", sqlConnection)
                { CommandTimeout = 0 };

                SQLCommand.Parameters.AddWithValue("@param_dbName", dbName);
                SQLCommand.Parameters.AddWithValue("@param_backupFileName", backupFileName);
                // The batch ends in SELECT 1 or SELECT 0, both integers, so the first column of
                // the first row is cast straight to int.
                var exists_after = (int)SQLCommand.ExecuteScalar();
                sqlConnection.Close();

                return exists_after == 1;
            }
        }

        /// <summary>
        /// Replaces the database backing the connection string, using the provided backup file. This will be done in SINGLE_USER mode, and open
        /// connections that block this SINGLE_USER requirement be aggressively terminated.
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="dbName"></param>
        /// <param name="backupFileName"></param>
        public static void RestoreDatabase(string connectionString, string dbName, string backupFileName)
        {
            // Here the name and path are spliced into the statement text rather than passed as
            // parameters, so they are escaped first: a name "a]b" becomes [a]]b] and a path
            // a'b.bak becomes 'a''b.bak'.
            string safeDbName = EscapeSqlIdentifier(dbName);
            string safeBackupFileName = EscapeSqlLiteral(backupFileName);
            // Order matters: SINGLE_USER WITH ROLLBACK IMMEDIATE rolls back and disconnects other
            // sessions so RESTORE gets exclusive use, and REPLACE overwrites the existing
            // database. If RESTORE fails, the CATCH block sets MULTI_USER again before THROW
            // passes the error on, so the database is not left limited to one user; on success the
            // final statement does the same.
            string sql = $@" 
            
                ALTER DATABASE [{safeDbName}] SET SINGLE_USER WITH ROLLBACK IMMEDIATE;
                BEGIN TRY
                    RESTORE DATABASE [{safeDbName}] FROM DISK = '{safeBackupFileName}' WITH REPLACE
                END TRY
                BEGIN CATCH
                    ALTER DATABASE [{safeDbName}] SET MULTI_USER; 
                    THROW;
                END CATCH
                ALTER DATABASE [{safeDbName}] SET MULTI_USER; 
            ";

            // Runs through ExecuteSimpleQuery on a new connection with CommandTimeout 0, so a
            // large restore has no client-side time limit; an error raised by THROW reaches the
            // caller as SqlException.
            ExecuteSimpleQuery(connectionString, sql.ToString(), commandTimeout: 0);
        }

        /// <summary>
        /// upgradedb tool uses timestamp so we'll just do the same
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="migrationFileName"></param>
        public static void InsertMigrationRecord(string connectionString, string dbName, string migrationFileName)
        {
            // table will be created as part of the onstart of the app (there's a sql script that comes with the upgrade tool gui util)

            string dbPrefix = string.IsNullOrEmpty(dbName) ? string.Empty : "[" + EscapeSqlIdentifier(dbName) + "]";
            // With dbName "Main" the target becomes [Main].dbo._MigrationHistory, while a null or
            // empty dbName leaves the name starting at ".dbo.". The VALUES list names no columns,
            // so it relies on the table's insertable columns being the file name then the
            // timestamp, in that order.
            string sql =
                "INSERT INTO " + dbPrefix + ".dbo._MigrationHistory values (@FileName, @Timestamp)";

            using (var conn = new SqlConnection(connectionString))
            using (var cmd = new SqlCommand(sql, conn))
            {
                cmd.Parameters.Add("@FileName", SqlDbType.NVarChar).Value = migrationFileName;
                // The timestamp is taken in UTC from this machine's clock at insert time, not from
                // the SQL Server clock.
                cmd.Parameters.Add("@Timestamp", SqlDbType.DateTimeOffset).Value = DateTimeOffset.UtcNow;
                conn.Open();
                cmd.ExecuteNonQuery();
            }
        }

        // custom tables

        /// <summary>
        /// return latest migration
        /// select TOP 1 * from _migrationhistory order by migrationid desc
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public static string GetLatestCustomMigrationRecord(string connectionString)
        {
            // Returns a sentence for display rather than raw values. It reads the row with the
            // greatest MigrationId in _MigrationHistory of the connection's database and formats
            // its id, file and time, or reports "none yet" when the table is empty. A missing
            // table or a connection failure throws out of the method.
            string latestMigration = "error";
            using (var conn = new SqlConnection(connectionString))
            using (var cmd = new SqlCommand("select TOP 1 * from _MigrationHistory order by MigrationId desc", conn))
            {
                cmd.CommandType = CommandType.Text;
                conn.Open();

                var reader = cmd.ExecuteReader();
                if (reader.HasRows)
                {
                    reader.Read();
                    var timestamp = reader["TimeStamp"];
                    var filename = reader["Filename"];
                    var id = reader["MigrationId"];
                    latestMigration = $"latest migration applied is: id={id}, file={filename}, time={timestamp}";
                }
                else
                {
                    latestMigration = "latest migration applied is: none yet";
                }
            }
            return latestMigration;
        }

        /// <summary>
        /// get latest ef migration
        /// you dont need to know or parse the name, you're just trying to make a decision to upgrade or rollback database
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public static string GetLatestEfMigrationRecord(string connectionString)
        {
            // Same pattern as the custom version, against __MigrationHistory with two leading
            // underscores, reporting only MigrationId. The order is MigrationId descending, so
            // "latest" means the greatest id by the column's sort order, not the most recent
            // insert.
            string latestMigration = "error";
            using (var conn = new SqlConnection(connectionString))
            using (var cmd = new SqlCommand("select TOP 1 * from __MigrationHistory order by MigrationId desc", conn))
            {
                cmd.CommandType = CommandType.Text;
                conn.Open();

                var reader = cmd.ExecuteReader();
                if (reader.HasRows)
                {
                    reader.Read();
                    var migrationId = reader["MigrationId"];
                    latestMigration = $"latest migration applied is: id={migrationId}";
                }
                else
                {
                    latestMigration = "latest migration applied is: none yet";
                }
            }
            return latestMigration;
        }

        /// <summary>
        /// Same as the previous method but reads __EFMigrationsHistory, returning text of the same
        /// form.
        /// </summary>
        public static string GetLatestEfCoreMigrationRecord(string connectionString)
        {
            string latestMigration = "error";
            using (var conn = new SqlConnection(connectionString))
            using (var cmd = new SqlCommand("select TOP 1 * from __EFMigrationsHistory order by MigrationId desc", conn))
            {
                cmd.CommandType = CommandType.Text;
                conn.Open();

                var reader = cmd.ExecuteReader();
                if (reader.HasRows)
                {
                    reader.Read();
                    var migrationId = reader["MigrationId"];
                    latestMigration = $"latest migration applied is: id={migrationId}";
                }
                else
                {
                    latestMigration = "latest migration applied is: none yet";
                }
            }
            return latestMigration;
        }

        /// <summary>
        /// connection string uses master database (special, always there)
        /// if, once you get there, the database doesnt exist, then you can reasonably assume that its ok to proceed with
        ///  a new install.
        /// the dropdatabase statement itself is idempotent but run it anyway
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="dbName"></param>
        /// <returns></returns>
        public static bool DropDatabase(string connectionString, string dbName)
        {
            // The batch loops while the database still exists. Each pass gathers a KILL for every
            // session attached to that database other than this one, executes them, drops the
            // database through QUOTENAME, waits two seconds and checks again. A database that is
            // not there skips the loop and still returns true. A SqlException is logged and turned
            // into false; other exceptions propagate.
            try
            {
                using (var conn = new SqlConnection(connectionString))
                {
                    conn.Open();
                    // @SQL builds text such as "Kill 53;Kill 61;" across the matching rows; when
                    // no other session is attached it stays NULL and that EXEC runs nothing before
                    // the DROP. The name is embedded as a quoted literal with single quotes
                    // doubled by EscapeSqlLiteral.
                    new SqlCommand(
                        @"
                    DECLARE @DBName varchar(50) = '" + EscapeSqlLiteral(dbName) + @"'
                    WHILE EXISTS(select NULL from sys.databases where name = @DBName )
                    BEGIN
                        DECLARE @SQL varchar(max)
                        SELECT @SQL = COALESCE(@SQL, '') + 'Kill ' + Convert(varchar, SPId) + ';'
                            FROM MASTER..SysProcesses
                            WHERE DBId = DB_ID(@DBName) AND SPId <> @@SPId
                        EXEC(@SQL)
                        EXEC('DROP DATABASE ' + QUOTENAME(@DBName))
                        WAITFOR DELAY '00:00:02';  
                    END", conn)
                    .ExecuteNonQuery();

                    conn.Close();
                    return true;
                }
            }
            catch (SqlException ex)
            {
                Log.Error("Failed to drop " + dbName + " database", ex);
                return false;
            }
        }

        /// <summary>
        /// Upserts one local user by username and then replaces its role assignments with the
        /// single role named rollName, all in one batch. The hash is stored as given.
        /// mustChangePassword becomes a literal 0 or 1, and the role name is spliced in with its
        /// quotes doubled, while username and hash travel as parameters.
        /// </summary>
        [TestSqlCall("$connStrMainDb", "username", "pass", "Administrator", true)]
        public static void AddUser(string connectionString, string username, string passwordHash, string rollName, bool mustChangePassword)
        {
            try
            {
                // once we ask the user for a username / password initially, we need to insert the admin user account with those credentials.
                // also if one already exists, be sure to update all fields with fresh data (especially password!)
                // further, in the worst case we need to figure out the role id of the admin role otherwise this user won't have admin priviledges!
                string requriedChangePassword = "0";

                if (mustChangePassword)
                {
                    requriedChangePassword = "1";
                }

                // For an existing user the UPDATE re-enables the account, resets name, hash,
                // lock-out, login state and failure counters, and sets Source to the Local
                // member's name. For a new user the INSERT uses a positional VALUES list, so it
                // depends on the SecurityUsers column order, and SCOPE_IDENTITY supplies the new
                // Id. The DELETE then INSERT at the end leaves one SecurityUserRoles row for that
                // user.
                string query = @"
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
		                    IsPasswordChangeRequired = " + requriedChangePassword + @",
		                    LastLogin = null,
		                    LastPasswordChange = null,
                            Source = '" + IDPSource.Local.ToString() + @"',
                            LastModified = @theNow,
                            IsLoggedIn = 0,
                            IsLockedOut = 0,
                            FailedLoginAttempts = 0
	                    Where Id = @UID	
                    END ELSE BEGIN
	                    Insert into SecurityUsers values (1, @param_username, '', @param_hashword, @param_username, 0, " + requriedChangePassword + @", null, null, '" + IDPSource.Local.ToString() + @"', NEWID(), @theNow, @theNow, 0, 0, 0, null  );
                        SELECT @UID = SCOPE_IDENTITY();
                    END
                    Declare @roleAdminId int
                    Select @roleAdminId = Id from SecurityRoles where Name = '" + EscapeSqlLiteral(rollName) + @"'
                    DELETE SecurityUserRoles where SecurityUserId = @UID;
                    INSERT INTO SecurityUserRoles values (@UID, @roleAdminId);
                                ";


                var conn = new SqlConnection(connectionString);
                conn.Open();
                var SQLCommand = new SqlCommand(query, conn);
                {
                    // Both parameters are declared NVarChar without a size, so SqlClient sizes
                    // them from each value.
                    SQLCommand.Parameters.Add("@param_username", SqlDbType.NVarChar);
                    SQLCommand.Parameters["@param_username"].Value = username;
                    SQLCommand.Parameters.Add("@param_hashword", SqlDbType.NVarChar);
                    SQLCommand.Parameters["@param_hashword"].Value = passwordHash;
                }

                SQLCommand.ExecuteNonQuery();
                conn.Close();
            }
            catch (SqlException ex)
            {
                // Exceptions thrown inside this handler leave the method directly and are not
                // caught by the catch (Exception) clause below. The new exception carries only
                // message text, not the original as inner exception, and a login failure number
                // gets a fixed credential message instead of the server's text.
                if (ex.Number == sqlInvalidCredCode)
                {
                    Log.Error("There was a problem connecting to the SQL database. Please check your username and password");
                    throw new Exception("There was a problem connecting to the SQL database. Please check your username and password");

                }
                else
                {
                    Log.Error("SQL Server Exception: " + ex.Message);
                    throw new Exception("SQL Server Exception: " + ex.Message);
                }
            }
            catch (Exception e)
            {
                Log.Error("Generic Exception: " + e.Message);
                throw new Exception("Exception: " + e.Message);
            }
        }

        // generally turned on by default unless you specify otherwise
        // and rely on connectiontimeout
        // https://stackoverflow.com/questions/10653314/should-i-close-the-connection-to-a-database-when-i-have-finished-using-it
        public static void SetDBProperties(string connectionString, string dbName)
        {
            try
            {
                // Both statements run in one batch against the named database. AUTO_CLOSE OFF
                // keeps it open after the last connection leaves, and DELAYED_DURABILITY FORCED
                // makes every commit in it delayed-durable, so the latest commits can be lost if
                // the server stops before the log is flushed. The name is bracketed with ]
                // doubled, e.g. "a]b" becomes [a]]b].
                string sql = @"
	                ALTER DATABASE  [" + EscapeSqlIdentifier(dbName) + @"] SET AUTO_CLOSE OFF
                    ALTER DATABASE  [" + EscapeSqlIdentifier(dbName) + @"] SET DELAYED_DURABILITY = FORCED;
                   ";




                var conn = new SqlConnection(connectionString);
                conn.Open();
                var SQLCommand = new SqlCommand(sql, conn);
                SQLCommand.ExecuteNonQuery();
                conn.Close();
            }
            catch (SqlException ex)
            {
                // Same error mapping as AddUser: a login failure number gives the credential
                // message, any other SqlException is rewrapped with its text, and the catch below
                // does not see either rethrown exception.
                if (ex.Number == sqlInvalidCredCode)
                {
                    Log.Error("There was a problem connecting to the SQL database. Please check your username and password");
                    throw new Exception("There was a problem connecting to the SQL database. Please check your username and password");

                }
                else
                {
                    Log.Error("SQL Server Exception: " + ex.Message);
                    throw new Exception("SQL Server Exception: " + ex.Message);
                }
            }
            catch (Exception e)
            {
                Log.Error("Generic Exception: " + e.Message);
                throw new Exception("Exception: " + e.Message);
            }
        }

        [TestSqlCall("$connStrMainDb", "name", "clientId", "clientSecret", true)]
        public static void UpsertApiClient(string connectionString, string name, string clientId, string clientSecretSecured, bool isEditable)
        {
            // Keyed on clientId. An existing client gets only a new secret, keeping its name and
            // isEditable. A new client is inserted with the positional values name, 1, clientId,
            // secret, isEditable and a login timeout of 0 from SetApiClientCommandParameters.
            const string query = @"
                IF EXISTS (SELECT Id FROM ApiClients WHERE clientId = @param_clientId)
                UPDATE ApiClients SET clientSecret = @param_clientSecret WHERE clientId = @param_clientId;
                ELSE
                INSERT INTO ApiClients VALUES (@param_name, 1, @param_clientId, @param_clientSecret, @param_isEditable, @param_loginTimeout);
                ";

            var conn = new SqlConnection(connectionString);
            conn.Open();

            var cmd = new SqlCommand(query, conn);
            SetApiClientCommandParameters(cmd, name, clientId, clientSecretSecured, isEditable);

            cmd.ExecuteNonQuery();
            conn.Close();
        }

        [TestSqlCall("$connStrMainDb", "name", "clientId", "clientSecret", true)]
        public static void AddApiClient(string connectionString, string name, string clientId, string clientSecretSecured, bool isEditable)
        {
            // Inserts without checking, with the same positional values as the upsert; whether a
            // repeated clientId is rejected depends on constraints on ApiClients, and any
            // rejection surfaces as SqlException.
            const string query = @"                
                INSERT INTO ApiClients VALUES (@param_name, 1, @param_clientId, @param_clientSecret, @param_isEditable, @param_loginTimeout);
                ";

            var conn = new SqlConnection(connectionString);
            conn.Open();

            var cmd = new SqlCommand(query, conn);
            SetApiClientCommandParameters(cmd, name, clientId, clientSecretSecured, isEditable);

            cmd.ExecuteNonQuery();
            conn.Close();
        }

        /// <summary>
        /// Fills the five parameters shared by UpsertApiClient and AddApiClient. A null secret is
        /// sent as DBNull, because a SqlParameter whose Value is null counts as not supplied and
        /// the command would fail. isEditable goes to the Bit column as 1 or 0, and the login
        /// timeout is fixed at 0.
        /// </summary>
        private static void SetApiClientCommandParameters(SqlCommand cmd, string name, string clientId, string clientSecretSecured, bool isEditable)
        {
            cmd.Parameters.Add("@param_name", SqlDbType.NVarChar);
            cmd.Parameters["@param_name"].Value = name;
            cmd.Parameters.Add("@param_clientId", SqlDbType.NVarChar);
            cmd.Parameters["@param_clientId"].Value = clientId;
            cmd.Parameters.Add("@param_clientSecret", SqlDbType.NVarChar);
            if (clientSecretSecured == null)
            {
                cmd.Parameters["@param_clientSecret"].Value = System.DBNull.Value;
            }
            else
            {
                cmd.Parameters["@param_clientSecret"].Value = clientSecretSecured;
            }
            cmd.Parameters.Add("@param_isEditable", SqlDbType.Bit);
            cmd.Parameters["@param_isEditable"].Value = isEditable ? 1 : 0;
            cmd.Parameters.Add("@param_loginTimeout", SqlDbType.Int);
            cmd.Parameters["@param_loginTimeout"].Value = 0;
        }

        [TestSqlCall("$connStrMainDb", "name", "clientId", "clientSecret", true, 30)]
        public static string AddOrFetchApiClient(
            string connectionString,
            string name,
            string clientId,
            string clientSecretSecured,
            bool isEditable,
            int loginTimeoutInMin)
        {
            // Keyed on Description, which receives the name, not on clientId. When a row with that
            // description exists, its ClientId is returned and nothing is written. Otherwise the
            // row is inserted, the batch returns no rows, and the clientId passed in is returned.
            // Example: name "svc" already stored with ClientId "abc" returns "abc" even when "xyz"
            // was passed. Unlike the other two API-client writers, the login timeout here comes
            // from loginTimeoutInMin.
            const string query = @"
                IF EXISTS (SELECT * FROM ApiClients where Description = @param_name) BEGIN
                    SELECT * FROM ApiClients where Description = @param_name                    
                END ELSE BEGIN
                    INSERT INTO ApiClients VALUES (@param_name, 1, @param_clientId, @param_clientSecret, @param_isEditable, @param_loginTimeout);
                END";

            var conn = new SqlConnection(connectionString);
            conn.Open();

            var cmd = new SqlCommand(query, conn);
            cmd.Parameters.Add("@param_name", SqlDbType.NVarChar);
            cmd.Parameters["@param_name"].Value = name;
            cmd.Parameters.Add("@param_clientId", SqlDbType.NVarChar);
            cmd.Parameters["@param_clientId"].Value = clientId;
            cmd.Parameters.Add("@param_clientSecret", SqlDbType.NVarChar);
            // Null secret handling mirrors SetApiClientCommandParameters: DBNull is sent so the
            // parameter still counts as supplied.
            if (clientSecretSecured == null)
            {
                cmd.Parameters["@param_clientSecret"].Value = System.DBNull.Value;
            }
            else
            {
                cmd.Parameters["@param_clientSecret"].Value = clientSecretSecured;
            }
            cmd.Parameters.Add("@param_isEditable", SqlDbType.Bit);
            cmd.Parameters["@param_isEditable"].Value = isEditable ? 1 : 0;
            cmd.Parameters.Add("@param_loginTimeout", SqlDbType.Int);
            cmd.Parameters["@param_loginTimeout"].Value = loginTimeoutInMin;

            // The result starts as the caller's clientId and is replaced only when the IF branch
            // produced a row; with several matching descriptions the first row the server returns
            // wins.
            var apiId = clientId;
            var reader = cmd.ExecuteReader();
            if (reader.HasRows)
            {
                reader.Read();
                apiId = reader["ClientId"].ToString(); //not guid
            }

            conn.Close();

            return apiId;
        }

        /// <summary>
        /// Runs the RebuildIndex stored procedure and returns the first column of each row of its
        /// first result set as text lines. The command timeout is 600 seconds; only starting the
        /// reader is awaited, while opening the connection and reading rows run synchronously.
        /// </summary>
        public static async Task<List<string>> CallRebuildIndexAsync(string connectionString)
        {
            List<string> logs = new List<string>();

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();

                using (SqlCommand sqlCommand = new SqlCommand("RebuildIndex", connection))
                {
                    sqlCommand.CommandType = CommandType.StoredProcedure;
                    sqlCommand.CommandTimeout = 600;

                    var sqlDataReader = await sqlCommand.ExecuteReaderAsync();

                    while (sqlDataReader.Read())
                    {
                        logs.Add(sqlDataReader[0].ToString());
                    }
                }
            }
            return logs;
        }

        /// <summary>
        /// Synchronous twin of CallRebuildIndexAsync with the same procedure, the same 600 second
        /// timeout and the same row-to-text collection.
        /// </summary>
        public static List<string> CallRebuildIndex(string connectionString)
        {
            List<string> logs = new List<string>();

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();

                using (SqlCommand sqlCommand = new SqlCommand("RebuildIndex", connection))
                {
                    sqlCommand.CommandType = CommandType.StoredProcedure;
                    sqlCommand.CommandTimeout = 600;

                    var sqlDataReader = sqlCommand.ExecuteReader();

                    while (sqlDataReader.Read())
                    {
                        logs.Add(sqlDataReader[0].ToString());
                    }
                }
            }
            return logs;
        }

        /// <summary>
        /// Calls sp_spaceused for one object and reads its first row. The reserved column is text
        /// with a unit, so every non-digit character is stripped before conversion: "1234 KB"
        /// becomes 1234, stored unchanged in datatSizeKb, and rows is converted from its own
        /// column. Returns null when the procedure yields no rows. Numbers beyond Int32 range make
        /// Convert.ToInt32 throw.
        /// </summary>
        [TestSqlCall("$connStrMainDb", "ApiClients")]
        public static DBTableStats GetTableSizeGb(string connectionString, string tablename)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();

                using (SqlCommand sqlCommand = new SqlCommand("sp_spaceused", connection))
                {
                    sqlCommand.CommandType = CommandType.StoredProcedure;

                    sqlCommand.Parameters.AddWithValue("@objname", tablename);

                    var sqlDataReader = sqlCommand.ExecuteReader();

                    if (sqlDataReader.HasRows)
                    {
                        sqlDataReader.Read();
                        Regex regex = new Regex("[^\\d]");
                        var datastr = sqlDataReader["reserved"].ToString();
                        var dataint = Convert.ToInt32(regex.Replace(datastr, ""));

                        DBTableStats stat = new DBTableStats()
                        {
                            rows = Convert.ToInt32(sqlDataReader["rows"]),
                            datatSizeKb = dataint,

                        };

                        return stat;
                    }
                }

            }
            return null;
        }

        public static int GetDBSizeMB(string connectionString)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();

                using (SqlCommand sqlCommand = new SqlCommand("sp_spaceused", connection))
                {
                    sqlCommand.CommandType = CommandType.StoredProcedure;

                    var sqlDataReader = sqlCommand.ExecuteReader();

                    if (sqlDataReader.HasRows)
                    {
                        sqlDataReader.NextResult();
                        sqlDataReader.Read();
                        // first item is database total size, second was reserved...we only want second
                        // i know this is dumb but it works

                        Regex regex = new Regex("[^\\d]");
                        var datastr = sqlDataReader["reserved"].ToString();
                        var dataint = Convert.ToInt32(regex.Replace(datastr, ""));

                        return dataint;
                    }
                }

            }
            return -1;
        }

        /// <summary>
        /// this will throw if theres a db error, since you dont actually care about the result
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="query"></param>
        public static void ExecQuery(string connectionString, string query, int commandTimeoutSeconds = 30)
        {
            // Runs any text as a non-query with the given timeout, 30 seconds by default. The text
            // reaches the server unchanged, so anything spliced into it must already be escaped by
            // the caller, and every SQL error propagates.
            using (var conn = new SqlConnection(connectionString))
            {
                conn.Open();
                var command = new SqlCommand(query, conn);
                command.CommandTimeout = commandTimeoutSeconds;
                command.ExecuteNonQuery();
                conn.Close();
            }
        }

        /// <summary>
        /// this will throw if theres a db error
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="query"></param>
        public static object ExecQueryScalar(string connectionString, string query, int? commandTimeout = null)
        {
            // Returns the first column of the first row: null when the query produces no rows, and
            // DBNull.Value when that cell is NULL. Callers that cast to string, such as
            // QueryProductInformationVersion, get null only in the no-row case. Without a timeout
            // argument the command keeps SqlCommand's 30 second default.
            object objectResult;

            using (var conn = new SqlConnection(connectionString))
            {
                conn.Open();
                var command = new SqlCommand(query, conn);
                if (commandTimeout.HasValue)
                {
                    command.CommandTimeout = commandTimeout.Value;
                }

                objectResult = command.ExecuteScalar();
                conn.Close();
            }

            return objectResult;
        }

        /// <summary>
        /// returns the query result as a data table
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="query"></param>
        public static DataTable ExecQueryDataTable(string connectionString, string query)
        {
            // Loads the first result set into a new DataTable through SqlDataAdapter; the
            // connection is already open, so the adapter leaves it open for the explicit Close
            // that follows.
            DataTable dataTable;

            using (var conn = new SqlConnection(connectionString))
            {
                conn.Open();
                var command = new SqlCommand(query, conn);
                dataTable = new DataTable();

                using (var adapter = new SqlDataAdapter(command))
                {
                    adapter.Fill(dataTable);
                }
                conn.Close();
            }

            return dataTable;
        }

        /// <summary>
        /// result cleaner
        /// but name-value pagrity cannot be guranteed
        /// ok for a single row, ordgering is static
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public static Dictionary<string, object> ExecQuerySingleRow(string connectionString, string query)
        {
            // Returns only the first row, as a map from column name to value; an empty result
            // gives an empty dictionary, which QueryBossInstanceInfoInternal treats as no record.
            // Values stay as the reader returns them, so NULL cells appear as DBNull.Value.
            // Duplicate column names collapse to one key, and lookup by name returns the first
            // column with that name: "SELECT 1 AS a, 2 AS a" gives {a: 1}.
            var result = new Dictionary<string, object>();

            using (var conn = new SqlConnection(connectionString))
            {
                conn.Open();
                var command = new SqlCommand(query, conn);
                var reader = command.ExecuteReader();
                if (reader.HasRows)
                {
                    reader.Read();
                    foreach (var column in Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToList())
                    {
                        result[column] = reader[column];
                    }
                }
                conn.Close();
            }
            return result;
        }

        /// <summary>
        /// executes a sql script file, split into chunks on GO statements
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="scriptFileName"></param>
        public static void ExecFileScript(string connectionString, string scriptFileName, int commandTimeoutSeconds = 30)
        {
            // Reads the whole file, splits it at GO lines and runs each chunk through ExecQuery,
            // each on a new connection. SET options, temporary tables and variables therefore do
            // not carry from one chunk to the next, and no transaction spans chunks. Chunks that
            // ran before a failure stay applied; the failing chunk's text is logged and the
            // original exception rethrown.
            var txtScript = File.ReadAllText(scriptFileName);

            IEnumerable<string> commandStrings = SplitSqlStatements(txtScript);

            foreach (string commandString in commandStrings)
            {
                try
                {
                    ExecQuery(connectionString, commandString, commandTimeoutSeconds);
                }
                catch (Exception e)
                {
                    Log.Error($"exception running sql chunk {commandString}", e);
                    throw;
                }
            }
        }

        /// <summary>
        /// A separator must fill a whole line: optional tabs or line breaks, GO in any letter case,
        /// an optional count and an optional "--" comment, with no spaces allowed around them.
        /// "GO", "go" and "GO\t3" split the script, while "  GO", "GOTO x" and "SELECT 1 GO" do
        /// not. A matched count is consumed with the separator, so the chunk before it runs once.
        /// Empty pieces are dropped, and the rest are trimmed of spaces and line breaks but not
        /// tabs.
        /// </summary>
        private static IEnumerable<string> SplitSqlStatements(string sqlScript)
        {
            // Split by "GO" statements
            var statements = System.Text.RegularExpressions.Regex.Split(
              sqlScript,
              @"^[\t\r\n]*GO[\t\r\n]*\d*[\t\r\n]*(?:--.*)?$",
              System.Text.RegularExpressions.RegexOptions.Multiline |
              System.Text.RegularExpressions.RegexOptions.IgnorePatternWhitespace |
              System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            // Remove empties, trim, and return
            return statements
              .Where(x => !string.IsNullOrWhiteSpace(x))
              .Select(x => x.Trim(' ', '\r', '\n'));
        }

        [TestSqlCall("$connStrMainDb")]
        public static void AcceptEula(string connectionString)
        {
            // Marks the EULA accepted on every ProductInformations row whose id is above 0. When
            // no such row exists, it inserts one instead, with a fresh upper-case GUID in "D"
            // format as installation id, fixed version, hash and host values, and 1 for the
            // accepted flag. The insert is positional, so it depends on the table's column order.
            var conn = new SqlConnection(connectionString);
            conn.Open();
            using (var SQLCommand = new SqlCommand(
                @"
                IF EXISTS (SELECT * FROM ProductInformations WHERE id > 0) BEGIN
                    UPDATE ProductInformations SET EulaAccepted = 1 WHERE id > 0
                END ELSE BEGIN
                    INSERT INTO ProductInformations VALUES (@param_installationid, @param_productversion, 1,  @param_githash, @param_fqdn);
                END", conn))
            {
                SQLCommand.Parameters.Add("@param_installationid", SqlDbType.NVarChar);
                SQLCommand.Parameters["@param_installationid"].Value = System.Guid.NewGuid().ToString("D").ToUpper();

                SQLCommand.Parameters.Add("@param_productversion", SqlDbType.NVarChar);
                SQLCommand.Parameters["@param_productversion"].Value = "1.0.0.3159";

                SQLCommand.Parameters.Add("@param_githash", SqlDbType.NVarChar);
                SQLCommand.Parameters["@param_githash"].Value = "ccaaaa123";

                SQLCommand.Parameters.Add("@param_fqdn", SqlDbType.NVarChar);
                SQLCommand.Parameters["@param_fqdn"].Value = "localhost";


                SQLCommand.ExecuteNonQuery();
            }
            conn.Close();
        }

        [TestSqlCall("$connStrMainDb", "dek", "tek")]
        public static void AddSecuredDataEncryptionKeys(
            string connectionString,
            string dekSecured,
            string tekSecured)
        {
            // Stores the two secured key strings under the fixed names MS_DEK and MS_TEK in one
            // batch. These are plain inserts with no enclosing transaction, so a failure on the
            // second leaves the first row in place. AddOrUpdateEncryptionKey is the upsert form
            // for a single name, and FetchSecuredDataEncryptionKey reads a key back by name.
            const string query = @"
                INSERT INTO DataEncryptionKeys VALUES ('MS_DEK', @param_dekSecured);
                INSERT INTO DataEncryptionKeys VALUES ('MS_TEK', @param_tekSecured);
                ";

            var conn = new SqlConnection(connectionString);
            conn.Open();

            var cmd = new SqlCommand(query, conn);
            cmd.Parameters.Add("@param_dekSecured", SqlDbType.NVarChar);
            cmd.Parameters["@param_dekSecured"].Value = dekSecured;
            cmd.Parameters.Add("@param_tekSecured", SqlDbType.NVarChar);
            cmd.Parameters["@param_tekSecured"].Value = tekSecured;

            cmd.ExecuteNonQuery();
            conn.Close();
        }

        /// <summary>
        /// Retrieve certificates thumbprint where it is currently empty
        /// </summary>
        /// <param name="connectionString"></param>
        [TestSqlCall("$connStrMainDb", "label", "component", "protocol", "$baseDataProtector")]
        public static void UpdateEmptyCertificateDataFromInstaller(string connectionString, string label, string component, string protocol, BaseDataProtector dataProtector)
        {
            // Repairs certificate rows whose thumbprint is NULL in two phases.
            // FetchEmptyCertificateData decrypts and loads each row to compute its thumbprint and
            // expiry, then TryUpdateEmptyCertificateData writes those values with the given label,
            // component and protocol. Nothing is written when no such row exists. Any failure,
            // including a false result from the update phase, is logged and replaced by an
            // exception with the same fixed message.
            Log.Debug("Get the list of null thumbprints and expiry date from certificates to be updated");
            using (SqlConnection sqlConnection = new SqlConnection(connectionString))
            {
                sqlConnection.Open();
                try
                {
                    // The fetch must finish, and its reader be closed, before the update uses the
                    // same connection, since a connection without multiple active result sets
                    // allows one open reader at a time.
                    var allEmptyThumbprints = FetchEmptyCertificateData(sqlConnection, dataProtector);
                    if (!allEmptyThumbprints.Any())
                    {
                        return;
                    }
                    if (!TryUpdateEmptyCertificateData(sqlConnection, allEmptyThumbprints, label, component, protocol))
                    {
                        Log.Error("Could not update empty thumbprint and expiry date");
                        throw new Exception("Could not update empty thumbprint and expiry date");
                    }
                }
                catch (Exception exception)
                {
                    Log.Error($"Could not update empty thumbprint and expiry date {exception}");
                    throw new Exception("Could not update empty thumbprint and expiry date");
                }
                finally
                {
                    sqlConnection.Close();
                }
            }
        }

        [TestSqlCall("$connStrMainDb", "$x509Cert", "certType", "file", "pass", "label", "component", "protocol", "connectedTo", "rootThumbprint", "componentId", "$baseDataProtector")]
        public static void SaveCertificateFromInstaller(string connectionString, X509Certificate2 certificate, string certificateType, string fileName, string pass, string label, string component,
            string protocol, string connectedTo, string rootThumbprint, string componentId, BaseDataProtector databaseDataProtector)
        {
            // Saves one certificate in a single transaction, in this order: note whether the file
            // name is already stored, delete inactive rows chained to the current active root of
            // this type and protocol, and deactivate the rows this certificate replaces. It then
            // upserts the certificate by thumbprint, type and protocol, reads back its Id and sets
            // its label. Any failure rolls everything back and rethrows with the message only.
            // Password and PFX content are encrypted with databaseDataProtector before storage.
            Log.Debug($"SaveCertificate certificateType {certificateType} ::fileName {fileName}");
            var isMultiple = false;
            var fileCount = 1;
            using (SqlConnection sqlConnection = new SqlConnection(connectionString))
            {
                sqlConnection.Open();
                var sqlTransaction = sqlConnection.BeginTransaction();
                // The PFX export, protected with pass, happens before the try block, so an export
                // failure propagates without the log-and-rollback path; disposing the connection
                // at the end of the using block ends the uncommitted transaction.
                var certificateData = certificate.Export(X509ContentType.Pfx, pass);

                try
                {
                    // Each command here is created with sqlTransaction, as SqlClient requires for
                    // commands on a connection with a pending local transaction. isMultiple
                    // records whether some row already has this file name; it decides the label
                    // prefix at the end.
                    using (SqlCommand sqlCommand = new SqlCommand("SELECT FileName FROM ConnectCertificates WHERE FileName = @fileName", sqlConnection, sqlTransaction))
                    {
                        sqlCommand.Parameters.Add("@fileName", SqlDbType.NVarChar);
                        sqlCommand.Parameters["@fileName"].Value = fileName;
                        var sqlDataReader = sqlCommand.ExecuteReader();
                        if (sqlDataReader.HasRows)
                        {
                            isMultiple = true;
                        }
                        sqlDataReader.Close();
                        sqlDataReader.Dispose();
                    }

                    // Removes inactive rows whose rootCertificateThumbprint equals the thumbprint
                    // of one active row with the same certificate type and protocol. If no active
                    // row matches, the subquery is NULL and nothing is deleted.
                    using (SqlCommand sqlCommand = new SqlCommand("delete from ConnectCertificates where isActive = @inActive AND rootCertificateThumbprint = (select top(1) thumbprint from ConnectCertificates where  isActive = @active and certificateType = @certificateType and protocol = @protocol)", sqlConnection, sqlTransaction))
                    {
                        sqlCommand.Parameters.Add("@inActive", SqlDbType.Bit);
                        sqlCommand.Parameters["@inActive"].Value = false;

                        sqlCommand.Parameters.Add("@active", SqlDbType.Bit);
                        sqlCommand.Parameters["@active"].Value = true;


                        sqlCommand.Parameters.Add("@certificateType", SqlDbType.NVarChar);
                        sqlCommand.Parameters["@certificateType"].Value = certificateType;

                        sqlCommand.Parameters.Add("@protocol", SqlDbType.NVarChar);
                        sqlCommand.Parameters["@protocol"].Value = protocol;

                        sqlCommand.ExecuteNonQuery();
                    }

                    // When the certificate is its own root, i.e. its thumbprint equals
                    // rootThumbprint, every active or NULL-active row for the protocol is
                    // deactivated. Otherwise only rows with the same type, protocol, component and
                    // connected component, and the same or a NULL ComponentId, are deactivated.
                    // The second part updates the existing row for this thumbprint, type and
                    // protocol, making it active, deployed and not ready to switch. If no such row
                    // exists, it inserts 17 positional values, with @active filling two of the
                    // places.
                    using (SqlCommand sqlCommand = new SqlCommand(@"IF @thumbprint = @rootThumbprint BEGIN
                    UPDATE ConnectCertificates SET isActive = @inActive WHERE Protocol = @protocol AND ( IsActive = @active OR IsActive IS NULL )
                END ELSE BEGIN
                    UPDATE ConnectCertificates SET isActive = @inActive 
                    WHERE CertificateType = @certificateType AND Protocol = @protocol AND Component = @component
                        AND componentConnectedTo = @componentConnectedTo AND (ComponentId = @componentId OR ComponentId IS NULL)
                END
                IF EXISTS (SELECT * FROM ConnectCertificates WHERE THUMBPRINT = @thumbprint AND CertificateType = @certificateType AND Protocol = @protocol) BEGIN
                    UPDATE ConnectCertificates SET CertificateType = @certificateType, Filename = @fileName, Password = @password, UploadedTimeStamp = @uploadedTimeStamp, IsActive = @active, ExpiryDate = @expiryDate, Label = @label, Protocol = @protocol, Component = @component, isDeployed = @deploymentState, readyToSwitch = @inActive, componentConnectedTo = @componentConnectedTo, Content = @content, ComponentId = @componentId Where Thumbprint = @thumbprint                 
                END ELSE BEGIN
                    INSERT  INTO ConnectCertificates VALUES  (@certificateType, @fileName, @password, @uploadedTimeStamp, @thumbprint, @active, @expiryDate, @label, @protocol, @component, @deploymentState, @rootThumbprint, @active, @componentConnectedTo, @inActive, @content, @componentId);
                END", sqlConnection, sqlTransaction))
                    {
                        sqlCommand.Parameters.Add("@certificateType", SqlDbType.NVarChar);
                        sqlCommand.Parameters["@certificateType"].Value = certificateType;

                        sqlCommand.Parameters.Add("@fileName", SqlDbType.NVarChar);
                        sqlCommand.Parameters["@fileName"].Value = fileName;

                        sqlCommand.Parameters.Add("@thumbprint", SqlDbType.NVarChar);
                        sqlCommand.Parameters["@thumbprint"].Value = certificate.Thumbprint;

                        sqlCommand.Parameters.Add("@rootThumbprint", SqlDbType.NVarChar);
                        sqlCommand.Parameters["@rootThumbprint"].Value = rootThumbprint;

                        sqlCommand.Parameters.Add("@password", SqlDbType.NVarChar);
                        // Only the encrypted password is stored; FetchActiveCertificateContent
                        // recovers it with TryDecrypt when reading back.
                        sqlCommand.Parameters["@password"].Value = databaseDataProtector.Encrypt(pass);

                        sqlCommand.Parameters.Add("@active", SqlDbType.Bit);
                        sqlCommand.Parameters["@active"].Value = true;

                        sqlCommand.Parameters.Add("@inActive", SqlDbType.Bit);
                        sqlCommand.Parameters["@inActive"].Value = false;


                        sqlCommand.Parameters.Add("@uploadedTimeStamp", SqlDbType.DateTimeOffset);
                        sqlCommand.Parameters["@uploadedTimeStamp"].Value = DateTimeOffset.UtcNow;

                        sqlCommand.Parameters.Add("@expiryDate", SqlDbType.DateTimeOffset);
                        // Expiry comes from the certificate's NotAfter, converted for the
                        // DateTimeOffset parameter; uploadedTimeStamp is this machine's UTC time.
                        sqlCommand.Parameters["@expiryDate"].Value = certificate.NotAfter;

                        sqlCommand.Parameters.Add("@label", SqlDbType.NVarChar);
                        sqlCommand.Parameters["@label"].Value = label;

                        sqlCommand.Parameters.Add("@protocol", SqlDbType.NVarChar);
                        sqlCommand.Parameters["@protocol"].Value = protocol;

                        sqlCommand.Parameters.Add("@component", SqlDbType.NVarChar);
                        sqlCommand.Parameters["@component"].Value = component;

                        sqlCommand.Parameters.Add("@deploymentState", SqlDbType.Bit);
                        sqlCommand.Parameters["@deploymentState"].Value = true;

                        sqlCommand.Parameters.Add("@componentConnectedTo", SqlDbType.NVarChar);
                        // A null connectedTo is stored as the name of ComponentType.Unknown.
                        sqlCommand.Parameters["@componentConnectedTo"].Value = connectedTo == null ? ComponentType.Unknown.ToString() : connectedTo;

                        sqlCommand.Parameters.Add("@content", SqlDbType.Binary);
                        // Content is the encrypted PFX bytes sent as Binary; the read path casts
                        // the column to byte[] before TryDecrypt.
                        sqlCommand.Parameters["@content"].Value = databaseDataProtector.Encrypt(certificateData);

                        sqlCommand.Parameters.Add("@componentId", SqlDbType.NVarChar);
                        // An empty or null componentId is stored as NULL, which the deactivation
                        // filter above also matches through its ComponentId IS NULL test.
                        sqlCommand.Parameters["@componentId"].Value = !string.IsNullOrEmpty(componentId) ? (object)componentId : DBNull.Value;

                        sqlCommand.ExecuteNonQuery();
                    }

                    // fileCount starts at 1 and becomes this row's Id when a row is found; if the
                    // Id text does not parse, TryParse sets it to 0.
                    using (SqlCommand sqlCommand = new SqlCommand(@"SELECT Id FROM ConnectCertificates WHERE Thumbprint = @thumbprint", sqlConnection, sqlTransaction))
                    {
                        sqlCommand.Parameters.Add("@thumbprint", SqlDbType.NVarChar);
                        sqlCommand.Parameters["@thumbprint"].Value = certificate.Thumbprint;

                        var sqlDataReader = sqlCommand.ExecuteReader();
                        if (sqlDataReader.HasRows)
                        {
                            sqlDataReader.Read();
                            int.TryParse(sqlDataReader["Id"].ToString(), out fileCount);
                        }
                        sqlDataReader.Close();
                        sqlDataReader.Dispose();
                    }

                    // The label written by the upsert is overwritten here with the file name,
                    // prefixed by the row Id when that name was already stored before this call.
                    // Example: "server.pfx" already present and Id 42 give label "42 server.pfx";
                    // a new name gives just "server.pfx".
                    using (SqlCommand sqlCommand = new SqlCommand("UPDATE ConnectCertificates SET Label = @label WHERE Thumbprint = @thumbprint", sqlConnection, sqlTransaction))

                    {
                        sqlCommand.Parameters.Add("@thumbprint", SqlDbType.NVarChar);
                        sqlCommand.Parameters["@thumbprint"].Value = certificate.Thumbprint;

                        if (isMultiple)
                        {
                            fileName = $"{fileCount} {fileName}";
                        }

                        sqlCommand.Parameters.Add("@label", SqlDbType.NVarChar);
                        sqlCommand.Parameters["@label"].Value = fileName;

                        sqlCommand.ExecuteNonQuery();
                    }

                    // Commit runs only after all five statements succeed; the finally block
                    // disposes the transaction and closes the connection on both paths.
                    sqlTransaction.Commit();
                }
                catch (Exception exception)
                {
                    Log.Error($"Could not save certificates in db {exception}");
                    sqlTransaction.Rollback();
                    throw new Exception("Exception: " + exception.Message);
                }
                finally
                {
                    sqlTransaction.Dispose();
                    sqlConnection.Close();
                }
            }
        }

        [TestSqlCall("$connStrMainDb", "$x509Cert", "certType", "file", "pass", "label", "protocol", "connectedTo", "rootThumbprint", "$baseDataProtector")]
        public static void SaveFsCertificateFromInstaller(string connectionString, X509Certificate2 certificate, string certificateType, string fileName, string pass, string label,
    string protocol, string connectedTo, string rootThumbprint, BaseDataProtector databaseDataProtector)
        {
            // File-store version of SaveCertificateFromInstaller, with the same transaction, order
            // of steps, labelling and encryption. It has no component, connected-component,
            // component-id or deployment fields. A certificate that is not its own root
            // deactivates every row of the same type and protocol. The insert names its 11
            // columns, so it does not depend on the table's column order.
            Log.Debug($"SaveCertificate certificateType {certificateType} ::fileName {fileName}");
            var isMultiple = false;
            var fileCount = 1;
            using (SqlConnection sqlConnection = new SqlConnection(connectionString))
            {
                sqlConnection.Open();
                var sqlTransaction = sqlConnection.BeginTransaction();
                // As in the component variant, the export happens before the try block, outside
                // the log-and-rollback path.
                var certificateData = certificate.Export(X509ContentType.Pfx, pass);

                try
                {
                    using (SqlCommand sqlCommand = new SqlCommand("SELECT FileName FROM ConnectCertificates WHERE FileName = @fileName", sqlConnection, sqlTransaction))
                    {
                        sqlCommand.Parameters.Add("@fileName", SqlDbType.NVarChar);
                        sqlCommand.Parameters["@fileName"].Value = fileName;
                        var sqlDataReader = sqlCommand.ExecuteReader();
                        if (sqlDataReader.HasRows)
                        {
                            isMultiple = true;
                        }
                        sqlDataReader.Close();
                        sqlDataReader.Dispose();
                    }

                    // Same chained-root cleanup as the component variant: inactive rows under the
                    // root of an active row with this type and protocol are deleted first.
                    using (SqlCommand sqlCommand = new SqlCommand("delete from ConnectCertificates where isActive = @inActive AND rootCertificateThumbprint = (select top(1) thumbprint from ConnectCertificates where  isActive = @active and certificateType = @certificateType and protocol = @protocol)", sqlConnection, sqlTransaction))
                    {
                        sqlCommand.Parameters.Add("@inActive", SqlDbType.Bit);
                        sqlCommand.Parameters["@inActive"].Value = false;

                        sqlCommand.Parameters.Add("@active", SqlDbType.Bit);
                        sqlCommand.Parameters["@active"].Value = true;


                        sqlCommand.Parameters.Add("@certificateType", SqlDbType.NVarChar);
                        sqlCommand.Parameters["@certificateType"].Value = certificateType;

                        sqlCommand.Parameters.Add("@protocol", SqlDbType.NVarChar);
                        sqlCommand.Parameters["@protocol"].Value = protocol;

                        sqlCommand.ExecuteNonQuery();
                    }

                    // Deactivation here ignores components. A self-rooted certificate clears every
                    // active or NULL-active row for the protocol, and any other certificate clears
                    // all rows of this type and protocol, before the upsert by thumbprint, type
                    // and protocol.
                    using (SqlCommand sqlCommand = new SqlCommand(@"
                    IF @thumbprint = @rootThumbprint BEGIN
                        UPDATE ConnectCertificates SET isActive = @inActive WHERE Protocol = @protocol AND ( IsActive = @active OR IsActive IS NULL )
                    END ELSE BEGIN
                        UPDATE ConnectCertificates SET isActive = @inActive 
                        WHERE CertificateType = @certificateType AND Protocol = @protocol
                    END
                    IF EXISTS (SELECT * FROM ConnectCertificates WHERE THUMBPRINT = @thumbprint AND CertificateType = @certificateType AND Protocol = @protocol) BEGIN
                        UPDATE ConnectCertificates SET CertificateType = @certificateType, Filename = @fileName, Password = @password, UploadedTimeStamp = @uploadedTimeStamp, IsActive = @active, ExpiryDate = @expiryDate, Label = @label, Protocol = @protocol, Content = @content Where Thumbprint = @thumbprint                 
                    END ELSE BEGIN
                        INSERT INTO ConnectCertificates ([CertificateType], [FileName], [Password], [UploadedTimeStamp], [IsActive], [ExpiryDate], [Thumbprint], [Label], [Protocol], [RootCertificateThumbprint], [Content])
					           VALUES (@certificateType, @fileName, @password, @uploadedTimeStamp, @active, @expiryDate, @thumbprint, @label, @protocol, @rootThumbprint, @content);
                    END", sqlConnection, sqlTransaction))
                    {
                        sqlCommand.Parameters.Add("@certificateType", SqlDbType.NVarChar);
                        sqlCommand.Parameters["@certificateType"].Value = certificateType;

                        sqlCommand.Parameters.Add("@fileName", SqlDbType.NVarChar);
                        sqlCommand.Parameters["@fileName"].Value = fileName;

                        sqlCommand.Parameters.Add("@thumbprint", SqlDbType.NVarChar);
                        sqlCommand.Parameters["@thumbprint"].Value = certificate.Thumbprint;

                        sqlCommand.Parameters.Add("@rootThumbprint", SqlDbType.NVarChar);
                        sqlCommand.Parameters["@rootThumbprint"].Value = rootThumbprint;

                        sqlCommand.Parameters.Add("@password", SqlDbType.NVarChar);
                        sqlCommand.Parameters["@password"].Value = databaseDataProtector.Encrypt(pass);

                        sqlCommand.Parameters.Add("@active", SqlDbType.Bit);
                        sqlCommand.Parameters["@active"].Value = true;

                        sqlCommand.Parameters.Add("@inActive", SqlDbType.Bit);
                        sqlCommand.Parameters["@inActive"].Value = false;


                        sqlCommand.Parameters.Add("@uploadedTimeStamp", SqlDbType.DateTimeOffset);
                        sqlCommand.Parameters["@uploadedTimeStamp"].Value = DateTimeOffset.UtcNow;

                        sqlCommand.Parameters.Add("@expiryDate", SqlDbType.DateTimeOffset);
                        sqlCommand.Parameters["@expiryDate"].Value = certificate.NotAfter;

                        sqlCommand.Parameters.Add("@label", SqlDbType.NVarChar);
                        sqlCommand.Parameters["@label"].Value = label;

                        sqlCommand.Parameters.Add("@protocol", SqlDbType.NVarChar);
                        sqlCommand.Parameters["@protocol"].Value = protocol;

                        sqlCommand.Parameters.Add("@content", SqlDbType.Binary);
                        sqlCommand.Parameters["@content"].Value = databaseDataProtector.Encrypt(certificateData);

                        sqlCommand.ExecuteNonQuery();
                    }

                    using (SqlCommand sqlCommand = new SqlCommand(@"SELECT Id FROM ConnectCertificates WHERE Thumbprint = @thumbprint", sqlConnection, sqlTransaction))
                    {
                        sqlCommand.Parameters.Add("@thumbprint", SqlDbType.NVarChar);
                        sqlCommand.Parameters["@thumbprint"].Value = certificate.Thumbprint;

                        var sqlDataReader = sqlCommand.ExecuteReader();
                        if (sqlDataReader.HasRows)
                        {
                            sqlDataReader.Read();
                            int.TryParse(sqlDataReader["Id"].ToString(), out fileCount);
                        }
                        sqlDataReader.Close();
                        sqlDataReader.Dispose();
                    }

                    using (SqlCommand sqlCommand = new SqlCommand("UPDATE ConnectCertificates SET Label = @label WHERE Thumbprint = @thumbprint", sqlConnection, sqlTransaction))
                    {
                        sqlCommand.Parameters.Add("@thumbprint", SqlDbType.NVarChar);
                        sqlCommand.Parameters["@thumbprint"].Value = certificate.Thumbprint;

                        // Same relabelling as the component variant: the Id prefix is added only
                        // when the file name already existed before the upsert.
                        if (isMultiple)
                        {
                            fileName = $"{fileCount} {fileName}";
                        }

                        sqlCommand.Parameters.Add("@label", SqlDbType.NVarChar);
                        sqlCommand.Parameters["@label"].Value = fileName;

                        sqlCommand.ExecuteNonQuery();
                    }

                    sqlTransaction.Commit();
                }
                catch (Exception exception)
                {
                    Log.Error($"Could not save certificates in db {exception}");
                    sqlTransaction.Rollback();
                    throw new Exception("Exception: " + exception.Message);
                }
                finally
                {
                    sqlTransaction.Dispose();
                    sqlConnection.Close();
                }
            }
        }

        /// <summary>
        /// will throw on sql error or sql buffer too big
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="tableName"></param>
        /// <param name="timeValue">time in days for number of historical rows to be archived</param>
        /// <returns>count</returns>
        [TestSqlCall("$connStrHistoricalDb", "StateHistory", 1)]
        public static int GetCountOfRowsBasedOnTimeStamp(string connectionString, string tableName, int timeValue)
        {
            // Counts rows whose TimeStamp date lies at least timeValue calendar days before the
            // server's current UTC date. Both sides are cast to DATE, so time of day is ignored.
            // Example: on the 10th with timeValue 2, rows dated the 8th or earlier count and rows
            // from the 9th or 10th do not. The table name is bracketed with ] doubled.
            string query =
                "select count(*) from [" + EscapeSqlIdentifier(tableName) +
                "] where DATEDIFF( day, CAST(TimeStamp as DATE), CAST(GetUtcDate() as DATE)) >= @timeValue";

            Log.Debug($"Getting row count with query {query} and {timeValue} days");
            int count = 0;

            using (var sqlConnection = new SqlConnection(connectionString))
            {
                sqlConnection.Open();

                using (var command = new SqlCommand(query, sqlConnection))
                {
                    // The day count travels as a typed parameter, while the table name, which SQL
                    // cannot take as a parameter, is spliced in escaped.
                    command.Parameters.Add("@timeValue", SqlDbType.Int).Value = timeValue;

                    var sqlDataReader = command.ExecuteReader();

                    if (sqlDataReader.Read())
                    {
                        // COUNT(*) without grouping always yields one row, so Read succeeds and
                        // the value is parsed from its text form.
                        count = int.Parse(sqlDataReader.GetValue(0).ToString());
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// archive state history records
        /// does NOT guarantee destination file is flushed to disk before returning (when inside using{} clause)
        /// will throw on sql error or sql buffer too big
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="rowsToArchive"></param>
        /// <param name="fileName"></param>
        /// <param name="tableName"></param>
        /// <param name="childTableName"></param>
        /// <param name="childFileName"></param>
        /// <returns></returns>
        [TestSqlCall("$connStrHistoricalDb", 1, "file", "StateHistory", null, null)]
        public static ArchivalStatusCode ArchiveDatabase(string connectionString, int rowsToArchive, string fileName, string tableName,
            string childTableName = null, string childFileName = null)
        {
            // Exports rows to CSV without deleting them. Up to rowsToArchive rows of tableName,
            // oldest TimeStamp first, are appended to fileName. When both child names are given,
            // child rows whose RuleHistoryId is at or below the Id of the last exported parent row
            // then go to childFileName. File errors map to specific status codes, and every other
            // exception, SQL errors included, reaches the outer handler and returns
            // GenericArchivalError, so the method reports a status instead of throwing.
            try
            {
                StringBuilder csvBuilder = new StringBuilder();

                Log.Debug($"Archival initiated for {tableName} {childTableName} with {rowsToArchive} rows to be archived and exported to file {fileName} {childFileName}");
                // Query to get data in 'order by' is for excel representation of the CSV file. Latest records will at last of CSV files.
                var query = "select top (@rowsToArchive)* from [" + EscapeSqlIdentifier(tableName) + "] order by TimeStamp ";
                // Built even without a child table, where EscapeSqlIdentifier(null) leaves "[]";
                // it runs only when both child names are non-empty.
                var childQuery = "select * from [" + EscapeSqlIdentifier(childTableName) + "] where RuleHistoryId <= @RuleHistoryId";
                var lastVisitedRecordId = string.Empty;

                // Existence is checked before AppendText creates the file, so the header row goes
                // only into a file this call creates; an existing file just gains rows.
                var fileExist = File.Exists(fileName);

                using (var sqlConnection = new SqlConnection(connectionString))
                {
                    sqlConnection.Open();

                    using (var command = new SqlCommand(query, sqlConnection))
                    {
                        // TOP takes the row limit as a parameter inside parentheses; 0 exports no
                        // rows.
                        command.Parameters.Add("@rowsToArchive", SqlDbType.Int).Value = rowsToArchive;

                        using (var reader = command.ExecuteReader())
                        {
                            // Column names come from the reader's schema in ordinal order,
                            // matching the GetValue(i) indices used below, so header and values
                            // line up.
                            var columnNames = GetColumnNames(reader).ToArray();
                            var count = columnNames.Length;
                            try
                            {
                                string[] values = new string[count];
                                // The parent file is opened, and its header written when new, even
                                // if the query returns no rows; the child file below is opened
                                // only when its reader has rows.
                                using (var outputFile = File.AppendText(fileName))
                                {
                                    if (!fileExist)
                                    {
                                        csvBuilder.Clear();
                                        CSVBuilder.GenerateCSVString(csvBuilder, columnNames);
                                        outputFile.WriteLine(csvBuilder.ToString());
                                    }
                                    if (reader.HasRows)
                                    {

                                        while (reader.Read())
                                        {
                                            csvBuilder.Clear();

                                            for (var i = 0; i < count; i++)
                                            {
                                                // NULL cells come back as DBNull, whose ToString is
                                                // an empty string, so they become empty CSV fields;
                                                // CSVBuilder formats each row.
                                                values[i] = reader.GetValue(i)?.ToString();
                                            }
                                            CSVBuilder.GenerateCSVString(csvBuilder, values);
                                            outputFile.WriteLine(csvBuilder.ToString());
                                            // Requires an Id column in the parent table; after the
                                            // loop this holds the Id of the last row written, the
                                            // newest by TimeStamp in this batch.
                                            lastVisitedRecordId = reader["Id"].ToString();
                                        }
                                    }
                                }
                            }
                            catch (IOException ex)
                            {
                                // These handlers cover file work only; the two listed HResult
                                // values give DiskSpaceExceeded, and any other IOException gives
                                // GenericIOError.
                                Log.Error($"Exception while archiving data with IO exception {ex}");
                                // disk full HRESULTs
                                if (ex.HResult == -2147024857 || ex.HResult == -2147024784)
                                {
                                    return ArchivalStatusCode.DiskSpaceExceeded;
                                }
                                return ArchivalStatusCode.GenericIOError;
                            }
                            catch (UnauthorizedAccessException unauthorizedAccessException)
                            {
                                Log.Error($"Exception while archiving data with unauthorized exception {unauthorizedAccessException}");
                                return ArchivalStatusCode.UserPermissionError;
                            }
                            catch (ArgumentException argumentException)
                            {
                                Log.Error($"Exception while archiving data with argument exception {argumentException}");
                                return ArchivalStatusCode.InvalidFilePathForArchival;
                            }
                        }
                    }

                    // The child step reuses the connection after the parent reader has been
                    // disposed, which one connection needs before it can run a second reader.
                    if (!string.IsNullOrEmpty(childTableName) && !string.IsNullOrEmpty(childFileName))
                    {
                        var childFileExist = File.Exists(childFileName);
                        using (var command = new SqlCommand(childQuery, sqlConnection))
                        {
                            // The bound is the last parent Id as an integer, so child rows up to
                            // and including that Id are exported, whatever their own timestamps.
                            command.Parameters.Add("@RuleHistoryId", SqlDbType.Int).Value = int.Parse(lastVisitedRecordId);

                            using (var reader = command.ExecuteReader())
                            {
                                var columnNames = GetColumnNames(reader).ToArray();
                                var count = columnNames.Length;
                                try
                                {
                                    if (reader.HasRows)
                                    {
                                        using (var outputFile = File.AppendText(childFileName))
                                        {
                                            if (!childFileExist)
                                            {
                                                csvBuilder.Clear();
                                                CSVBuilder.GenerateCSVString(csvBuilder, columnNames);
                                                outputFile.WriteLine(csvBuilder.ToString());
                                            }
                                            var values = new string[count];

                                            while (reader.Read())
                                            {
                                                csvBuilder.Clear();

                                                for (var i = 0; i < count; i++)
                                                {
                                                    values[i] = reader.GetValue(i)?.ToString();
                                                }
                                                CSVBuilder.GenerateCSVString(csvBuilder, values);
                                                outputFile.WriteLine(csvBuilder.ToString());
                                            }
                                        }
                                    }
                                }
                                catch (IOException ex)
                                {
                                    Log.Error($"Exception while archiving data with IO exception {ex}");
                                    // disk full HRESULTs
                                    if (ex.HResult == -2147024857 || ex.HResult == -2147024784)
                                    {
                                        return ArchivalStatusCode.DiskSpaceExceeded;
                                    }
                                    return ArchivalStatusCode.GenericIOError;
                                }
                                catch (UnauthorizedAccessException unauthorizedAccessException)
                                {
                                    Log.Error($"Exception while archiving data with unauthorized exception {unauthorizedAccessException}");
                                    return ArchivalStatusCode.UserPermissionError;
                                }
                                catch (ArgumentException argumentException)
                                {
                                    Log.Error($"Exception while archiving data with argument exception {argumentException}");
                                    return ArchivalStatusCode.InvalidFilePathForArchival;
                                }
                            }
                        }
                    }

                    // Success is returned only when both steps finished without a caught
                    // exception.
                    sqlConnection.Close();
                    return ArchivalStatusCode.Success;
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Generic exception in archival for table {tableName} {childTableName} and file to be archived {fileName} {childFileName} exception {ex}");
                return ArchivalStatusCode.GenericArchivalError;
            }
        }

        /// <summary>
        /// Check to verify SQL user is has sysadmin role
        /// </summary>
        /// <param name="connectionString">db connection string</param>
        /// <returns></returns>
        [TestSqlCall("$connStrMainDb")]
        public static (bool, string) DoesCurrentSqlUserHaveSysAdminRole(string connectionString)
        {
            // Returns whether the current login belongs to the sysadmin server role, together with
            // the login name. The name comes from SYSTEM_USER through FetchCurrentSystemUser, and
            // IS_SRVROLEMEMBER then checks it. A result of 1 gives true, while 0, NULL for an
            // unknown name, or no row give false.
            using (SqlConnection sqlConnection = new SqlConnection(connectionString))
            {
                sqlConnection.Open();
                string query = @"SELECT IS_SRVROLEMEMBER('sysadmin', @systemUser) as isSysAdmin";
                // FetchCurrentSystemUser disposes its reader before returning, which frees this
                // connection for the next command.
                string currentUser = FetchCurrentSystemUser(sqlConnection.CreateCommand());
                bool isAdminUser = false;

                using (SqlCommand sqlCommand = new SqlCommand(query, sqlConnection))
                {
                    sqlCommand.Parameters.Add("@systemUser", SqlDbType.NVarChar);
                    sqlCommand.Parameters["@systemUser"].Value = currentUser;

                    using (SqlDataReader sqlResultDataReader = sqlCommand.ExecuteReader())
                    {
                        // With no result row, false is returned along with the login name already
                        // fetched.
                        if (!sqlResultDataReader.Read())
                            return (false, currentUser);

                        if (sqlResultDataReader["isSysAdmin"].ToString() == "1")
                            isAdminUser = true;
                    }
                }

                return (isAdminUser, currentUser);
            }
        }

        /// <summary>
        /// Check if windows user has sysadmin role
        /// </summary>
        /// <param name="connectionString">db connection string</param>
        /// <returns></returns>
        [TestSqlCall("$connStrMainDb")]
        public static (bool, string, List<string>) DoesCurrentWindowsUserHasSysAdminRole(string connectionString)
        {
            // Reads the current session's login token. Rows of type SERVER ROLE set isAdminUser
            // once one is named exactly "sysadmin", compared with case. Every WINDOWS GROUP or
            // WINDOWS LOGIN name is added to the returned list, whether or not it has sysadmin
            // rights. Other token types are ignored, principal_id 0 is excluded, and the
            // SYSTEM_USER login name is returned alongside.
            using (SqlConnection sqlConnection = new SqlConnection(connectionString))
            {
                sqlConnection.Open();
                bool isAdminUser = false;
                List<string> sysAdminUsers = new List<string>();
                string currentUser = FetchCurrentSystemUser(sqlConnection.CreateCommand());

                using (SqlCommand sqlCommand = new SqlCommand("SELECT DISTINCT principal_id, name, type FROM sys.login_token WHERE NOT principal_id = 0", sqlConnection))
                using (SqlDataReader sqlResultDataReader = sqlCommand.ExecuteReader())
                {
                    while (sqlResultDataReader.Read())
                    {
                        string userName = sqlResultDataReader["name"].ToString();

                        switch (sqlResultDataReader["type"].ToString())
                        {
                            case "SERVER ROLE":
                                // Once true it stays true, so later role rows cannot reset it.
                                if (!isAdminUser)
                                    isAdminUser = userName.Equals("sysadmin");
                                break;
                            case "WINDOWS GROUP":
                                sysAdminUsers.Add(userName);
                                break;
                            case "WINDOWS LOGIN":
                                sysAdminUsers.Add(userName);
                                break;
                        }
                    }
                }

                return (isAdminUser, currentUser, sysAdminUsers);
            }
        }

        /// <summary>
        /// Reuses the command created on the caller's connection, overwriting its text; returns the
        /// SYSTEM_USER login name, or an empty string if no row comes back.
        /// </summary>
        private static string FetchCurrentSystemUser(SqlCommand cmd)
        {
            // Get User name currently being used to connect sql server, so we can validate from what
            // user interface installer ran as we can't receive such information from installer
            string currentUser = "";
            cmd.CommandText = "select SYSTEM_USER as systemUser";
            using (SqlDataReader sqlResultDataReader = cmd.ExecuteReader())
            {
                if (sqlResultDataReader.Read())
                    currentUser = sqlResultDataReader["systemUser"].ToString();
            }

            return currentUser;
        }

        [TestSqlCall("$connStrMainDb", "DratavoConnectManagementServer")]
        public static bool CheckIfDbHasAnyTable(string connectionString, string dbName)
        {
            // USE switches this connection to dbName, then the count covers the tables and views
            // of its dbo schema. The result is true only when the count exceeds 1: 0 or 1 gives
            // false, and 2 gives true. Any exception, such as a missing database or lack of
            // access, is logged and gives false.
            string query = "USE [" + EscapeSqlIdentifier(dbName) + "]; SELECT count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = 'dbo'";
            bool isCreatedDb = false;

            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(connectionString))
                {
                    sqlConnection.Open();

                    using (SqlCommand sqlCommand = new SqlCommand(query, sqlConnection))
                    {
                        SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
                        if (sqlDataReader.Read())
                        {
                            // A count that does not parse leaves tablesCount at 0 and so false.
                            int.TryParse(sqlDataReader[0].ToString(), out int tablesCount);
                            if (tablesCount > 1)
                            {
                                isCreatedDb = true;
                            }
                        }
                        sqlDataReader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Exception in checking if table exists {ex}");
            }

            return isCreatedDb;
        }

        /// <summary>
        /// read fqdn from ProductInformations table
        /// if there's exactly one row in that table, we treat that as authoritative of the current install on this server
        /// </summary>
        /// <returns>FQDN or null if there is zero one or more rows in ProductInformations</returns>
        [TestSqlCall("$connStrMainDb")]
        public static string QueryProductInformationFqdn(string connectionString)
        {
            // Takes the first row the server returns, with no ordering, however many rows exist;
            // no rows gives null, and a NULL fqdn value makes the string cast throw.
            return (string)ExecQueryScalar(connectionString, "SELECT TOP(1) fqdn FROM ProductInformations");
        }

        /// <summary>
        /// read ProductVersion from ProductInformations table
        /// if there's exactly one row in that table, we treat that as authoritative of the current install on this server
        /// </summary>
        /// <returns>Currently installed product version or null if there isn't one</returns>
        [TestSqlCall("$connStrMainDb")]
        public static string QueryProductInformationVersion(string connectionString)
        {
            // Same first-row read for ProductVersion; null here is what the two
            // Update...IfRequired methods treat as no product row yet.
            return (string)ExecQueryScalar(connectionString, "SELECT TOP(1) ProductVersion FROM ProductInformations");
        }

        /// <summary>
        /// huge abstraction, we sometimes need to insert the version table.... 
        /// (v118 is newest version where the ETCS installer regularly didnt)
        /// and sometimes update it....
        /// using the netstandard common helpers and our package filename scheme
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="newVersion"></param>
        /// <param name="gitHash">either git hash or "none"</param>
        /// <param name="fqdn">The hostname of the Management Server that is being installed</param>
        public static void UpdateMsProductInformationVersionIfRequired(string connectionString, string newVersion, string gitHash, string fqdn)
        {
            // A null stored version means no row, so a new row is inserted with a server-generated
            // id, the version, EulaAccepted 0, the git hash and the fqdn. Otherwise every row in
            // ProductInformations is updated, as the UPDATE has no WHERE. Both paths set
            // EulaAccepted to 0, so the EULA reads as not accepted until AcceptEula sets it to 1.
            // Values are spliced as quoted literals with quotes doubled, e.g. "1.2'3" becomes
            // '1.2''3'.
            string previousVersionRaw = QueryProductInformationVersion(connectionString);

            if (previousVersionRaw == null)
            {
                string query = $"INSERT INTO ProductInformations values (newid(), '{EscapeSqlLiteral(newVersion)}', 0, '{EscapeSqlLiteral(gitHash)}', '{EscapeSqlLiteral(fqdn)}')";
                ExecQuery(connectionString, query);
            }
            else
            {
                Log.Info($"Previous Product Version: {previousVersionRaw}");
                string query = $"UPDATE ProductInformations set ProductVersion = '{EscapeSqlLiteral(newVersion)}', EulaAccepted = 0, GitHash = '{EscapeSqlLiteral(gitHash)}', Fqdn = '{EscapeSqlLiteral(fqdn)}';";
                ExecQuery(connectionString, query);
            }
        }

        /// <summary>
        /// If a record of existing file store instance in the database does not exist, add it.
        /// Otherwise update it's product version.
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="newVersion"></param>
        public static void UpdateFsProductInformationVersionIfRequired(string connectionString, string newVersion)
        {
            // File-store variant: the insert supplies just the version as one positional value,
            // and the update again changes every row.
            string previousVersionRaw = QueryProductInformationVersion(connectionString);

            if (previousVersionRaw == null)
            {
                string query = $"INSERT INTO ProductInformations values ('{EscapeSqlLiteral(newVersion)}')";
                ExecQuery(connectionString, query);
            }
            else
            {
                Log.Info($"Previous File Store Product Version: {previousVersionRaw}");
                string query = $"UPDATE ProductInformations set ProductVersion = '{EscapeSqlLiteral(newVersion)}'";
                ExecQuery(connectionString, query);
            }
        }

        // ClusterManagementServer table is created at first start of MS.
        // This check for it's existance in DB. We are doing this check to make sure there is effectively NO Boss.
        // Non HA deployment too uses db created from ClusterManagementServer component so it needs this check.
        public static BossInstanceInfo QueryBossInstanceInfo(string connStr)
        {
            // Returns null both when no Boss row exists and when a SqlException occurs, such as
            // the table not existing yet; the exception is logged as a warning. Other exceptions,
            // such as a failed cast in the Internal method, propagate.
            try
            {
                return QueryBossInstanceInfoInternal(connStr);
            }
            catch (SqlException e)
            {
                Log.Warn("Exception when getting BossInstanceInfo", e);
                return null;
            }
        }

        [TestSqlCall("$connStrMainDb")]
        private static BossInstanceInfo QueryBossInstanceInfoInternal(string connStr)
        {
            // Selects rows with ComponentMode 2 and uses only the first, through
            // ExecQuerySingleRow. ComponentId and ProductVersion must be non-NULL text for the
            // casts to succeed, and a ProductVersion object is built from that text.
            string bossQuery = "SELECT * FROM ClusterManagementServers WHERE ComponentMode = 2";
            var parameters = ExecQuerySingleRow(connStr, bossQuery);

            if (parameters.Count > 0)
            {
                var bossInfo = new BossInstanceInfo
                {
                    ComponentId = (string)parameters["ComponentId"],
                    ProductVersion = new ProductVersion((string)parameters["ProductVersion"])
                };

                Log.Info($"Found record of Boss MS instance: {bossInfo.ComponentId}, version {bossInfo.ProductVersion}");
                return bossInfo;
            }
            else
            {
                Log.Info("No record of Boss MS instance, probably a standalone installation");
            }

            return null;
        }

        /// <summary>
        /// Checks if the specified table exists in the SQL database 
        /// </summary>
        /// <param name="connStr"> </param>
        /// <param name="tableName">Name of table that will be searched</param>
        /// <returns> True if table exists in database </returns>
        [TestSqlCall("$connStrMainDb", "any")]
        public static async Task<bool> IsTablePresentInSchemaAsync(string connStr, string tableName)
        {
            // Matches on TABLE_NAME alone, in the connection's current database and across every
            // schema, so a view or a table of that name in any schema counts; letter case follows
            // the database collation. Opening is synchronous and only the scalar query is awaited.
            // A SqlException is logged and rethrown unchanged.
            string query = @"
              SELECT Count(*)
              FROM INFORMATION_SCHEMA.TABLES 
              WHERE TABLE_NAME = @TableName";

            try
            {
                using (var connection = new SqlConnection(connStr))
                {
                    connection.Open();

                    using (SqlCommand cmd = new SqlCommand(query, connection))
                    {
                        cmd.Parameters.Add("@TableName", SqlDbType.NVarChar);
                        cmd.Parameters["@TableName"].Value = tableName;

                        return (int)await cmd.ExecuteScalarAsync().ConfigureAwait(false) > 0;
                    }
                }
            }
            catch (SqlException e)
            {
                Log.Error($"Fail to check presence of '{tableName ?? "?"}' table", e);
                throw;
            }
        }

        /// <summary>
        /// Declare maintenance time to prevent new sessions creation (probably closes current session too) while upgrading 
        /// </summary>
        /// <param name="connStr"></param>
        /// <param name="componentId"></param>
        /// <param name="maintenancePeriodSec"></param>
        [TestSqlCall("$connStrMainDb", "any", 1)]
        public static async Task DefineMaintenanceTimeAsync(string connStr, string componentId, int maintenancePeriodSec)
        {
            // Use SQL time UTC to avoid issue of deployeds with different time zone
            string query = @"
              update [ClusterManagementServers]
              set MaintenanceFinishTime = DATEADD(second, @PeriodSec, GETUTCDATE())
              where ComponentId = @ComponentId";

            // Sets MaintenanceFinishTime to the server's UTC time plus maintenancePeriodSec, e.g.
            // 300 gives five minutes after GETUTCDATE. Only the row with this ComponentId changes;
            // an unknown id updates nothing and raises no error. A SqlException is logged and
            // rethrown.
            try
            {
                using (var connection = new SqlConnection(connStr))
                {
                    connection.Open();

                    using (SqlCommand cmd = new SqlCommand(query, connection))
                    {
                        cmd.Parameters.Add("@ComponentId", SqlDbType.NVarChar);
                        cmd.Parameters["@ComponentId"].Value = componentId;

                        cmd.Parameters.Add("@PeriodSec", SqlDbType.Int);
                        cmd.Parameters["@PeriodSec"].Value = maintenancePeriodSec;

                        await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                    }
                }
            }
            catch (SqlException e)
            {
                Log.Error($"Fail to define a maintenance time ({maintenancePeriodSec} sec) for {componentId ?? "?"}", e);
                throw;
            }
        }

        /// <summary>
        /// Clean maintenance time at the end of upgrade or maintenance mode will be lifted after timeout expiration
        /// </summary>
        /// <param name="connStr"></param>
        /// <param name="componentId"></param>
        [TestSqlCall("$connStrMainDb", "")]
        public static async Task CleanMaintenanceTimeAsync(string connStr, string componentId)
        {
            // Clearing sets the column to NULL for this component only; an unknown id again
            // updates nothing, and SQL errors are logged and rethrown.
            string query = @"
              update [ClusterManagementServers]
              set MaintenanceFinishTime = NULL
              where ComponentId = @ComponentId";

            try
            {
                using (var connection = new SqlConnection(connStr))
                {
                    connection.Open();

                    using (SqlCommand cmd = new SqlCommand(query, connection))
                    {
                        cmd.Parameters.Add("@ComponentId", SqlDbType.NVarChar);
                        cmd.Parameters["@ComponentId"].Value = componentId;

                        await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                    }
                }
            }
            catch (SqlException e)
            {
                Log.Error($"Fail to clean a maintenance time for {componentId ?? "?"}", e);
                throw;
            }
        }

        /// <summary>
        /// If a record for MS instance exists, update it, otherwise insert a new one.
        /// </summary>
        /// <param name="connStr"></param>
        /// <param name="componentId"></param>
        /// <param name="host"></param>
        /// <param name="port"></param>
        /// <param name="productVersion"></param>
        [TestSqlCall("$connStrMainDb", "id", "host", 1234, "ver")]
        public static void UpdateInstanceClusterComponent(string connStr, string componentId, string host, int port, string productVersion)
        {
            // Upsert by ComponentId. An existing row gets only a new ProductVersion and
            // NetworkHost, keeping its port, mode, weight and disabled flags. A new row gets the
            // given host and port, mode 0, weight 0, not disabled and no reasons, no maintenance
            // time, and a LastActivityTime from GETDATE, which is server local time rather than
            // UTC.
            string query = @"
                IF EXISTS(SELECT TOP(1) * FROM ClusterManagementServers WHERE ComponentId = @componentId) 
                BEGIN
	                UPDATE ClusterManagementServers 
	                SET ProductVersion = @productVersion, NetworkHost = @host
                    WHERE ComponentId = @componentId
                END 
                ELSE 
                BEGIN
	                INSERT INTO ClusterManagementServers (ComponentId, ComponentMode, NetworkHost, NetworkPort, LastActivityTime, Weight, 
                                                          Disabled, DisabledReasons, ProductVersion, MaintenanceFinishTime) 
                    VALUES (@componentId, @mode, @host, @port, GETDATE(), 0, 0, 0, @productVersion, NULL);
                END";

            // A SqlException is logged with the component id and rethrown.
            try
            {
                using (var connection = new SqlConnection(connStr))
                {
                    connection.Open();
                    using (SqlCommand cmd = new SqlCommand(query, connection))
                    {
                        cmd.Parameters.Add("@productVersion", SqlDbType.NVarChar);
                        cmd.Parameters["@productVersion"].Value = productVersion;

                        cmd.Parameters.Add("@componentId", SqlDbType.NVarChar);
                        cmd.Parameters["@componentId"].Value = componentId;

                        cmd.Parameters.Add("@host", SqlDbType.NVarChar);
                        cmd.Parameters["@host"].Value = host;

                        cmd.Parameters.Add("@port", SqlDbType.Int);
                        cmd.Parameters["@port"].Value = port;

                        cmd.Parameters.Add("@mode", SqlDbType.Int);
                        cmd.Parameters["@mode"].Value = 0;

                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException e)
            {
                Log.Error($"Fail to update db entry for component {componentId}", e);
                throw;
            }
        }

        /// <summary>
        /// Three outcomes: the stored host; null when no row has this ComponentId, since the batch
        /// then returns no result and ExecuteScalar gives null; or an empty string when a
        /// SqlException occurs, which is logged as a warning.
        /// </summary>
        public static string GetHostNameForComponent(string connStr, string componentId)
        {
            try
            {
                return GetHostNameForComponentInternal(connStr, componentId);
            }
            catch (SqlException e)
            {
                Log.Warn($"Fail to get hostname for component {componentId}", e);
                return string.Empty;
            }
        }

        [TestSqlCall("$connStrMainDb", "id")]
        private static string GetHostNameForComponentInternal(string connStr, string componentId)
        {
            string query = @"
                IF EXISTS(SELECT TOP(1) * FROM ClusterManagementServers WHERE ComponentId = @componentId) BEGIN
	                SELECT NetworkHost FROM ClusterManagementServers
                    WHERE ComponentId = @componentId
                END";

            using (var connection = new SqlConnection(connStr))
            {
                connection.Open();
                using (SqlCommand cmd = new SqlCommand(query, connection))
                {
                    cmd.Parameters.Add("@componentId", SqlDbType.NVarChar);
                    cmd.Parameters["@componentId"].Value = componentId;

                    return (string)cmd.ExecuteScalar();
                }
            }
        }

        [TestSqlCall("$connStrMainDb", "", ComponentClustersDisabledReason.AllOk)]
        public static async Task DisableAllFailoverInstances(string connStr, string componentId, ComponentClustersDisabledReason reasons)
        {
            // Disables every instance except componentId and ORs the given reason bits into
            // DisabledReasons, keeping earlier ones: a row holding 2, given reasons 4, ends with
            // 6. The enum is cast to long for the BigInt parameter. The row for componentId itself
            // is left untouched, and SQL errors are logged and rethrown.
            string query = @"
                UPDATE ClusterManagementServers
                SET Disabled = 1, DisabledReasons = DisabledReasons | @Reasons
                 WHERE ComponentId <> @componentId";

            try
            {
                using (var connection = new SqlConnection(connStr))
                {
                    connection.Open();

                    using (SqlCommand cmd = new SqlCommand(query, connection))
                    {
                        cmd.Parameters.Add("@componentId", SqlDbType.NVarChar);
                        cmd.Parameters["@componentId"].Value = componentId;

                        cmd.Parameters.Add("@Reasons", SqlDbType.BigInt);
                        cmd.Parameters["@Reasons"].Value = (long)reasons;

                        await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                    }
                }
            }
            catch (SqlException e)
            {
                Log.Error("Fail to disable failover instances", e);
                throw;
            }
        }

        /// <summary>
        /// A SqlException is logged and swallowed, so callers get no sign of failure. Keys written
        /// before the failure stay written, since each runs as its own batch with no transaction.
        /// </summary>
        public static void AddOrUpdateApplicationConfigsInDb(string connStr, Dictionary<string, string> configs)
        {
            try
            {
                AddOrUpdateApplicationConfigsInDbInternal(connStr, configs);
            }
            catch (SqlException e)
            {
                Log.Warn("Fail to insert/update ApplicationConfigs", e);
            }
        }

        [TestSqlCall("$connStrMainDb", "$configDict")]
        private static void AddOrUpdateApplicationConfigsInDbInternal(string connStr, Dictionary<string, string> configs)
        {
            // Upserts each key on one open connection, with a new command for each entry; the IF
            // EXISTS check and the write are separate statements in one batch.
            string query = @"
                IF EXISTS(SELECT TOP(1) * FROM ApplicationConfigs WHERE [Key] = @key) BEGIN
	                UPDATE ApplicationConfigs SET Value = @value WHERE [Key] = @key
                END ELSE BEGIN
                    INSERT INTO ApplicationConfigs VALUES (@key, @value)
                END";

            using (var connection = new SqlConnection(connStr))
            {
                connection.Open();

                foreach (var selectedConfig in configs)
                {
                    using (SqlCommand cmd = new SqlCommand(query, connection))
                    {
                        cmd.Parameters.Add("@key", SqlDbType.NVarChar);
                        cmd.Parameters["@key"].Value = selectedConfig.Key;

                        cmd.Parameters.Add("@value", SqlDbType.NVarChar);
                        cmd.Parameters["@value"].Value = selectedConfig.Value;

                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        public static string GetApplicationConfigFromDb(string connectionString, string key)
        {
            // The key is spliced as a quoted literal with its quotes doubled. Any exception, from
            // SQL or from the string cast, gives null, so a missing key and a failed query look
            // the same to the caller.
            var query = "SELECT [Value] FROM ApplicationConfigs WHERE [Key] = '" + EscapeSqlLiteral(key) + "'";

            try
            {
                return (string)ExecQueryScalar(connectionString, query);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// On SqlException any partial dictionary is discarded and an empty one returned after a
        /// warning; other exceptions propagate.
        /// </summary>
        public static Dictionary<string, string> GetApplicationConfigsFromDb(string connStr, IReadOnlyList<string> configKeys)
        {
            try
            {
                return GetApplicationConfigsFromDbInternal(connStr, configKeys);
            }
            catch (SqlException e)
            {
                Log.Warn("Fail to load configs", e);
            }

            return new Dictionary<string, string>();
        }

        [TestSqlCall("$connStrMainDb", "$configStrList")]
        private static Dictionary<string, string> GetApplicationConfigsFromDbInternal(string connStr, IReadOnlyList<string> configKeys)
        {
            // Keys without a row are left out of the result, and a NULL value becomes an empty
            // string through ToString. A key listed twice makes Dictionary.Add throw
            // ArgumentException, which the public wrapper does not catch.
            string query = @"SELECT TOP(1) [value] FROM ApplicationConfigs WHERE [Key] = @key";
            var result = new Dictionary<string, string>();

            using (var connection = new SqlConnection(connStr))
            {
                connection.Open();

                foreach (var selectedKey in configKeys)
                {
                    using (SqlCommand cmd = new SqlCommand(query, connection))
                    {
                        cmd.Parameters.Add("@key", SqlDbType.NVarChar);
                        cmd.Parameters["@key"].Value = selectedKey;

                        using (var dataReader = cmd.ExecuteReader())
                        {
                            if (dataReader.HasRows)
                            {
                                dataReader.Read();
                                result.Add(selectedKey, dataReader["value"].ToString());
                            }
                        }
                    }
                }
            }

            return result;
        }

        [TestSqlCall("$connStrDtdDb", new byte[] { }, "$dateTimeOffset", "1.0")]
        public static void ReplaceLatestDtdZipInDb(string connStr, byte[] zipBinary, DateTimeOffset importAt, string version)
        {
            // Keeps a single package: TRUNCATE empties DtdPackages, then the new zip is inserted.
            // The two statements run separately with no transaction, so while the insert runs, or
            // if it fails, the table is empty and DownloadLatestDtdZipFromDb returns (null, null).
            // Timeouts are 60 seconds for the truncate and 240 for the upload, and elapsed times
            // go to the debug log.
            string clearQuery = @"TRUNCATE TABLE [DtdPackages]";
            string insertQuery = @"INSERT INTO [DtdPackages] (ZipFile, ImportAt, Version) VALUES (@zipBinary, @importAt, @version)";

            using (var connection = new SqlConnection(connStr))
            {
                connection.Open();

                using (SqlCommand cmd = new SqlCommand(clearQuery, connection))
                {
                    cmd.CommandTimeout = 60;
                    var sw = Stopwatch.StartNew();
                    cmd.ExecuteNonQuery();
                    Log.Debug($"Truncated DTD table in in {sw.ElapsedMilliseconds}ms");
                }

                using (SqlCommand cmd = new SqlCommand(insertQuery, connection))
                {
                    cmd.Parameters.Add("@zipBinary", SqlDbType.VarBinary);
                    cmd.Parameters["@zipBinary"].Value = zipBinary;

                    cmd.Parameters.Add("@importAt", SqlDbType.DateTimeOffset);
                    cmd.Parameters["@importAt"].Value = importAt;

                    cmd.Parameters.Add("@version", SqlDbType.NVarChar);
                    cmd.Parameters["@version"].Value = version;

                    // at least 10% of max allowed bundle size of 256MB
                    cmd.CommandTimeout = 240;
                    var sw = Stopwatch.StartNew();
                    cmd.ExecuteNonQuery();
                    Log.Debug($"Uploaded DTD zip ({zipBinary.Length} bytes) in {sw.ElapsedMilliseconds}ms");
                }
            }
        }

        [TestSqlCall("$connStrDtdDb")]
        public static (DtdPackageDescriptor, byte[]) DownloadLatestDtdZipFromDb(string connStr)
        {
            // Picks the row with the newest ImportAt. SequentialAccess streams the row instead of
            // buffering it, which requires columns to be read in select order: ZipFile, then
            // ImportAt, then Version. Reordering these reads would make the reader throw. Returns
            // (null, null) when the table is empty.
            const string query = @"SELECT TOP(1) ZipFile, ImportAt, Version FROM [DtdPackages] ORDER BY ImportAt DESC";

            using (var connection = new SqlConnection(connStr))
            {
                connection.Open();

                using (SqlCommand cmd = new SqlCommand(query, connection))
                {
                    cmd.CommandTimeout = 180; // at least 25% of max allowed bundle size of 256MB
                    var sw = Stopwatch.StartNew();
                    var dataReader = cmd.ExecuteReader(CommandBehavior.SequentialAccess);
                    if (dataReader.Read())
                    {
                        // The whole zip is read into one byte array, so memory use grows with the
                        // package size.
                        byte[] zipBinary = (byte[])dataReader["ZipFile"];
                        var packageDescriptor = new DtdPackageDescriptor();
                        packageDescriptor.ImportAt = (DateTimeOffset)dataReader["ImportAt"];
                        packageDescriptor.Version = (string)dataReader["Version"];

                        Log.Debug($"Downloaded DTD zip ({zipBinary.Length} bytes) in {sw.ElapsedMilliseconds}ms");
                        return (packageDescriptor, zipBinary);
                    }

                    return (null, null);
                }
            }
        }

        [TestSqlCall("$connStrMainDb", "MS_DEK")]
        public static string FetchSecuredDataEncryptionKey(string connStr, string name)
        {
            // Returns the Value text of the first row with this Name, or null when no row matches;
            // the string comes back as stored, with no decryption here.
            const string query = @"SELECT * FROM DataEncryptionKeys WHERE Name = @Name";
            string securedDek = null;

            using (var connection = new SqlConnection(connStr))
            {
                connection.Open();

                using (SqlCommand cmd = new SqlCommand(query, connection))
                {
                    cmd.Parameters.Add("@Name", SqlDbType.NVarChar);
                    cmd.Parameters["@Name"].Value = name;

                    var dataReader = cmd.ExecuteReader();
                    if (dataReader.HasRows)
                    {
                        dataReader.Read();
                        securedDek = dataReader["Value"].ToString();
                    }
                }
            }

            return securedDek;
        }

        public static void AddOrUpdateEncryptionKey(string connectionString, string keyName, string keyValue)
        {
            // Upserts by Name in one batch: an existing key gets the new value, otherwise a row is
            // inserted with name and value positionally. Errors propagate.
            const string query = @"
                        IF EXISTS (SELECT * FROM DataEncryptionKeys WHERE [Name] = @Name) BEGIN
	                        UPDATE DataEncryptionKeys SET Value = @Value WHERE [Name] = @Name;
                        END ELSE BEGIN
                            INSERT INTO DataEncryptionKeys values (@Name, @Value)
                        END
                    ";
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();

                using (SqlCommand cmd = new SqlCommand(query, connection))
                {
                    cmd.Parameters.Add("@Name", SqlDbType.NVarChar);
                    cmd.Parameters["@Name"].Value = keyName;
                    cmd.Parameters.Add("@Value", SqlDbType.NVarChar);
                    cmd.Parameters["@Value"].Value = keyValue;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        [TestSqlCall("$connStrMainDb", "", "", "", "$baseDataProtector")]
        public static (byte[] binary, string pass) FetchActiveCertificateContent(string connStr, string component, string certificateType, string protocol, BaseDataProtector dataProtector)
        {
            // Picks the newest active row for this component, type and protocol by
            // UploadedTimeStamp. The password is decrypted first, and a failure there returns
            // (null, null). A content decryption failure is only logged, and the tuple is returned
            // with cert as TryDecrypt left it. The reader is not sequential, so reading Password
            // before Content, against select order, is allowed. A missing row logs a warning and
            // returns (null, null).
            const string query = @"
                SELECT TOP(1) Content, Password FROM [ConnectCertificates]
                WHERE
	                IsActive = 1 AND Component = @component AND
	                CertificateType = @type AND Protocol = @protocol
                ORDER BY UploadedTimeStamp DESC";

            using (var connection = new SqlConnection(connStr))
            {
                connection.Open();

                using (SqlCommand cmd = new SqlCommand(query, connection))
                {
                    cmd.Parameters.Add("@component", SqlDbType.NVarChar);
                    cmd.Parameters["@component"].Value = component;
                    cmd.Parameters.Add("@type", SqlDbType.NVarChar);
                    cmd.Parameters["@type"].Value = certificateType;
                    cmd.Parameters.Add("@protocol", SqlDbType.NVarChar);
                    cmd.Parameters["@protocol"].Value = protocol;

                    using (var dataReader = cmd.ExecuteReader())
                    {
                        if (dataReader.Read())
                        {
                            var encryptedPassword = (string)dataReader["Password"];
                            if (!dataProtector.TryDecrypt(encryptedPassword, out var password))
                            {
                                Log.Warn("Fail to decrypt certificate password");
                                return (null, null);
                            }

                            var encryptedCert = (byte[])dataReader["Content"];
                            if (!dataProtector.TryDecrypt(encryptedCert, out var cert))
                            {
                                Log.Warn("Fail to decrypt certificate content");
                            }

                            return (cert, password);
                        }

                        Log.Warn($"No such certificate found: Component={component}, CertificateType={certificateType}, Protocol={protocol}");
                        return (null, null);
                    }
                }
            }
        }

        [TestSqlCall("$connStrFsDb", "", "", "", "$baseDataProtector")]
        public static (byte[] binary, string pass) FetchActiveFsCertificateContent(string connStr, string certificateType, string protocol, BaseDataProtector dataProtector)
        {
            // File-store counterpart: the same newest-active selection and decryption rules
            // without the component filter, and a missing row returns (null, null) without a
            // warning.
            const string query = @"
                SELECT TOP(1) Content, Password FROM [ConnectCertificates]
                WHERE
	                IsActive = 1 AND
	                CertificateType = @type AND Protocol = @protocol
                ORDER BY UploadedTimeStamp DESC";

            using (var connection = new SqlConnection(connStr))
            {
                connection.Open();

                using (SqlCommand cmd = new SqlCommand(query, connection))
                {
                    cmd.Parameters.Add("@type", SqlDbType.NVarChar);
                    cmd.Parameters["@type"].Value = certificateType;
                    cmd.Parameters.Add("@protocol", SqlDbType.NVarChar);
                    cmd.Parameters["@protocol"].Value = protocol;

                    using (var dataReader = cmd.ExecuteReader())
                    {
                        if (dataReader.Read())
                        {
                            var encryptedPassword = (string)dataReader["Password"];
                            if (!dataProtector.TryDecrypt(encryptedPassword, out var password))
                            {
                                Log.Warn("Fail to decrypt certificate password");
                                return (null, null);
                            }

                            var encryptedCert = (byte[])dataReader["Content"];
                            if (!dataProtector.TryDecrypt(encryptedCert, out var cert))
                            {
                                Log.Warn("Fail to decrypt certificate content");
                            }

                            return (cert, password);
                        }

                        return (null, null);
                    }
                }
            }
        }

        /// <summary>
        /// Clean up the file store instance record from the database
        /// and return the component ids of the instances still present.
        /// </summary>
        /// <param name="connStr"></param>
        /// <param name="componentId"></param>
        /// <param name="fsDbName"></param>
        /// <returns></returns>
        [TestSqlCall("$connStrFsDb", "componentId", "fsDbName")]
        public static IReadOnlyList<string> CleanUpFsInstanceFromDbGetPresentInstances(string connStr, string componentId, string fsDbName)
        {
            // Runs in one transaction, and only when a database named fsDbName exists on the
            // server. It deletes the ServiceInstances rows for componentId, then selects the
            // component ids still present; the delete runs first, so the removed instance is not
            // listed. Example: rows A and B with componentId A return ["B"]. When that database is
            // absent nothing changes and the list is empty. Errors roll back and reach the caller
            // as SqlException.
            string query = @"
                BEGIN TRY
                    BEGIN TRAN
                        IF EXISTS (SELECT NULL FROM sys.databases WHERE name = @FsDbName)
                        BEGIN
		                    DELETE FROM [ServiceInstances] WHERE [ComponentId] = @ComponentId
		                    SELECT [ComponentId] FROM [ServiceInstances]
                        END
                    COMMIT TRAN
                END TRY
                BEGIN CATCH
                    ROLLBACK TRAN;
                    THROW;
                END CATCH";

            using (var connection = new SqlConnection(connStr))
            {
                connection.Open();
                using (SqlCommand cmd = new SqlCommand(query, connection))
                {
                    cmd.Parameters.Add("@FsDbName", SqlDbType.NVarChar);
                    cmd.Parameters["@FsDbName"].Value = fsDbName;

                    cmd.Parameters.Add("@ComponentId", SqlDbType.NVarChar);
                    cmd.Parameters["@ComponentId"].Value = componentId;

                    var instances = new List<string>();
                    using (var dataReader = cmd.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            instances.Add((string)dataReader["ComponentId"]);
                        }
                    }

                    return instances;
                }
            }
        }

        /// <summary>
        /// Counts the number of file store database entries.
        /// </summary>
        /// <param name="connStrFs">file store database connecting string</param>
        /// <returns></returns>
        [TestSqlCall("$connStrFsDb")]
        public static int CountFsInstances(string connStrFs)
        {
            // COUNT of a column skips NULLs, so rows with a NULL ComponentId are not counted.
            string query = @"SELECT COUNT([ComponentId]) FROM [ServiceInstances];";
            using (var connection = new SqlConnection(connStrFs))
            {
                connection.Open();
                using (SqlCommand cmd = new SqlCommand(query, connection))
                {
                    return (int)cmd.ExecuteScalar();
                }
            }
        }

        // Logging Service
        [TestSqlCall("$connStrLoggingDb", "DEBUG")]
        public static async Task SetLoggingServiceLogLevelAsync(string connectionString, string level)
        {
            // Upserts the setting named LogLevel in Settings, storing the level text as given,
            // e.g. "DEBUG", in the Json column; both the open and the execution are awaited.
            string query = @"
                IF EXISTS (SELECT * FROM [Settings] where Name = @settingName) BEGIN
                    UPDATE [Settings] SET Json = @level WHERE Name = @settingName                    
                END ELSE BEGIN
                    INSERT INTO [Settings] VALUES (@settingName, @level);
                END";

            using (var connection = new SqlConnection(connectionString))
            {
                await connection.OpenAsync().ConfigureAwait(false);

                using (var cmd = new SqlCommand(query, connection))
                {
                    cmd.Parameters.Add("@settingName", SqlDbType.NVarChar);
                    cmd.Parameters["@settingName"].Value = "LogLevel";

                    cmd.Parameters.Add("@level", SqlDbType.NVarChar);
                    cmd.Parameters["@level"].Value = level;

                    await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                }
            }
        }

        // Logging Service
        [TestSqlCall("$connStrLoggingDb")]
        public static async Task<string> GetLoggingServiceLogLevelAsync(string connectionString)
        {
            // Returns the stored level text, or null when no LogLevel row exists; a NULL Json
            // value makes the cast throw.
            string query = @"SELECT Json FROM [Settings] WHERE Name = @settingName";

            using (var connection = new SqlConnection(connectionString))
            {
                await connection.OpenAsync().ConfigureAwait(false);

                using (var cmd = new SqlCommand(query, connection))
                {
                    cmd.Parameters.Add("@settingName", SqlDbType.NVarChar);
                    cmd.Parameters["@settingName"].Value = "LogLevel";

                    return (string)await cmd.ExecuteScalarAsync().ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Formats the reader's current row as "name=value " pairs with a trailing space, e.g.
        /// "Id=5 Name=x "; the caller must have called Read first, and NULL cells print as empty
        /// text.
        /// </summary>
        public static string ReaderToString(SqlDataReader sqlDataReader)
        {
            StringBuilder sb = new StringBuilder();
            for (int fi = 0; fi < sqlDataReader.FieldCount; fi++)
            {
                sb.Append(String.Format("{0}={1} ", sqlDataReader.GetName(fi), sqlDataReader[fi]));
            }
            return sb.ToString();
        }

        // ------------- LOGGING DATABASE HELPERS

        public static async Task TruncateLogsTableAsync(string connectionString, int rowsToDelete)
        {
            // Calls the LogsCleanup stored procedure with the number of rows to delete and a 300
            // second timeout; which rows go is decided inside the procedure.
            using (var sqlConnection = new SqlConnection(connectionString))
            {
                using (var sqlCommand = new SqlCommand("LogsCleanup", sqlConnection))
                {
                    sqlCommand.CommandType = CommandType.StoredProcedure;
                    sqlCommand.CommandTimeout = 300;
                    sqlCommand.Parameters.Add("@RowsToDelete", SqlDbType.Int).Value = rowsToDelete;

                    await sqlConnection.OpenAsync().ConfigureAwait(false);
                    await sqlCommand.ExecuteNonQueryAsync().ConfigureAwait(false);
                }
            }
        }

        public static async Task TruncateWholeLogsTableAsync(string connectionString)
        {
            // TRUNCATE removes every row of dbo.Logs at once, unlike the row-limited cleanup
            // above.
            string query = @"TRUNCATE TABLE dbo.Logs;";

            using (var sqlConnection = new SqlConnection(connectionString))
            {
                using (var sqlCommand = new SqlCommand(query, sqlConnection))
                {
                    await sqlConnection.OpenAsync().ConfigureAwait(false);
                    await sqlCommand.ExecuteNonQueryAsync().ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Get column names of passed table.
        /// </summary>
        /// <param name="reader">Sql data reader</param>
        /// <returns> Column names </returns>
        public static IEnumerable<string> GetColumnNames(IDataReader reader)
        {
            // Lazy iterator: the schema is read only when the sequence is enumerated, so the
            // reader must still be open then, which ArchiveDatabase meets by calling ToArray at
            // once. A null reader or schema yields an empty sequence.
            var schema = reader?.GetSchemaTable();
            var rows = schema?.Rows;
            if (rows != null)
                foreach (DataRow row in rows) yield return (string)row["ColumnName"];
        }

        /// <summary>
        /// Writes each computed thumbprint and expiry back by row Id. It uses the thumbprint also
        /// as rootCertificateThumbprint and sets the given label, component and protocol, deployed
        /// true and connected component Unknown. Each row gets its own transaction, so the first
        /// failure rolls back only that row and returns false while earlier rows stay committed.
        /// With three rows and a failure on the second, row one is saved and false is returned.
        /// </summary>
        private static bool TryUpdateEmptyCertificateData(SqlConnection sqlConnection, List<(int, string, DateTimeOffset)> emptyThumbprintList, string label,
            string component, string protocol)
        {
            Log.Debug("Updating empty thumbprint, expiry, label, component, deployment state and protocol for existing certificate data");
            using (SqlCommand sqlCommand = new SqlCommand("update ConnectCertificates set thumbprint = @thumbprint, rootCertificateThumbprint = @thumbprint, expiryDate = @expiryDate, label = @label, component = @component, protocol = @protocol, isDeployed = @deploymentState, componentConnectedTo = @componentConnectedTo where id = @id", sqlConnection))
            {
                for (var tuple = 0; tuple < emptyThumbprintList.Count; tuple++)
                {
                    // The reused command must be enlisted in each new transaction and its
                    // parameters cleared. SqlClient rejects a command on a connection with a
                    // pending local transaction unless its Transaction is set, and re-adding names
                    // already present would duplicate them.
                    var sqlTransaction = sqlConnection.BeginTransaction();
                    sqlCommand.Transaction = sqlTransaction;
                    sqlCommand.Parameters.Clear();

                    sqlCommand.Parameters.Add("@thumbprint", SqlDbType.NVarChar);
                    sqlCommand.Parameters["@thumbprint"].Value = emptyThumbprintList[tuple].Item2;

                    sqlCommand.Parameters.Add("@expiryDate", SqlDbType.DateTimeOffset);
                    sqlCommand.Parameters["@expiryDate"].Value = emptyThumbprintList[tuple].Item3;

                    sqlCommand.Parameters.Add("@label", SqlDbType.NVarChar);
                    sqlCommand.Parameters["@label"].Value = label;

                    sqlCommand.Parameters.Add("@component", SqlDbType.NVarChar);
                    sqlCommand.Parameters["@component"].Value = component;

                    sqlCommand.Parameters.Add("@protocol", SqlDbType.NVarChar);
                    sqlCommand.Parameters["@protocol"].Value = protocol;

                    sqlCommand.Parameters.Add("@deploymentState", SqlDbType.Bit);
                    sqlCommand.Parameters["@deploymentState"].Value = true;

                    sqlCommand.Parameters.Add("@id", SqlDbType.Int);
                    sqlCommand.Parameters["@id"].Value = emptyThumbprintList[tuple].Item1;

                    sqlCommand.Parameters.Add("@componentConnectedTo", SqlDbType.NVarChar);
                    sqlCommand.Parameters["@componentConnectedTo"].Value = ComponentType.Unknown.ToString();
                    Log.Debug($"Empty thumbprint certificate id {emptyThumbprintList[tuple].Item1}");
                    try
                    {
                        sqlCommand.ExecuteNonQuery();
                        sqlTransaction.Commit();
                    }
                    catch (Exception exception)
                    {
                        Log.Error($"Could not updated null thumbprint and expiry {exception}");
                        sqlTransaction.Rollback();
                        return false;
                    }
                    finally
                    {
                        sqlTransaction.Dispose();
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Fetch certificate with empty thumbprint data from database
        /// </summary>
        /// <param name="sqlConnection">connection established</param>
        /// <returns> List of thumbprint and expiry rows id with null thumbprint </returns>
        private static List<(int, string, DateTimeOffset)> FetchEmptyCertificateData(SqlConnection sqlConnection, BaseDataProtector dataProtector)
        {
            // Returns (Id, thumbprint, NotAfter) for each row with a NULL thumbprint, computed by
            // loading the decrypted PFX; the certificate is loaded Exportable and disposed once
            // those values are read. An Id that does not parse becomes 0. Any failure is wrapped
            // with the inner exception's text and rethrown, and the reader is closed on the
            // success path so the caller can reuse the connection.
            Log.Debug("Fetching existing certificate data with empty thumbprint and expiry date");
            var emptyThumbprintList = new List<(int, string, DateTimeOffset)>();
            using (SqlCommand sqlCommand = new SqlCommand("select Id, Content, Password from ConnectCertificates where thumbprint IS NULL", sqlConnection))
            {
                try
                {
                    var sqlDataReader = sqlCommand.ExecuteReader();
                    while (sqlDataReader.Read())
                    {
                        // Content is read as bytes and Password as a string, and both are decrypted before the
                        // certificate is built. Any row that cannot be decrypted or loaded throws
                        // and ends the whole fetch, so no partial list is returned.
                        var certificateData = (byte[])sqlDataReader["Content"];
                        var password = sqlDataReader["Password"].ToString();
                        int.TryParse(sqlDataReader["id"].ToString(), out int sqlTableId);
                        var isCertificateDecrypted = dataProtector.TryDecrypt(certificateData, out byte[] decryptedCertificateData);
                        var isPasswordDecrypted = dataProtector.TryDecrypt(password, out string decryptedPassword);
                        if (!isCertificateDecrypted || !isPasswordDecrypted)
                        {
                            Log.Error($"Could not decrypt data from db isCertificateDecrypted::{isCertificateDecrypted} and isPasswordDecrypted::{isPasswordDecrypted}");
                            throw new Exception($"Could not decrypt data from db isCertificateDecrypted::{isCertificateDecrypted} and isPasswordDecrypted::{isPasswordDecrypted}");
                        }

                        X509Certificate2 pfxCertificate = null;
                        try
                        {
                            pfxCertificate = new X509Certificate2(decryptedCertificateData, decryptedPassword, X509KeyStorageFlags.Exportable);
                        }
                        catch (System.Security.Cryptography.CryptographicException cryptographicException)
                        {
                            Log.Error($"Could not create X509Certificate2 object {cryptographicException.Message}");
                            throw new Exception($"Could not create X509Certificate2 object {cryptographicException.Message}");
                        }
                        Log.Debug($"Existing certificate with empty thumbprint and expiry date found with certificate id {sqlTableId}");
                        emptyThumbprintList.Add((sqlTableId, pfxCertificate.Thumbprint, pfxCertificate.NotAfter));
                        pfxCertificate.Dispose();
                    }
                    sqlDataReader.Close();

                    return emptyThumbprintList;
                }
                catch (Exception exception)
                {
                    Log.Error($"Could not fetch existing thumbprint from db {exception}");
                    throw new Exception($"Could not fetch null thumbprint and expiry dates {exception}");
                }
            }
        }


        /// <summary>
        /// Opens its own connection, applies a timeout only when one is given, which
        /// RestoreDatabase sets to 0 for no limit, and runs the text as a non-query; errors
        /// propagate.
        /// </summary>
        private static void ExecuteSimpleQuery(string connectionString, string query, int? commandTimeout = null)
        {
            using (var conn = new SqlConnection(connectionString))
            using (var SQLCommand = new SqlCommand(query, conn))
            {
                if (commandTimeout.HasValue)
                {
                    SQLCommand.CommandTimeout = commandTimeout.Value;
                }

                conn.Open();
                SQLCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' literal: "a'b" becomes
        /// "a''b". A null value stays null, and concatenation then puts nothing between the quotes.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Doubles each closing bracket so the name can sit inside [...]: "x]y" becomes "x]]y",
        /// spliced as [x]]y]. A null name stays null.
        /// </summary>
        private static string EscapeSqlIdentifier(string name)
        {
            return name?.Replace("]", "]]");
        }
    }
}
