/*
 * Brings a SQL Server database up to date by running the script files in a directory. If the
 * database exists but has no tables, it is dropped, and every script then runs. If it has tables,
 * the ids in its history table are read and the matching scripts are taken off the list. The
 * remaining scripts are sorted and run one at a time, against master when the path contains
 * "_master_" and against the target database otherwise. In the non-EF style, each script that
 * succeeds is recorded, so later runs skip it.
 */
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Common.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Dratavo.IoT.ManagementServer.Database
{
    internal static class AdoDatabaseMigrator
    {
        private static readonly Serilog.ILogger Log = new LazyLogger(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType);
        /// <summary>
        /// Passed to each script execution, so the limit applies to each script separately rather
        /// than to the whole run.
        /// </summary>
        private static readonly int SQLCommandTimeoutSeconds = 3600; //1 Hour
        /// <summary>
        /// Directory.GetFiles throws if the directory does not exist. Every file in it is treated
        /// as a script, whatever its extension. If the database is not listed, nothing is filtered
        /// and all files run.
        /// </summary>
        public static async ValueTask MigrateAsync(string connectionStringTargetDb, string connectionStringMaster, string databaseName, string migrationScriptsDirectory, bool efCoreMigrationStyle = false)
        {
            Log.Debug("Updating {DatabaseName}...", databaseName);
            var migrationScripts = Directory.GetFiles(migrationScriptsDirectory).ToList();
            Log.Debug("{MigrationScriptsCount} migration script files found.", migrationScripts.Count);

            // The EF Core style reads the standard EF history table and its MigrationId column.
            // The other style reads a table keyed by script file name.
            var migrationTableName = efCoreMigrationStyle ? "__EFMigrationsHistory" : "_MigrationHistory";
            var migrationIdColumnName = efCoreMigrationStyle ? "MigrationId" : "Filename";
            if (SQLHelper.ListDatabases(connectionStringMaster).Select(x => x.dbName).Contains(databaseName))
            {
                // List migrations already applied to the database
                var hasAnyTable = await SQLHelper.CheckIfDbHasAnyTableAsync(connectionStringMaster, databaseName);
                // The history table cannot exist without tables, so it cannot be queried here.
                // After the drop, migrationScripts keeps every file, and the full set runs.
                if (!hasAnyTable)
                {
                    Log.Information("Data migration was incomplete and database was created without tables. Hence database needs to be dropped");
                    await SQLHelper.DropDatabaseAsync(connectionStringMaster, databaseName);
                }
                else
                {
                    // Escapes closing brackets by doubling them, so the name stays one identifier.
                    // For example, a]b becomes [a]]b].
                    var quotedDatabaseName = "[" + databaseName.Replace("]", "]]") + "]";
                    var appliedMigrationsQuery = $"select * from {quotedDatabaseName}.dbo.{migrationTableName}";
                    // The three-part name lets the master connection read the target's history
                    // without opening the target database.
                    var appliedMigrations = await SQLHelper.ExecQueryDataTableAsync(connectionStringMaster, appliedMigrationsQuery);
                    foreach (var row in appliedMigrations.Rows.Cast<System.Data.DataRow>())
                    {
                        //migrationScripts Filenames are of format: YYYYMMDDHHmmSS_<Some text Description>.sql
                        var alreadyApplied = row[migrationIdColumnName].ToString();
                        // Matches by whole file name, with or without extension, so an applied id
                        // removes only its own script and an empty id removes none.
                        var appliedName = Path.GetFileName(alreadyApplied);
                        // The log line appears only when a file was removed. Applied ids with no
                        // matching file are passed over without notice.
                        if (!string.IsNullOrEmpty(appliedName) && (migrationScripts.RemoveAll(f => Path.GetFileName(f) == appliedName || Path.GetFileNameWithoutExtension(f) == appliedName) > 0))
                        {
                            Log.Debug("skipping migration {AlreadyApplied}", alreadyApplied);
                        }
                    }
                }
            }

            Log.Debug("{MigrationScriptsCount} migrations will be applied.", migrationScripts.Count);
            // All paths share the directory prefix, so the sort follows the file names. With a
            // timestamp prefix, 20230101120000_a.sql runs before 20230215080000_b.sql.
            migrationScripts = migrationScripts.OrderBy(f => f).ToList();////Order based on Timestamp in Filename
            //Apply Migrations not applied
            foreach (var toMigrate in migrationScripts)
            {
                Log.Debug("running Migration {ToMigrate}", toMigrate);
                var connection = connectionStringTargetDb;
                // The test is case-insensitive and is made on the full path, not only the file
                // name.
                if (toMigrate.ContainsIgnoreCase("_master_"))
                {
                    connection = connectionStringMaster;
                }

                // If a script throws, the loop stops before that script is recorded. Scripts that
                // ran earlier stay recorded, and the failed one runs again next time.
                await SQLHelper.ExecFileScriptAsync(connection, toMigrate, SQLCommandTimeoutSeconds);
                // In EF style nothing is inserted here, so the next run's skip list holds only
                // rows that the scripts themselves leave in __EFMigrationsHistory.
                if (!efCoreMigrationStyle)
                {
                    // The full path is stored. This still matches on the next run, because the
                    // filter compares Path.GetFileName of the stored value.
                    await SQLHelper.InsertMigrationRecordAsync(connectionStringMaster, databaseName, toMigrate);
                }
                Log.Debug("Migration complete for {ToMigrate}", toMigrate);
            }
        }
    }
}
