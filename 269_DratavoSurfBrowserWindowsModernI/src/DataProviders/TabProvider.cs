/*
 * Reads and writes browser tab rows in the Tab table for the current user. Each public method
 * validates its input through CommonUtils.ValidateParam, builds its SQL with SqliteQueryBuilder,
 * and opens its own short-lived connection. ISqliteUserQueryHelper adds the user condition and the
 * user id parameter to each statement. Writes return the affected row count from ExecuteNonQuery.
 * Update, get, delete and exists address a tab by TabName. GetAllTabs resolves column ordinals
 * once and then maps every row through GetTabRow.
 */
using Microsoft.Data.Sqlite;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Providers;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Services;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Utils;
using Dratavo.SurfBrowser.WindowsModern.Logging;
using Dratavo.SurfBrowser.WindowsModern.Model;
using System;
using System.Collections.Generic;
using System.Data;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.DataProviders
{
    internal sealed class TabProvider : ITabProvider
    {
        /// <summary>
        /// Prefix for this class's debug log lines.
        /// </summary>
        private const string Tag = "TabProvider";
        private const string TabUrlParameter = "@TabUrl";
        private const string TabTitleParameter = "@TabTitle";
        private const string TabIdParameter = "@TabId";
        private const string TabNameParameter = "@TabName";
        private const string TabTypeParameter = "@TabType";
        private const string ParentTabIdParameter = "@ParentTabId";
        private const string UserIdParameter = "@UserId";
        private readonly IDatabase _database;
        private readonly ITraceLogger _traceLogger;
        private readonly ISqliteUserQueryHelper _sqliteUserQueryHelper;

        public TabProvider(IDatabase database, ITraceLogger traceLogger, ISqliteUserQueryHelper sqliteUserQueryHelper)
        {
            _database = database ?? throw new ArgumentNullException(nameof(database));
            _traceLogger = traceLogger ?? throw new ArgumentNullException(nameof(traceLogger));
            _sqliteUserQueryHelper = sqliteUserQueryHelper ?? throw new ArgumentNullException(nameof(sqliteUserQueryHelper));
        }

        /// <summary>
        /// Inserts the tab, or, under INSERT OR REPLACE, replaces a row it conflicts with on a
        /// unique constraint. The result is the number of rows written, not the row id.
        /// </summary>
        public long AddTab(TabModel tabModel)
        {
            // Only the model is validated here, not its TabName, unlike in UpdateTab.
            CommonUtils.ValidateParam(tabModel, nameof(tabModel));
            
            var query = new SqliteQueryBuilder()
                .InsertOrReplaceInto("Tab")
                .Columns("TabTitle", "TabUrl", "TabName", "TabType", "ParentTabId", "UserId")
                .Values([TabTitleParameter, TabUrlParameter, TabNameParameter, TabTypeParameter, ParentTabIdParameter, UserIdParameter])
                .Build();

            using SqliteConnection connection = _database.Connection;
            using SqliteCommand command = connection.CreateCommand();
            
            connection.Open();
            command.CommandText = query;
            // AddWithValue infers each SQLite type from the CLR value it is given.
            command.Parameters.AddWithValue(TabTitleParameter, tabModel.Title);
            command.Parameters.AddWithValue(TabUrlParameter, tabModel.Url);
            command.Parameters.AddWithValue(TabNameParameter, tabModel.TabName);
            command.Parameters.AddWithValue(TabTypeParameter, tabModel.TabType);
            command.Parameters.AddWithValue(ParentTabIdParameter, tabModel.ParentTabId);
            _sqliteUserQueryHelper.AddUserIdParameter(command);

            return command.ExecuteNonQuery();
        }

        /// <summary>
        /// Rewrites the URL and type of the tab named TabName, and its title only when one is
        /// given, so an update with an empty Title keeps the stored title. Id and ParentTabId are
        /// never changed here.
        /// </summary>
        public long UpdateTab(TabModel tabModel)
        {
            CommonUtils.ValidateParam(tabModel, nameof(tabModel));
            CommonUtils.ValidateParam(tabModel.TabName, nameof(tabModel.TabName));

            _traceLogger.Debug(Tag + " Tab is updated in database for URL: " + tabModel.Url);

            var queryBuilder = new SqliteQueryBuilder()
                .Update("Tab")
                .Set("TabUrl = @TabUrl")
                .SetAnother("TabType = @TabType");

            // This check and the one before binding @TabTitle must stay identical. Otherwise the
            // statement would reference an unbound parameter or carry an unused one.
            if (!string.IsNullOrEmpty(tabModel.Title))
            {
                queryBuilder.SetAnother("TabTitle = @TabTitle");
            }

            _sqliteUserQueryHelper.AddUserIdCondition(queryBuilder);
            var query = queryBuilder.And().EqualTo("TabName", TabNameParameter).Build();

            using SqliteConnection connection = _database.Connection;
            using SqliteCommand command = connection.CreateCommand();

            connection.Open();
            command.CommandText = query;

            if (!string.IsNullOrEmpty(tabModel.Title))
            {
                command.Parameters.AddWithValue(TabTitleParameter, tabModel.Title);
            }

            command.Parameters.AddWithValue(TabUrlParameter, tabModel.Url);
            command.Parameters.AddWithValue(TabNameParameter, tabModel.TabName);
            command.Parameters.AddWithValue(TabTypeParameter, tabModel.TabType);
            _sqliteUserQueryHelper.AddUserIdParameter(command);

            return command.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes the user's tab with this name and returns 0 when nothing matched.
        /// </summary>
        public long DeleteTab(string tabName)
        {
            CommonUtils.ValidateParam(tabName, nameof(tabName));

            var queryBuilder = new SqliteQueryBuilder()
                .DeleteFrom("Tab");
            _sqliteUserQueryHelper.AddUserIdCondition(queryBuilder);
            // And() joins the name test onto the user condition, so rows outside that condition
            // are left alone.
            var query = queryBuilder.And().EqualTo("TabName", TabNameParameter).Build();

            using SqliteConnection connection = _database.Connection;
            using SqliteCommand command = connection.CreateCommand();
            connection.Open();

            command.CommandText = query;
            _sqliteUserQueryHelper.AddUserIdParameter(command);
            command.Parameters.AddWithValue(TabNameParameter, tabName);
            return command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns the first matching row, or null. Columns are read by name through Convert, so a
        /// NULL in Id, ParentTabId or UserId throws InvalidCastException, while a NULL text column
        /// becomes an empty string.
        /// </summary>
        public TabModel GetTab(string tabName)
        {
            CommonUtils.ValidateParam(tabName, nameof(tabName));

            _traceLogger.Debug(Tag + " Tab will be return for TabName " + tabName);
            var queryBuilder = new SqliteQueryBuilder()
                .SelectAll()
                .From("Tab");
            _sqliteUserQueryHelper.AddUserIdCondition(queryBuilder);
            var query = queryBuilder.And().EqualTo("TabName", TabNameParameter).Build();

            using SqliteConnection connection = _database.Connection;
            using SqliteCommand command = connection.CreateCommand();
            connection.Open();

            command.CommandText = query;
            command.Parameters.AddWithValue(TabNameParameter, tabName);
            _sqliteUserQueryHelper.AddUserIdParameter(command);
            using var reader = command.ExecuteReader();
            if (reader.Read())
            {
                return new TabModel
                {
                    Id = Convert.ToInt32(reader["Id"]),
                    Url = reader["TabUrl"].ToString(),
                    Title = reader["TabTitle"].ToString(),
                    TabName = reader["TabName"].ToString(),
                    TabType = reader["TabType"].ToString(),
                    ParentTabId = Convert.ToInt32(reader["ParentTabId"]),
                    UserId = Convert.ToInt32(reader["UserId"])
                };
            }
            return null;
        }

        /// <summary>
        /// Returns every tab row that passes the user condition, in the order SQLite yields them.
        /// When there are none it returns an empty list, not null.
        /// </summary>
        public List<TabModel> GetAllTabs()
        {
            var queryBuilder = new SqliteQueryBuilder()
                .SelectAll()
                .From("Tab");
            _sqliteUserQueryHelper.AddUserIdCondition(queryBuilder);
            var query = queryBuilder.Build();
            var tabs = new List<TabModel>();

            using SqliteConnection connection = _database.Connection;
            using SqliteCommand command = connection.CreateCommand();
            connection.Open();

            command.CommandText = query;
            _sqliteUserQueryHelper.AddUserIdParameter(command);

            using var reader = command.ExecuteReader();
            // Ordinals are taken from the reader's schema before the first Read, so the name
            // lookups happen once rather than once per row.
            var indexes = GetIndexesForGetTab(reader);

            while (reader.Read())
            {
                tabs.Add(GetTabRow(reader, indexes));
            }
            return tabs;
        }

        /// <summary>
        /// Deletes every row the user condition matches and returns how many were removed.
        /// </summary>
        public long ClearAllTabs()
        {
            var queryBuilder = new SqliteQueryBuilder()
                .DeleteFrom("Tab");
            _sqliteUserQueryHelper.AddUserIdCondition(queryBuilder);
            var query = queryBuilder.Build();

            using SqliteConnection connection = _database.Connection;
            using SqliteCommand command = connection.CreateCommand();
            connection.Open();

            command.CommandText = query;
            _sqliteUserQueryHelper.AddUserIdParameter(command);
            return command.ExecuteNonQuery();
        }

        /// <summary>
        /// ExecuteScalar yields null when no row matches, so any matching row counts as existing.
        /// </summary>
        public bool TabExists(string tabName)
        {
            CommonUtils.ValidateParam(tabName, nameof(tabName));

            var queryBuilder = new SqliteQueryBuilder()
                .Select("Id")
                .From("Tab");
            _sqliteUserQueryHelper.AddUserIdCondition(queryBuilder);
            var query = queryBuilder
                .And().EqualTo("TabName", TabNameParameter)
                .Build();

            using SqliteConnection connection = _database.Connection;
            using SqliteCommand command = connection.CreateCommand();
            connection.Open();

            command.CommandText = query;
            command.Parameters.AddWithValue(TabNameParameter, tabName);
            _sqliteUserQueryHelper.AddUserIdParameter(command);

            return command.ExecuteScalar() != null;
        }

        /// <summary>
        /// Removes tabs whose TabUrl is the empty string. Rows with a NULL URL do not match an SQL
        /// equality test and are kept.
        /// </summary>
        public long DeleteBlankTabs()
        {
            var queryBuilder = new SqliteQueryBuilder()
                .DeleteFrom("Tab");
            _sqliteUserQueryHelper.AddUserIdCondition(queryBuilder);
            var query = queryBuilder.And().EqualTo("TabUrl", TabUrlParameter).Build();

            using SqliteConnection connection = _database.Connection;
            using SqliteCommand command = connection.CreateCommand();
            connection.Open();

            command.CommandText = query;
            // Binding string.Empty rather than writing '' into the SQL keeps the statement
            // parameterised.
            command.Parameters.AddWithValue(TabUrlParameter, string.Empty);
            _sqliteUserQueryHelper.AddUserIdParameter(command);
            return command.ExecuteNonQuery();
        }

        /// <summary>
        /// Maps the current row using precomputed ordinals. For a NULL text column GetValue returns
        /// DBNull, not null, so Url, TabName and TabType become empty strings. The UserId unbox
        /// requires the value to come back as a long.
        /// </summary>
        private static TabModel GetTabRow(IDataReader reader, TabIndexes indexes)
        {
            return new TabModel
            {
                Id = reader.GetInt32(indexes.Id),
                Url = reader.GetValue(indexes.TabUrl)?.ToString(),
                Title = reader.GetValue(indexes.TabTitle).ToString(),
                TabName = reader.GetValue(indexes.TabName)?.ToString(),
                TabType = reader.GetValue(indexes.TabType)?.ToString(),
                ParentTabId = reader.GetInt32(indexes.ParentTabId),
                UserId = (long)reader.GetValue((int)indexes.UserId),
            };
        }

        /// <summary>
        /// Resolves each column name to its position; GetOrdinal throws if a column is missing from
        /// the result.
        /// </summary>
        private static TabIndexes GetIndexesForGetTab(IDataReader reader)
        {
            return new TabIndexes
            {
                Id = reader.GetOrdinal("Id"),
                TabTitle = reader.GetOrdinal("TabTitle"),
                TabUrl = reader.GetOrdinal("TabUrl"),
                TabName = reader.GetOrdinal("TabName"),
                TabType = reader.GetOrdinal("TabType"),
                ParentTabId = reader.GetOrdinal("ParentTabId"),
                UserId = reader.GetOrdinal("UserId")
            };
        }

        /// <summary>
        /// Column positions for one result set. UserId is held as a long and narrowed back to int
        /// where it is used.
        /// </summary>
        private class TabIndexes
        {
            public int Id { get; set; }
            public int TabTitle { get; set; }
            public int TabUrl { get; set; }
            public int TabName { get; set; }
            public int TabType { get; set; }
            public int ParentTabId { get; set; }
            public long UserId { get; set; }
        }
    }
}
