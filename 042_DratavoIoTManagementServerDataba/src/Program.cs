/*
 * Command-line entry point that brings a set of SQL Server databases up to date and returns an
 * exit code for the calling process. It configures Serilog, reads configuration, and with -test
 * first drops four databases through the master connection. It then runs Entity Framework
 * migrations for the management, DTD and installer databases, and script migrations through
 * AdoDatabaseMigrator for the history, logging, audit and file store databases. The first failing
 * step ends the run early with -1, the SqlException number 5170, or exit code 300 from the DTD
 * step. Only a run that passes every selected step writes the startup success flag and returns 0.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.Database.DeviceTypeDefinition;
using Dratavo.IoT.ManagementServer.Database.DtdMigrations;
using Dratavo.IoT.ManagementServer.Database.Installer;

namespace Dratavo.IoT.ManagementServer.Database
{
    public class Program
    {
        /// <summary>
        /// Placeholder logger built from an empty configuration so the field is never null; Main
        /// replaces it once Serilog has been configured from serilog.json.
        /// </summary>
        private static ILogger Log = new LoggerConfiguration().CreateLogger();

        public static async Task<int> Main(string[] args)
        {
            SerilogHelper.ConfigureFromStandaloneJsonFile("serilog.json");
            GlobalLogManager.InitializeWithSerilog();

            Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType!);
            Log.Information("---------");

            LogAvailableCommandLine();
            Log.Information("arguments given: {Join}", string.Join(",", args));

            // Must be set before Config.ReadAll so the read uses the chosen configuration source;
            // any failure in reading ends the run with -1 before a database is touched.
            Config.UseLocalConfig = args.Any(s => s == "-localconfig");
            try
            {
                Config.ReadAll();
            }
            catch (Exception e)
            {
                Log.Error(e, $"Could not read or process configuration ");
                return -1;
            }

            Log.Information("Server: {DbServer}", Config.DBServer);
            LogProcessRunningUserInfo();

            // Dropping happens before any migration, so the steps below rebuild these databases
            // from scratch; a failed drop is only logged and the run continues.
            if (args.Any(s => s == "-test")) // automatic testing only !!!
            {
                Log.Information("-test argument passed in. Will Drop DBs....");
                ManualDropDatabase(Config.ManagementServerDbName);
                ManualDropDatabase(Config.ManagementServerHistoricalDbName);
                ManualDropDatabase(Config.DtdDbName);
                ManualDropDatabase(Config.AuditDbName);
            }

            // An empty argument list selects both the file store and the management steps but not
            // the DTD step. For example, "-ms -lsDebug" selects only the management step, while
            // "-localconfig" alone selects nothing and reaches the exception below.
            var updateFs = args.Any(s => s == "-fs") || !args.Any();
            var updateMs = args.Any(s => s == "-ms") || !args.Any();
            var updateDtd = args.Any(s => s == "-dtdt" || s == "-dtdnt");
            var lsDebug = args.Any(s => s == "-lsDebug");

            if (!updateFs && !updateMs && !updateDtd)
            {
                // This is thrown out of Main rather than returned as an exit code, so no success
                // flag is written.
                throw new Exception("Please specify database(s) to update. Use command line arguments: '-fs', '-dtdt' (timout enabled), '-dtdnt' (no timeout) or '-ms' or keep command line empty");
            }

            if (updateMs)
            {
                // Update ManagementServer Migrations
                try
                {
                    Log.Information("Initialize DB EF Context...");
                    var dbContextFactory = new DbContextFactory(Config.ManagementServerConnection);
                    var mgmtServerContext = dbContextFactory.CreateNewApplicationDbContext();
                    // Runs before Migrate so that a database still carrying the old
                    // __MigrationHistory table gets an __EFMigrationsHistory table listing the
                    // initial migrations; Migrate applies only migrations missing from that table,
                    // so it then skips them instead of re-creating existing schema.
                    await MsDetect25AndRefreshMigrationsIfRequiredAsync().ConfigureAwait(false);
                    mgmtServerContext.Database.Migrate();

                    var migrator = new RulesMigrator();
                    // Uses the same context after its schema migration, so the rules step sees the
                    // migrated tables.
                    migrator.MigrateRules(mgmtServerContext);
                    Log.Information("DB FE Context is initialized");
                }
                catch (SqlException ex)
                {
                    Log.Error(ex, $"Error updating Main DB.");
                    // Error number 5170 is passed through as the process exit code so a caller can
                    // tell it apart from the general -1.
                    if (ex.Number == 5170)
                    {
                        return ex.Number;
                    }

                    return -1;
                }
                catch (Exception ex)
                {
                    Log.Error(ex, $"Error updating Main DB.");
                    return -1;
                }
                Log.Debug($"Main DB Initialized");

                // After a successful migration, checks that a fresh connection can be opened
                // within the polling window before the next database is started.
                if (!WaitForDBReady(Config.ManagementServerConnection))
                {
                    Log.Error("Could not connect to Main DB after Initialization");
                    return -1;
                }
                Log.Information($"Main DB Migration Done.");

                // Update DTD Migrations
                try
                {
                    Log.Information("Creating DTD DB EF Context...");
                    var dtdDbContextFactory = new DtdDbContextFactory(Config.DtdDbConnection);
                    var dtdDbContext = dtdDbContextFactory.CreateNewDtdDbContext();
                    Log.Information("DTD DB Context created");

                    // Same refresh as for the management database, for the DTD database with its
                    // own list of initial migration ids; it must also run before Migrate.
                    await DtdDetect25AndRefreshMigrationsIfRequiredAsync().ConfigureAwait(false);

                    dtdDbContext.Database.Migrate();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, $"Error updating DTD DB.");
                    return -1;
                }
                Log.Debug($"DTD DB Initialized");

                if (!WaitForDBReady(Config.DtdDbConnection))
                {
                    Log.Error("Could not connect to DTD DB after Initialization");
                    return -1;
                }
                Log.Information($"DTD DB Migration Done.");

                // Update Installer Migrations
                try
                {
                    Log.Information("Creating Installer DB EF Context...");
                    var installerDbContextFactory = new InstallerDbContextFactory(Config.InstallerDbConnection);
                    var installerDbContext = installerDbContextFactory.CreateNewInstallerDbContext();
                    Log.Information("Installer DB Context created");

                    installerDbContext.Database.Migrate();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, $"Error updating Installer DB.");
                    return -1;
                }
                Log.Debug($"Installer DB Initialized");

                if (!WaitForDBReady(Config.InstallerDbConnection))
                {
                    Log.Error("Could not connect to Installer DB after Initialization");
                    return -1;
                }
                Log.Information($"Installer DB Migration Done.");

                try
                {
                    // Script-based migration through the master connection for a database named by
                    // a literal; the next two calls follow the same pattern with their own script
                    // folders.
                    await AdoDatabaseMigrator.MigrateAsync(Config.ManagementServerHistoricalConnection,
                        Config.MasterServerConnection,
                        "DratavoConnectDeviceStateHistory",
                        "DeviceStateHistory/MigrationScripts",
                        false).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, $"Error updating DeviceStateHistory DB.");
                    return -1;
                }

                try
                {
                    await AdoDatabaseMigrator.MigrateAsync(Config.LoggingServiceConnection,
                        Config.MasterServerConnection,
                        "DratavoConnectLoggingService",
                        "LoggingService/MigrationScripts",
                        false).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, $"Error updating Logging Service DB.");
                    return -1;
                }

                // Runs only after the Logging Service migration step has succeeded; it sits
                // outside any try block, so a failing query propagates out of Main.
                if (lsDebug)
                {
                    Log.Information("Setting LS DB to DEBUG level...");
                    await SQLHelper.ExecQueryAsync(Config.LoggingServiceConnection, "update SETTINGS set [Json] = 'DEBUG' where [Name] = 'LogLevel'").ConfigureAwait(false);
                }

                try
                {
                    await AdoDatabaseMigrator.MigrateAsync(Config.AuditDbConnection,
                        Config.MasterServerConnection,
                        Config.AuditDbName,
                        "AuditLoggingHistory/MigrationScripts",
                        false).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, $"Error updating Audit Logging History DB.");
                    return -1;
                }
            }

            if (updateFs)
            {
                try
                {
                    // The only migrator call that passes true as the last argument.
                    await AdoDatabaseMigrator.MigrateAsync(Config.FileStoreServiceConnection,
                        Config.MasterServerConnection,
                        Config.FileStoreServiceDbName,
                        "FileStoreService/MigrationScripts",
                        true).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, $"Error updating File Store Service DB.");
                    return -1;
                }
            }

            if (updateDtd)
            {
                Log.Information("Migrating Dtd...");
                var result = true;

                try
                {
                    var migrator = new DtdMigrator();
                    if (args.Any(s => s == "-dtdnt"))
                    {
                        result &= migrator.MigrateDtd(false);
                    }
                    else
                    {
                        result &= migrator.MigrateDtd(true);
                    }
                }
                catch (Exception e)
                {
                    FailDueToDtdMigration(e.Message);
                }

                if (!result)
                {
                    FailDueToDtdMigration("");
                }
            }

            // Reached only when no earlier step returned or exited, so the flag marks that every
            // selected database was updated.
            ProgramUtilities.OutputStartupSuccessfulFlag();
            Thread.Sleep(1000); // give sometime to close SQL connections
            return 0;
        }

        /// <summary>
        /// Logs the reason (empty when MigrateDtd returned false rather than throwing) and
        /// terminates the process with code 300.
        /// </summary>
        private static void FailDueToDtdMigration(string e)
        {
            Log.Warning("Failed to migrate dtd: {S}", e);
            Environment.Exit(300);
        }

        // this method will return True if we can read from the database. if no read available within the period, we return false.
        private static bool WaitForDBReady(string connStr)
        {
            // Open is retried every 10 ms until 10 seconds have passed; the first successful Open
            // returns true, and the using declaration disposes the connection on either return.
            var maxWaitTimeInMs = 10000;
            var sw = new Stopwatch();
            sw.Start();
            using SqlConnection sqlConnection = new SqlConnection(connStr);
            while (sw.ElapsedMilliseconds < maxWaitTimeInMs)
            {
                try
                {
                    sqlConnection.Open();
                    return true;
                }
                catch (Exception) { Thread.Sleep(10); }
            }
            return false;
        }

        private static void LogAvailableCommandLine()
        {
            Log.Information("Available command line options: [-test] > used by integration test. drops database first.\n[-dtd] > run dtd migrations to repair database if needed.");
            Log.Information(" ");
        }

        private static void LogProcessRunningUserInfo()
        {
            Log.Information("The user who is running the database process is: {UserName}", Environment.UserName);

            // WindowsIdentity reports the security account of the process, which is logged next to
            // Environment.UserName because the two can differ.
            var userName = WindowsIdentity.GetCurrent().Name;
            Log.Information("The security user who is running the database process is: {UserName} ", userName);
        }

        private static void ManualDropDatabase(string dbName)
        {
            var sqlConnection = new SqlConnection(Config.MasterServerConnection); //drop database needs to be in the context of master database
            // One connection object serves both calls: the check opens and closes it, and the drop
            // then opens it again.
            CheckDatabaseConnections(sqlConnection, dbName);
            DropConnectionsAndDatabase(dbName, sqlConnection);
        }

        private static void DropConnectionsAndDatabase(string dbName, SqlConnection sqlConnection)
        {
            Log.Information("Attempting to drop DB {DbName}...", dbName);
            try
            {
                // Loops while the database still exists: each pass builds one KILL statement for
                // every session on that database except its own, runs them, then drops the
                // database. QUOTENAME wraps the name as an identifier for the dynamic DROP
                // statement, and the name itself arrives as a parameter.
                var sqlCmd = @"
                    DECLARE @DBName varchar(50) = @DatabaseName
                    DECLARE @QuotedDBName nvarchar(258) = QUOTENAME(@DBName)
                    WHILE EXISTS(select NULL from sys.databases where name = @DBName ) 
                    BEGIN 
                        DECLARE @SQL varchar(max)
                        SELECT @SQL = COALESCE(@SQL, '') + 'Kill ' + Convert(varchar, SPId) + ';'
                            FROM MASTER..SysProcesses 
                            WHERE DBId = DB_ID(@DBName) AND SPId <> @@SPId 
                        EXEC(@SQL)
                        EXEC('DROP DATABASE ' + @QuotedDBName)
                    END";

                sqlConnection.Open();
                var sqlCommand = new SqlCommand(sqlCmd, sqlConnection);
                sqlCommand.Parameters.AddWithValue("@DatabaseName", dbName);
                sqlCommand.ExecuteNonQuery();
                sqlConnection.Close();
                Log.Information("drop {DbName} executed.", dbName);
            }
            catch (Exception e)
            {
                // Errors are logged but not rethrown, so a failed drop does not stop Main; the
                // running account is logged to help with permission problems.
                Log.Error("Error killing and deleting database: {EMessage}.", e.Message);
                if (e.InnerException != null)
                {
                    Log.Error(e.InnerException.Message);
                }

                Log.Error("The process is run by the following user, please check its permission in SQL databse ");
                LogProcessRunningUserInfo();
            }
        }

        private static void CheckDatabaseConnections(SqlConnection sqlConnection, string dbName)
        {
            try
            {
                // Lists the sessions attached to the database except the current one; the result
                // is only logged and does not change what the drop does.
                var sqlCmd = "select spid, hostname, program_name, @@SPID as MYSPID FROM MASTER..SysProcesses WHERE DBId = DB_ID(@DBName) AND SPId <> @@SPId";
                Log.Debug("Checking who is connected to {DbName}...", dbName);
                sqlConnection.Open();
                var sqlCommand = new SqlCommand(sqlCmd, sqlConnection);
                sqlCommand.Parameters.AddWithValue("@DBName", dbName);
                var sqlDataReader = sqlCommand.ExecuteReader();
                Log.Information("Listing Connections to DB {DbName}:", dbName);
                var counter = 0;
                while (sqlDataReader.Read())
                {
                    // The session id columns are read as 16-bit integers, matching the smallint
                    // type of spid in SysProcesses.
                    Log.Information("SPID={GetInt16}", sqlDataReader.GetInt16(0));
                    Log.Information("COMPUTER={GetString}", sqlDataReader.GetString(1));
                    Log.Information("programName = {GetString}", sqlDataReader.GetString(2));
                    Log.Information("MYSPID={GetInt16}", sqlDataReader.GetInt16(3));
                    Log.Information(" ");
                    counter++;
                }

                // With no other sessions, the loop body never runs and "0 connections" is logged.
                Log.Information("({ConnectionCount} connections)", counter);
                sqlConnection.Close();
            }
            catch (Exception e)
            {
                // Failures here are logged and swallowed, so the drop still runs afterwards.
                Log.Error(e, "Cannot read spids.");
            }
        }

        private static async Task DtdDetect25AndRefreshMigrationsIfRequiredAsync()
        {
            // Does nothing unless the old __MigrationHistory table exists; when it does, the batch
            // drops it, creates __EFMigrationsHistory, and seeds it with the DTD initial migration
            // ids.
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
                // Checked through the master connection first, so the batch runs only on a
                // database that exists and is online; on a fresh install the step does nothing and
                // Migrate creates the database.
                if (await SQLHelper.DatabaseExistsAndOnlineAsync(Config.MasterServerConnection, Config.DtdDbName).ConfigureAwait(false))
                {
                    await using var connection = new SqlConnection(Config.DtdDbConnection);
                    connection.Open();
                    var command = new SqlCommand(query, connection);
                    command.ExecuteNonQuery();
                    connection.Close();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed check and migration of DratavoConnectDeviceTypeDefinition database from 2.5 to 2023.0.*");
                // Rethrown so the caller's catch around the DTD migration logs it and returns -1.
                throw;
            }
        }

        private static async ValueTask MsDetect25AndRefreshMigrationsIfRequiredAsync()
        {
            // Same conversion as the DTD version but seeds three initial migration ids for the
            // management database.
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
                if (await SQLHelper.DatabaseExistsAndOnlineAsync(Config.MasterServerConnection, Config.ManagementServerDbName).ConfigureAwait(false))
                {
                    await using var connection = new SqlConnection(Config.ManagementServerConnection);
                    connection.Open();
                    var command = new SqlCommand(query, connection);
                    command.ExecuteNonQuery();
                    connection.Close();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed check and migration of DratavoConnectManagementServer database from 2.5 to 2023.0.*");
                // Propagates into Main's management catch blocks, where a SqlException carrying
                // number 5170 becomes the exit code and anything else becomes -1.
                throw;
            }
        }
    }
}
