namespace Dratavo.SurfBrowser.WindowsModern.Implementation.DataProviders
{
    using System;
    using Microsoft.Data.Sqlite;
    using Dratavo.SurfBrowser.WindowsModern.Logging;
    using Dratavo.SurfBrowser.WindowsModern.Implementation.Utils;
    using Dratavo.SurfBrowser.WindowsModern.Implementation.Providers;

    /// <summary>
    /// Provides / save key for an enterprise
    /// </summary>
    internal sealed class KeyValueDataProvider : IKeyValueDataProvider
    {
        /// <summary>
        /// The SQL parameter for the [Key] column.
        /// </summary>
        private const string SqlParameterKeyKey = "@Key";

        /// <summary>
        /// The SQL parameter for the [Value] column.
        /// </summary>
        private const string SqlParameterValueKey = "@Value";

        /// <summary>
        /// database to perform the queries.
        /// </summary>
        private readonly IDatabase database;

        /// <summary>
        /// Initializes a new instance of the <see cref="KeyValueDataProvider"/> class.
        /// </summary>
        /// <param name="database">The database used to perform the queries.</param>
        public KeyValueDataProvider(IDatabase database)
        {
            this.database = database ?? throw new ArgumentNullException(nameof(database));
        }

        /// <summary>
        /// Gets the enterprise value for the specified key.
        /// </summary>
        /// <param name="key">Enterprise key to retrieve the value.</param>
        /// <returns>
        /// Returns Value for the enterprise key.
        /// </returns>
        public string GetValue(string key)
        {
            // An empty string is returned both when the key is missing and when its value is
            // empty; callers cannot tell them apart.
            string enterpriseValue = string.Empty;
            using (var sqlConnection = this.database.Connection)
            {
                // This outer connection is opened but never used for the query; the command runs
                // on the second connection below.
                sqlConnection.Open();

                var selectQuery = new SqliteQueryBuilder()
                    .Select("Value")
                    .From("KeyValue")
                    .Where()
                    .EqualTo("Key", SqlParameterKeyKey).Build();

                using (SqliteConnection sqlconnection = this.database.Connection)
                {
                    using (SqliteCommand command = sqlconnection.CreateCommand())
                    {
                        sqlconnection.Open();
                        command.CommandText = selectQuery;

                        command.Parameters.AddWithValue(SqlParameterKeyKey, key);
                        using (SqliteDataReader reader = command.ExecuteReader())
                        {
                            // Only the first matching row is read.
                            if (reader.Read())
                            {
                                enterpriseValue = reader["Value"].ToString();
                            }
                        }
                    }
                }

                return enterpriseValue;
            }
        }

        /// <summary>
        /// Sets the value for the specified enterprise key.
        /// </summary>
        /// <param name="key">The Enterprise key.</param>
        /// <param name="value">The Enterprise value.</param>
        /// <returns>
        /// Returns an integer as a result of SQL query execution.
        /// </returns>
        public int SetValue(string key, string value)
        {
            using (SqliteConnection sqlConnection = this.database.Connection)
            {
                sqlConnection.Open();

                // Insert-or-replace means setting an existing key overwrites its value, if Key is
                // unique.
                var insertQuery = new SqliteQueryBuilder()
                                    .InsertOrReplaceInto("KeyValue")
                                    .Columns("Key", "Value")
                                    .Values(SqlParameterKeyKey, SqlParameterValueKey)
                                    .Build();

                using (SqliteConnection sqlConnection2 = this.database.Connection)
                {
                    using (SqliteCommand command = sqlConnection2.CreateCommand())
                    {
                        // The command runs on this second connection; the outer one above stays
                        // open but idle until both are disposed.
                        sqlConnection2.Open();
                        command.CommandText = insertQuery;

                        command.Parameters.AddWithValue(SqlParameterKeyKey, key);
                        command.Parameters.AddWithValue(SqlParameterValueKey, value);
                        // Returns the number of rows written.
                        return command.ExecuteNonQuery();
                    }
                }
            }
        }
    }
}
