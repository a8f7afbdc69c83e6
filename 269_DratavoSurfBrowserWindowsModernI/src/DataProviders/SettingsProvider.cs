/*
 * Stores per-user key/value settings in the UserSetting table, where each row also keeps a payload
 * value and an IsUserConfigurable flag. Every query is built with SqliteQueryBuilder, and the
 * ISqliteUserQueryHelper adds its user condition to the SQL and the matching parameter to the
 * command; the key test is then joined on with And(). UpdateOrCreateKey opens one connection and
 * passes it through the private helpers, so the existence check, the read and the write share it.
 * GetValue and IsPayloadDataUpdated each open their own connection. An empty value given to an
 * insert, or to an update that actually runs, is replaced by the payload.
 */
using Microsoft.Data.Sqlite;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Providers;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Services;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Utils;
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.DataProviders
{
    internal sealed class SettingsProvider : ISettingsProvider
    {
        private const string KeyParameter = "@key";
        private const string ValueParameter = "@value";
        /// <summary>
        /// The parameter name differs from its column, PayloadValue. It must match the placeholder
        /// in _columnValues and the SET pair in UpdateKey.
        /// </summary>
        private const string ValuePayloadParameter = "@valuePayloadPrev";
        private const string IsUserConfigurableParameter = "@isUserConfigurable";
        private const string CountStatement = "COUNT(*)";
        private readonly IDatabase _database;
        private readonly ISqliteUserQueryHelper _sqliteUserQueryHelper;

        private readonly List<string> _columnsNames = new List<string> { "UserId", "key", "value", "PayloadValue", "IsUserConfigurable" };
        private readonly List<string> _columnValues = new List<string> { "@UserId", "@key", "@value", "@valuePayloadPrev", "@isUserConfigurable" };

        public SettingsProvider(IDatabase database, ISqliteUserQueryHelper sqliteUserQueryHelper)
        {
            _database = database ?? throw new ArgumentNullException(nameof(database));
            _sqliteUserQueryHelper = sqliteUserQueryHelper ?? throw new ArgumentNullException(nameof(sqliteUserQueryHelper));
        }

        /// <summary>
        /// A COUNT query decides between update and insert. An existing row is rewritten only when
        /// something differs; see UpdateKeyIfNeeded.
        /// </summary>
        public void UpdateOrCreateKey(string key, string value, string valuePayloadPrev, bool isUserConfigurable)
        {
            using var connection = _database.Connection;
            connection.Open();

            if (CheckIfKeyExists(key, connection))
            {
                UpdateKeyIfNeeded(key, value, valuePayloadPrev, isUserConfigurable, connection);
            }
            else
            {
                InsertNewKey(key, value, valuePayloadPrev, isUserConfigurable, connection);
            }
        }

        /// <summary>
        /// Returns null when the current user has no row for the key; only the first matching row
        /// is read.
        /// </summary>
        public string GetValue(string key)
        {
            string value = null;

            var query = new SqliteQueryBuilder()
                .Select("value")
                .From("UserSetting");
            _sqliteUserQueryHelper.AddUserIdCondition(query);
            var queryString = query
                .And()
                .EqualTo("key", KeyParameter)
                .Build();

            using SqliteConnection connection = _database.Connection;
            connection.Open();

            using var command = new SqliteCommand(queryString, connection);
            command.Parameters.AddWithValue(KeyParameter, key);
            _sqliteUserQueryHelper.AddUserIdParameter(command);

            using var reader = command.ExecuteReader();
            if (reader.Read())
            {
                // A NULL column comes back as DBNull, whose ToString yields an empty string, so
                // callers get "" rather than null in that case.
                value = reader["value"]?.ToString();
            }

            return value;
        }

        /// <summary>
        /// Reports whether a stored setting needs rewriting. It returns true when no row exists,
        /// when the stored value is null or empty, or when the stored payload or flag differs from
        /// the arguments. It returns false only for a row whose value is filled and whose payload
        /// and flag both match. Example: a stored row ("dark", "p1", true) checked against ("p1",
        /// true) gives false, and against ("p2", true) gives true.
        /// </summary>
        public bool IsPayloadDataUpdated(string key, string valuePayloadPrev, bool isUserConfigurable)
        {
            using var connection = _database.Connection;
            connection.Open();

            var checkQuery = new SqliteQueryBuilder()
                .Select(CountStatement)
                .From("UserSetting");

            _sqliteUserQueryHelper.AddUserIdCondition(checkQuery);
            var checkQueryString = checkQuery.And().EqualTo("key", KeyParameter).Build();

            using var checkCommand = new SqliteCommand(checkQueryString, connection);
            checkCommand.Parameters.AddWithValue(KeyParameter, key);
            _sqliteUserQueryHelper.AddUserIdParameter(checkCommand);
            // SQLite returns COUNT(*) as a boxed long, which is why the direct cast to long works;
            // any other boxed type would throw InvalidCastException.
            var exists = (long)checkCommand.ExecuteScalar() > 0;

            if (exists)
            {
                var selectQuery = new SqliteQueryBuilder()
                    .Select("value", "PayloadValue", "IsUserConfigurable")
                    .From("UserSetting");
                _sqliteUserQueryHelper.AddUserIdCondition(selectQuery);
                var selectQueryString = selectQuery
                    .And()
                    .EqualTo("key", KeyParameter)
                    .Build();

                using var selectCommand = new SqliteCommand(selectQueryString, connection);
                selectCommand.Parameters.AddWithValue(KeyParameter, key);
                _sqliteUserQueryHelper.AddUserIdParameter(selectCommand);

                using var reader = selectCommand.ExecuteReader();
                if (reader.Read())
                {
                    var valueInDb = reader["value"]?.ToString();
                    var payloadInDb = reader["PayloadValue"]?.ToString();
                    // Convert.ToBoolean reads a stored 0 as false and any other number as true.
                    var isUserConfigurableInDb = Convert.ToBoolean(reader["IsUserConfigurable"]);

                    if (string.IsNullOrEmpty(valueInDb) || payloadInDb != valuePayloadPrev || isUserConfigurableInDb != isUserConfigurable)
                    {
                        return true;
                    }
                    return false;
                }
            }

            // Reached when the key is missing, and also when the COUNT saw a row that the SELECT
            // then did not return.
            return true;
        }

        /// <summary>
        /// Runs on the caller's connection, which must already be open.
        /// </summary>
        private bool CheckIfKeyExists(string key, SqliteConnection connection)
        {
            var query = new SqliteQueryBuilder()
                .Select(CountStatement)
                .From("UserSetting");
            _sqliteUserQueryHelper.AddUserIdCondition(query);
            var queryString = query.And().EqualTo("key", KeyParameter).Build();
            using var command = new SqliteCommand(queryString, connection);
            command.Parameters.AddWithValue(KeyParameter, key);
            _sqliteUserQueryHelper.AddUserIdParameter(command);
            return (long)command.ExecuteScalar() > 0;
        }

        /// <summary>
        /// Reads the stored row and rewrites all three columns when the new value is non-empty and
        /// different, or when the payload or flag changed. The test uses value != string.Empty, so
        /// a null value still counts as different from a filled stored value, and it is then
        /// replaced by the payload. Example: for a stored row ("a", "p1", false), a call with ("",
        /// "p2", false) writes ("p2", "p2", false), while a call with ("", "p1", false) writes
        /// nothing.
        /// </summary>
        private void UpdateKeyIfNeeded(string key, string value, string valuePayloadPrev, bool isUserConfigurable, SqliteConnection connection)
        {
            var selectQuery = new SqliteQueryBuilder()
                .Select("value", "PayloadValue", "IsUserConfigurable")
                .From("UserSetting");
            _sqliteUserQueryHelper.AddUserIdCondition(selectQuery);
            var selectQueryString = selectQuery
                .And()
                .EqualTo("key", KeyParameter)
                .Build();

            using var selectCommand = new SqliteCommand(selectQueryString, connection);
            selectCommand.Parameters.AddWithValue(KeyParameter, key);
            _sqliteUserQueryHelper.AddUserIdParameter(selectCommand);

            using var reader = selectCommand.ExecuteReader();
            if (reader.Read())
            {
                var valueInDb = reader["value"]?.ToString();
                var payloadInDb = reader["PayloadValue"]?.ToString();
                var isUserConfigurableInDb = Convert.ToBoolean(reader["IsUserConfigurable"]);

                if ((value != string.Empty && valueInDb != value) || payloadInDb != valuePayloadPrev || isUserConfigurableInDb != isUserConfigurable)
                {
                    if(string.IsNullOrEmpty(value))
                    {
                        value = valuePayloadPrev;
                    }
                    UpdateKey(key, value, valuePayloadPrev, isUserConfigurable, connection);
                }

                // Runs only when no update happened and uses the payload read before it, so a row
                // whose value was empty is filled from the stored payload.
                else if (string.IsNullOrEmpty(valueInDb))
                {
                    UpdateNewValue(key, payloadInDb, connection);
                }
            }
        }

        /// <summary>
        /// Overwrites value, PayloadValue and IsUserConfigurable in the user's row for the key. The
        /// three SET placeholders must match the parameters bound below.
        /// </summary>
        private void UpdateKey(string key, string value, string payload, bool isUserConfigurable, SqliteConnection connection)
        {
            var updateQuery = new SqliteQueryBuilder()
                .Update("UserSetting")
                .SetColumns(("value", ValueParameter), ("PayloadValue", ValuePayloadParameter), ("IsUserConfigurable", IsUserConfigurableParameter));
            _sqliteUserQueryHelper.AddUserIdCondition(updateQuery);
            var updateString = updateQuery
                .And()
                .EqualTo("key", KeyParameter)
                .Build();

            using var updateCommand = new SqliteCommand(updateString, connection);
            updateCommand.Parameters.AddWithValue(KeyParameter, key);
            updateCommand.Parameters.AddWithValue(ValueParameter, value);
            updateCommand.Parameters.AddWithValue(ValuePayloadParameter, payload);
            updateCommand.Parameters.AddWithValue(IsUserConfigurableParameter, isUserConfigurable);
            _sqliteUserQueryHelper.AddUserIdParameter(updateCommand);
            updateCommand.ExecuteNonQuery();
        }

        private void UpdateNewValue(string key, string payload, SqliteConnection connection)
        {
            var updateQuery = new SqliteQueryBuilder()
                .Update("UserSetting")
                .Set("value = @value");
            _sqliteUserQueryHelper.AddUserIdCondition(updateQuery);
            var updateString = updateQuery
                .And()
                .EqualTo("key", KeyParameter)
                .Build();

            using var updateCommand = new SqliteCommand(updateString, connection);
            updateCommand.Parameters.AddWithValue(KeyParameter, key);
            updateCommand.Parameters.AddWithValue(ValueParameter, payload);
            _sqliteUserQueryHelper.AddUserIdParameter(updateCommand);
            updateCommand.ExecuteNonQuery();
        }

        private void InsertNewKey(string key, string value, string valuePayloadPrev, bool isUserConfigurable, SqliteConnection connection)
        {
            // If the value is empty it is set to payload.
            if (string.IsNullOrEmpty(value))
            {
                value = valuePayloadPrev;
            }

            // Unlike the other statements, the INSERT has no user condition; the user id enters
            // through the @UserId column value instead.
            var insertQuery = new SqliteQueryBuilder()
                .InsertInto("UserSetting")            
                .Columns(_columnsNames.ToArray())
                .Values(_columnValues.ToArray());

            var insertionString = insertQuery.Build();

            using var insertCommand = new SqliteCommand(insertionString, connection);
            insertCommand.Parameters.AddWithValue(KeyParameter, key);
            insertCommand.Parameters.AddWithValue(ValueParameter, value);
            insertCommand.Parameters.AddWithValue(ValuePayloadParameter, valuePayloadPrev);
            insertCommand.Parameters.AddWithValue(IsUserConfigurableParameter, isUserConfigurable);
            _sqliteUserQueryHelper.AddUserIdParameter(insertCommand);
            insertCommand.ExecuteNonQuery();
        }
    }
}
