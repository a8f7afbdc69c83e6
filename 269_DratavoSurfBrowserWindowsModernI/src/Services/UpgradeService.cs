using System;
using System.Reflection;
using Microsoft.Data.Sqlite;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Database;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Providers;
using Dratavo.SurfBrowser.WindowsModern.Logging;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Services
{
    /// <summary>
    /// Adds what later versions need to a profile database made by an earlier one: the KeyValue and
    /// User tables and the UserId column of Tab and UserSetting. Each step runs only when its table
    /// or column is missing, so running it on a current database changes nothing but the version.
    /// </summary>
    internal sealed class UpgradeService : IUpgradeService
    {
        private const string ClassName = nameof(UpgradeService);
        private readonly IDatabase _database;
        private readonly ISettingsService _settingsService;
        private readonly ITraceLogger _logger;

        public UpgradeService(IDatabase database, ISettingsService settingsService, ITraceLogger logger)
        {
            _database = database ?? throw new ArgumentNullException(nameof(database));
            _settingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public void UpgradeSurfVerison()
        {
            // The connection is disposed when the block ends.
            using (var connection = _database.Connection)
            {
                connection.Open();
                // These two run on every call with no guard, so their SQL must be safe to repeat
                // on a database that already has them.
                Execute(connection, DbConstants.DbUpgradeVersion2026000);
                Execute(connection, DbConstants.UserTableSqlQuery);

                // Tab gains the column in place; the step is skipped when the table is absent or
                // already has UserId.
                if (TableExists(connection, DbConstants.TabsTable.TableName) && !HasUserIdColumn(connection, DbConstants.TabsTable.TableName))
                {
                    Execute(connection, DbConstants.TabTableUpgradeQuery);
                }

                if (TableExists(connection, DbConstants.UserSettingTable.TableName) && !HasUserIdColumn(connection, DbConstants.UserSettingTable.TableName))
                {
                    // These five steps run in this order with no transaction around them. A
                    // failure part-way leaves earlier steps applied, and the block runs again next
                    // time only while UserSetting still lacks UserId.
                    Execute(connection, DbConstants.DropUpgradedUserSettingTableQuery);
                    Execute(connection, DbConstants.CreateNewUserSettingTableQuery);
                    Execute(connection, DbConstants.CopyUserSettingTableToNewTableQuery);
                    Execute(connection, DbConstants.DropUserSettingTableQuery);
                    Execute(connection, DbConstants.AlterUserSettingTableQuery);
                }
            }

            // Stored only after every schema step succeeds, so a throwing step leaves the old
            // version recorded. Written only when the string differs.
            var version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            if (version != _settingsService.GetSettingsValue(SystemSettingsKey.SurfVersionNo.ToString()))
            {
                _settingsService.SetSettings(SystemSettingsKey.SurfVersionNo.ToString(), version, string.Empty, false);
                _logger.Debug($"{ClassName} Database upgraded to version {version}.");
            }
        }

        private static void Execute(SqliteConnection connection, string query)
        {
            using var command = new SqliteCommand(query, connection);
            command.ExecuteNonQuery();
        }

        private static bool TableExists(SqliteConnection connection, string table)
        {
            using var command = new SqliteCommand("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = @Table", connection);
            command.Parameters.AddWithValue("@Table", table);
            return Convert.ToInt64(command.ExecuteScalar()) > 0;
        }

        private static bool HasUserIdColumn(SqliteConnection connection, string table)
        {
            // Matches the column name UserId exactly, since the comparison is case-sensitive.
            using var command = new SqliteCommand("SELECT COUNT(*) FROM pragma_table_info(@Table) WHERE name = 'UserId'", connection);
            command.Parameters.AddWithValue("@Table", table);
            return Convert.ToInt64(command.ExecuteScalar()) > 0;
        }
    }
}
