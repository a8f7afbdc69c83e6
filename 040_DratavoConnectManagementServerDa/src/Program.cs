/*
 * Creates or upgrades a set of SQL Server databases from the command line, choosing which ones
 * from the arguments, and returns a process exit code. Main first configures logging and reads
 * configuration, then with -test drops four databases. Flags pick three independent steps: the
 * management chain (-ms), the file store (-fs) and the DTD data migration (-dtdt or -dtdnt); with
 * no arguments, the first two run. The management chain migrates its EF Core databases one at a
 * time, with a readiness check after each, and then applies script-based migrations. Most failures
 * return -1, and a DTD failure ends the process with code 300.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Connect.Common;
using Serilog;
using System.Diagnostics;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.ManagementServer.Database.Installer;

namespace Dratavo.Connect.ManagementServer.Database;

public class Program
{
    /// <summary>
    /// A logger with no sinks, so that Log is never null before Main replaces it with the context
    /// logger built from the JSON configuration.
    /// </summary>
    private static ILogger Log = new LoggerConfiguration().CreateLogger();

    public static async Task<int> Main(string[] args)
    {
        // Logging is set up first so that every later step is logged, including a configuration
        // failure.
        SerilogHelper.ConfigureFromStandaloneJsonFile("serilog.json");
        GlobalLogManager.InitializeWithSerilog();
        Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        Log.Information("---------");
        LogAvailableCommandLine();

        Log.Information("arguments given: {Join}", string.Join(",", args));

        // Set before Config.ReadAll so that the flag is already in place when the configuration is
        // read.
        Config.UseLocalConfig = args.Any(s => s == "-localconfig");

        try
        {
            // Any failure here ends the run with -1 before any database is touched.
            Config.ReadAll();
        }
        catch (Exception e)
        {
            Log.Error(e, "Could not read or process configuration ");
            return -1;
        }

        Log.Information("Server: {DbServer}", Config.DBServer);

        LogProcessRunningUserInfo();

        // Drops the management, historical, DTD and audit databases. The SQL errors inside the
        // drop helpers are logged and not thrown, so the run continues to the migrations.
        if (args.Any(s => s == "-test"))
        {
            Log.Information("-test argument passed in. Will Drop DBs....");
            ManualDropDatabase(Config.ManagementServerDbName);
            ManualDropDatabase(Config.ManagementServerHistoricalDbName);
            ManualDropDatabase(Config.DtdDbName);
            ManualDropDatabase(Config.AuditDbName);
        }

        // An empty argument list selects both -fs and -ms, but the DTD migration must be asked for
        // explicitly. For example, no arguments migrates the file store and runs the management
        // chain. "-dtdt" alone runs only the DTD data migration.
        var updateFs = args.Any(s => s == "-fs") || !args.Any();
        var updateMs = args.Any(s => s == "-ms") || !args.Any();
        var updateDtd = args.Any(s => s == "-dtdt" || s == "-dtdnt");
        var lsDebug = args.Any(s => s == "-lsDebug");

        // Reached when arguments exist but none of them selects a database, such as only "-test"
        // or "-lsDebug". In that case Main throws instead of returning an exit code.
        if (!updateFs && !updateMs && !updateDtd)
            throw new Exception("Please specify database(s) to update. Use command line arguments: '-fs', '-dtdt' (timout enabled), '-dtdnt' (no timeout) or '-ms' or keep command line empty");

        // The steps run in a fixed order, and each one returns before the next starts if it fails.
        // A later database is therefore never migrated after an earlier one has failed.
        if (updateMs)
        {
            try
            {
                Log.Information("Initialize DB EF Context...");

                var contextFactory = new DbContextFactory(Config.ManagementServerConnection, false);
                var mgmtServerContext = contextFactory.CreateNewApplicationDbContext();

                // EF Core reads the applied migrations from __EFMigrationsHistory. Without this
                // conversion of a legacy history table, Migrate would treat the baseline
                // migrations as pending.
                await MsDetect25AndRefreshMigrationsIfRequiredAsync().ConfigureAwait(false);

                mgmtServerContext.Database.Migrate();

                // Runs on the context that was just migrated, so it sees the updated schema.
                var rulesMigrator = new DtdMigrations.RulesMigrator();
                rulesMigrator.MigrateRules(mgmtServerContext);
                Log.Information("DB FE Context is initialized");
            }
            catch (SqlException sqlException)
            {
                // SQL error number 5170 is returned as the process exit code. Every other SQL
                // error gives -1.
                const int tableAlreadyExists = 5170;

                Log.Error(sqlException, "Error updating Main DB.");
                if (sqlException.Number == tableAlreadyExists)
                {
                    return sqlException.Number;
                }

                return -1;
            }
            catch (Exception e)
            {
                Log.Error(e, "Error updating Main DB.");
                return -1;
            }

            Log.Debug("Main DB Initialized");
            // Checks that a plain SqlConnection can open the database before the next step starts.
            // It gives up after about ten seconds.
            if (!WaitForDBReady(Config.ManagementServerConnection))
            {
                Log.Error("Could not connect to Main DB after Initialization");
                return -1;
            }

            //only if successful, move on to next
            Log.Information("Main DB Migration Done.");

            try
            {
                Log.Information("Creating DTD DB EF Context...");

                var dtdContextFactory = new DeviceTypeDefinition.DtdDbContextFactory(Config.DtdDbConnection);
                var dtdDbContext = dtdContextFactory.CreateNewDtdDbContext();

                Log.Information("DTD DB Context created");

                // Converts a legacy history table in the DTD database before Migrate, for the same
                // reason as for the main database.
                await DtdDetect25AndRefreshMigrationsIfRequiredAsync().ConfigureAwait(false);

                dtdDbContext.Database.Migrate();
            }
            catch (Exception e)
            {
                Log.Error(e, "Error updating DTD DB.");
                return -1;
            }

            Log.Debug("DTD DB Initialized");
            if (!WaitForDBReady(Config.DtdDbConnection))
            {
                Log.Error("Could not connect to DTD DB after Initialization");
                return -1;
            }

            //only if successful, move on to next
            Log.Information("DTD DB Migration Done.");

            try
            {
                Log.Information("Creating Installer DB EF Context...");

                var installerContextFactory = new InstallerDbContextFactory(Config.InstallerDbConnection);
                var installerDbContext = installerContextFactory.CreateNewInstallerDbContext();

                Log.Information("Installer DB Context created");

                // The installer database has no legacy-history conversion, so Migrate runs
                // directly.
                installerDbContext.Database.Migrate();
            }
            catch (Exception e)
            {
                Log.Error(e, "Error updating Installer DB.");
                return -1;
            }

            Log.Debug("Installer DB Initialized");
            if (!WaitForDBReady(Config.InstallerDbConnection))
            {
                Log.Error("Could not connect to Installer DB after Initialization");
                return -1;
            }

            //only if successful, move on to next
            Log.Information("Installer DB Migration Done.");

            try
            {
                // From here on, databases are migrated by AdoDatabaseMigrator from a script
                // folder, using the master connection. No readiness wait follows these steps.
                await AdoDatabaseMigrator.MigrateAsync(Config.ManagementServerHistoricalConnection,
                                                       Config.MasterServerConnection,
                                                       "DratavoConnectDeviceStateHistory",
                                                       "DeviceStateHistory/MigrationScripts")
                                         .ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error updating DeviceStateHistory DB.");
                return -1;
            }

            try
            {
                await AdoDatabaseMigrator.MigrateAsync(Config.LoggingServiceConnection,
                                                       Config.MasterServerConnection,
                                                       "DratavoConnectLoggingService",
                                                       "LoggingService/MigrationScripts")
                                         .ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error updating Logging Service DB.");
                return -1;
            }

            // Takes effect only together with the management chain, because it sits inside this
            // branch. It runs after the logging service migration has completed.
            if (lsDebug)
            {
                Log.Information("Setting LS DB to DEBUG level...");
                await SQLHelper.ExecQueryAsync(Config.LoggingServiceConnection,
                                               "update SETTINGS set [Json] = 'DEBUG' where [Name] = 'LogLevel'").ConfigureAwait(false);
            }

            try
            {
                await AdoDatabaseMigrator.MigrateAsync(Config.AuditDbConnection,
                                                       Config.MasterServerConnection,
                                                       Config.AuditDbName,
                                                       "AuditLoggingHistory/MigrationScripts")
                                        .ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error updating Audit Logging History DB.");
                return -1;
            }
        }

        if (updateFs)
        {
            try
            {
                // Runs independently of the management chain, so "-fs" alone migrates only this
                // database.
                await AdoDatabaseMigrator.MigrateAsync(Config.FileStoreServiceConnection, 
                                                       Config.MasterServerConnection, 
                                                       Config.FileStoreServiceDbName,
                                                       "FileStoreService/MigrationScripts",
                                                       true)
                                         .ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error updating File Store Service DB.");
                return -1;
            }
        }

        if (updateDtd)
        {
            Log.Information("Migrating Dtd...");
            // Starts as true, so that either a false return or a thrown exception ends in
            // FailDueToDtdMigration. "-dtdnt" turns the timeout off, and "-dtdt" keeps it on.
            var dtdMigrationSuccess = true;
            try
            {
                var dtd = new DtdMigrations.DtdMigrator();
                if (args.Any(s => s == "-dtdnt"))
                {
                    dtdMigrationSuccess = dtdMigrationSuccess && dtd.MigrateDtd(enableTimeout: false);
                }
                else
                {
                    dtdMigrationSuccess = dtdMigrationSuccess && dtd.MigrateDtd(enableTimeout: true);
                }
            }
            catch (Exception e)
            {
                FailDueToDtdMigration(e.Message);
            }

            // A false return passes an empty message, so the warning shows no reason.
            if (!dtdMigrationSuccess)
            {
                FailDueToDtdMigration("");
            }
        }

        // Reached only when every selected step has succeeded. Exit code 0 follows after a
        // one-second pause.
        ProgramUtilities.OutputStartupSuccessfulFlag();
        Thread.Sleep(1000);
        return 0;
    }

    /// <summary>
    /// Ends the whole process with exit code 300, so after a DTD failure Main never reaches the
    /// success flag or its return.
    /// </summary>
    private static void FailDueToDtdMigration(string e)
    {
        Log.Warning("Failed to migrate dtd: {S}", e);
        // Use Environment.Exit here instead of throwing an exception,
        // because there are some remaining issues with being able to
        // differentiate a throw exception in the DtdMigrator from the
        // overall process
        Environment.Exit(300);
    }

    /// <summary>
    /// Tries to open the connection every 10 ms until 10 seconds have passed in total. Any
    /// exception counts as "not ready yet". It returns true on the first successful Open and false
    /// once the time runs out. For example, a database that becomes reachable after 3 s gives true
    /// at the first attempt after that point.
    /// </summary>
    private static bool WaitForDBReady(string connStr)
    {
        // Management Log Task needs up to 5-10 sec to create the databases
        const int duration = 10 * 1000;
        const int defaultSleepTime = 10;

        var stopwatch = new Stopwatch();
        stopwatch.Start();
        using (var connection = new SqlConnection(connStr))
        {
            // Looping until duration exceeds duration
            while (stopwatch.ElapsedMilliseconds < duration)
            {
                try
                {
                    // Returning here still disposes the connection, through the using block.
                    connection.Open();
                    return true;
                }
                catch (Exception)
                {
                    Thread.Sleep(defaultSleepTime);
                }
            }
        }

        return false;
    }

    private static void LogAvailableCommandLine()
    {
        Log.Information(
            "Available command line options: [-test] > used by integration test. drops database first.\n[-dtd] > run dtd migrations to repair database if needed.");
        Log.Information(" ");
    }

    private static void LogProcessRunningUserInfo()
    {
        Log.Information("The user who is running the database process is: {UserName}", Environment.UserName);
        // WindowsIdentity exists only on Windows; elsewhere the process user name is the security user.
        var runningSecurityUserName = OperatingSystem.IsWindows() ? WindowsIdentity.GetCurrent().Name : Environment.UserName;
        Log.Information("The security user who is running the database process is: {UserName} ", runningSecurityUserName);
    }

    /// <summary>
    /// Lists the current sessions on the database for the log, then kills them and drops the
    /// database. Both steps open and close the same master connection in turn.
    /// </summary>
    private static void ManualDropDatabase(string dbName)
    {
        var masterConnection = new SqlConnection(Config.MasterServerConnection);

        CheckDatabaseConnections(masterConnection, dbName);
        DropConnectionsAndDatabase(dbName, masterConnection);
    }

    private static void DropConnectionsAndDatabase(string dbName, SqlConnection sqlConnection)
    {
        Log.Information("Attempting to drop DB {DbName}...", dbName);
        try
        {
            // The loop repeats while the database still appears in sys.databases. Each pass builds
            // a batch of Kill statements, one for every other session on that database (its own
            // session is left out by the @@SPID filter), runs the batch, and then drops the
            // database under a QUOTENAME-quoted name. For example, sessions 55 and 61 give "Kill
            // 55;Kill 61;". If the database does not exist, nothing runs.
            const string SQL1 = @"
                    DECLARE @DBName varchar(50) = @paramDbName
                    WHILE EXISTS(select NULL from sys.databases where name = @DBName ) 
                    BEGIN 
                        DECLARE @SQL varchar(max)
                        SELECT @SQL = COALESCE(@SQL, '') + 'Kill ' + Convert(varchar, SPId) + ';'
                            FROM MASTER..SysProcesses 
                            WHERE DBId = DB_ID(@DBName) AND SPId <> @@SPId 
                        EXEC(@SQL)
                        DECLARE @DropSQL nvarchar(max) = N'DROP DATABASE ' + QUOTENAME(@DBName)
                        EXEC(@DropSQL)
                    END";

            sqlConnection.Open();
            var command = new SqlCommand(SQL1, sqlConnection);
            // The database name travels as a parameter and is not concatenated into the outer SQL
            // text.
            command.Parameters.AddWithValue("@paramDbName", dbName);
            command.ExecuteNonQuery();
            sqlConnection.Close();
            Log.Information("drop {DbName} executed.", dbName);
        }
        catch (Exception e)
        {
            // Errors are logged together with the running account and not rethrown, so -test goes
            // on to the next drop and then to the migrations.
            Log.Error("Error killing and deleting database: {EMessage}.", e.Message);
            if (e.InnerException != null)
                Log.Error(e.InnerException.Message);
            Log.Error("The process is run by the following user, please check its permission in SQL databse ");
            LogProcessRunningUserInfo();
        }
    }

    private static void CheckDatabaseConnections(SqlConnection sqlConnection, string dbName)
    {
        try
        {
            // Selects every other session on the target database. The own-session column is read
            // back only to be logged next to each row.
            const string query = "select spid, hostname, program_name, @@SPID as MYSPID FROM MASTER..SysProcesses WHERE DBId = DB_ID(@dbName) AND SPId <> @@SPId";

            Log.Debug("Checking who is connected to {DbName}...", dbName);
            sqlConnection.Open();
            var command = new SqlCommand(query, sqlConnection);
            command.Parameters.AddWithValue("@dbName", dbName);
            var reader = command.ExecuteReader();

            Log.Information("Listing Connections to DB {DbName}:", dbName);

            var connectionCount = 0;
            // Each row logs its four fields and a blank separator line. The counter gives the
            // total number of other sessions.
            while (reader.Read())
            {
                Log.Information("SPID={GetInt16}", reader.GetInt16(0));
                Log.Information("COMPUTER={GetString}", reader.GetString(1));
                Log.Information("programName = {GetString}", reader.GetString(2));
                Log.Information("MYSPID={GetInt16}", reader.GetInt16(3));
                Log.Information(" ");
                connectionCount++;
            }

            Log.Information("({ConnectionCount} connections)", connectionCount);
            sqlConnection.Close();
        }
        catch (Exception e)
        {
            // Failures are only logged, so the drop is still attempted afterwards.
            Log.Error(e, "Cannot read spids.");
        }
    }

    /// <summary>
    /// If the DTD database exists, is online and still has the legacy __MigrationHistory table,
    /// this drops that table, creates __EFMigrationsHistory and records the two initial migrations
    /// as applied, so the following Migrate applies only the later ones. Without the legacy table,
    /// the script changes nothing. Errors are logged and rethrown, and end in Main's DTD catch with
    /// -1.
    /// </summary>
    private static async Task DtdDetect25AndRefreshMigrationsIfRequiredAsync()
    {
        const string query = @"
                IF (EXISTS (SELECT * 
                            FROM INFORMATION_SCHEMA.TABLES 
                            WHERE TABLE_SCHEMA = 'dbo' 
                            AND  TABLE_NAME = '__MigrationHistory')
                    )
                BEGIN
	                DROP TABLE [dbo].[__MigrationHistory]

	                CREATE TABLE [dbo].[__EFMigrationsHistory](
		                [MigrationId] [nvarchar](150) NOT NULL,
 		                [ProductVersion] [nvarchar](32) NOT NULL,
		                 CONSTRAINT [PK___EFMigrationsHistory] PRIMARY KEY CLUSTERED 
		                 (
			                [MigrationId] ASC
		                 )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
	                 ) ON [PRIMARY]

	                 INSERT INTO [dbo].[__EFMigrationsHistory]([MigrationId],[ProductVersion])
                     VALUES ('20230706210925_InitialMigration', '7.0.7'), ('20230706212723_InitialMigration2', '7.0.7')
                END
                ";
        Log.Debug("Checking possibility and migrating DratavoConnectDeviceTypeDefinition database from 2.5 to 2023.0.*");

        try
        {
            // A missing or offline database skips the conversion, and Migrate then creates or
            // updates it by itself.
            if (await SQLHelper.DatabaseExistsAndOnlineAsync(Config.MasterServerConnection, Config.DtdDbName).ConfigureAwait(false))
            {
                using (var connection = new SqlConnection(Config.DtdDbConnection))
                {
                    connection.Open();
                    new SqlCommand(query, connection).ExecuteNonQuery();
                    connection.Close();
                }
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed check and migration of DratavoConnectDeviceTypeDefinition database from 2.5 to 2023.0.*");
            throw;
        }
    }

    /// <summary>
    /// Works like the DTD conversion but records three initial migrations for the management
    /// database. Exceptions are rethrown with their original type, so a SqlException reaches Main's
    /// SqlException handler, where error number 5170 can become the exit code.
    /// </summary>
    private static async ValueTask MsDetect25AndRefreshMigrationsIfRequiredAsync()
    {
        const string query = @"
                IF (EXISTS (SELECT * 
                            FROM INFORMATION_SCHEMA.TABLES 
                            WHERE TABLE_SCHEMA = 'dbo' 
                            AND  TABLE_NAME = '__MigrationHistory')
                    )
                BEGIN
	                DROP TABLE [dbo].[__MigrationHistory]

	                CREATE TABLE [dbo].[__EFMigrationsHistory](
		                [MigrationId] [nvarchar](150) NOT NULL,
 		                [ProductVersion] [nvarchar](32) NOT NULL,
		                 CONSTRAINT [PK___EFMigrationsHistory] PRIMARY KEY CLUSTERED 
		                 (
			                [MigrationId] ASC
		                 )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
	                 ) ON [PRIMARY]

	                 INSERT INTO [dbo].[__EFMigrationsHistory]([MigrationId],[ProductVersion])
                     VALUES ('20230705183216_InitialMigration', '7.0.7'), ('20230705185534_InitialMigration2', '7.0.7'), ('20230712221122_InitialMigration3', '7.0.7')
                END
                ";
        Log.Debug("Checking possibility and migrating DratavoConnectManagementServer database from 2.5 to 2023.0.*");

        try
        {
            // The check goes through the master connection, because it has to run whether or not
            // the management database exists.
            if (await SQLHelper.DatabaseExistsAndOnlineAsync(Config.MasterServerConnection, Config.ManagementServerDbName).ConfigureAwait(false))
            {
                using (var connection = new SqlConnection(Config.ManagementServerConnection))
                {
                    connection.Open();
                    new SqlCommand(query, connection).ExecuteNonQuery();
                    connection.Close();
                }
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed check and migration of DratavoConnectManagementServer database from 2.5 to 2023.0.*");
            throw;
        }
    }
}
