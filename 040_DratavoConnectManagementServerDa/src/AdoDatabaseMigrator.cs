/*
 * Brings a SQL Server database up to date by running the script files in one directory that its
 * history table does not yet list. MigrateAsync first lists the files. If the database already
 * exists on the server, it either drops the database because it has no tables, or reads the
 * history table and removes each recorded script from the list. The remaining scripts are sorted
 * and run one at a time. After each script runs, its path is written to the history table unless
 * useFfCoreMigrationsTracking is set. All database work goes through SQLHelper, with the master
 * connection used for checks, drops and history records.
 */
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.Logging;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
namespace Dratavo.Connect.ManagementServer.Database
{
    internal static class AdoDatabaseMigrator
    {
        #region Private Fields
        private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Passed to every script execution, so a single script may run for up to one hour (3600
        /// seconds) before the command times out.
        /// </summary>
        private static readonly int SQLCommandTimeoutSeconds = 3600;
        #endregion

        #region Public Methods
        public static async ValueTask MigrateAsync(
                        string connectionStringTargetDb,
                        string connectionStringMaster,
                        string databaseName,
                        string migrationScriptsDirectory,
                        bool useFfCoreMigrationsTable = false,
                        bool useFfCoreMigrationsTracking = false)
        {
            Log.Debug("Updating {DatabaseName}...", databaseName);

            var migrationScripts = Directory.GetFiles(migrationScriptsDirectory).ToList();
            Log.Debug("{MigrationScriptsCount} migration script files found.", migrationScripts.Count);

            // The flag picks both the history table and its id column, so they always come as a
            // pair: for example, true reads MigrationId from __EFMigrationsHistory.
            string migrationTableName = useFfCoreMigrationsTable ? "__EFMigrationsHistory" : "_MigrationHistory";
            string migrationIdColumnName = useFfCoreMigrationsTable ? "MigrationId" : "Filename";
            if (SQLHelper.ListDatabases(connectionStringMaster).Select(x => x.Item1).Contains(databaseName))
            {
                // A database that exists but has no tables is dropped and its history is never
                // read, so every script in the directory stays in the list and runs.
                if (!await SQLHelper.CheckIfDbHasAnyTableAsync(connectionStringMaster, databaseName))
                {
                    Log.Information("Data migration was incomplete and database was created without tables. Hence database needs to be dropped");
                    await SQLHelper.DropDatabaseAsync(connectionStringMaster, databaseName);
                }
                else
                {
                    // The history table is read through the master connection with a three-part
                    // name, and any closing bracket in the database name is doubled so the name
                    // stays inside its bracket quoting.
                    var dataTable = await SQLHelper.ExecQueryDataTableAsync(connectionStringMaster, $"select * from [{databaseName.Replace("]", "]]")}].dbo.[{migrationTableName}]");
                    foreach (DataRow row in dataTable.Rows)
                    {
                        var alreadyApplied = row[migrationIdColumnName].ToString();
                        // Matching is by whole file name, with or without extension, so one
                        // recorded entry removes only its own script and an empty entry removes none.
                        var appliedName = Path.GetFileName(alreadyApplied);
                        if (!string.IsNullOrEmpty(appliedName) && migrationScripts.RemoveAll(f => Path.GetFileName(f) == appliedName || Path.GetFileNameWithoutExtension(f) == appliedName) > 0)
                        {
                            Log.Debug("skipping migration {AlreadyApplied}", alreadyApplied);
                        }
                    }
                }
            }

            Log.Debug("{MigrationScriptsCount} migrations will be applied.", migrationScripts.Count);
            // Sorting uses the full path with the default string comparer, so numeric prefixes
            // must be zero-padded to run in number order: "10_x.sql" sorts before "2_x.sql".
            migrationScripts = migrationScripts.OrderBy(f => f).ToList();
            foreach (var toMigrate in migrationScripts)
            {
                Log.Debug("running Migration {ToMigrate}", toMigrate);
                string chosenConnString = connectionStringTargetDb;
                // The match is against the whole path, so a directory whose name contains
                // "_master_" would send every script to the master connection.
                if (toMigrate.ContainsIgnoreCase("_master_"))
                {
                    chosenConnString = connectionStringMaster;
                }

                await SQLHelper.ExecFileScriptAsync(chosenConnString, toMigrate, SQLCommandTimeoutSeconds);
                if (!useFfCoreMigrationsTracking)
                {
                    // The record is written only after the script call returns, so a script whose
                    // execution throws is not recorded and is picked up again on the next run. The
                    // full path stored here still matches later, because lookups compare only the
                    // file name part.
                    await SQLHelper.InsertMigrationRecordAsync(connectionStringMaster, databaseName, toMigrate, migrationTableName);
                }

                Log.Debug("Migration complete for {ToMigrate}", toMigrate);
            }
        }

        #endregion
    }
}
