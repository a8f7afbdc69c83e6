/*
 * Stores, looks up, pages through and deletes browser history rows in a SQLite History table,
 * keeping each query within a user scope. Every method follows the same path: build SQL with
 * SqliteQueryBuilder, let sqliteUserQueryHelper add the user condition to the builder, then open
 * the connection from database.Connection, bind the named parameters, execute, and dispose the
 * connection when the using block ends. The condition and its parameter come in pairs:
 * AddUserIdCondition shapes the SQL text and AddUserIdParameter binds the value. Reader results
 * become HistoryModel objects, either by column name or through ordinals looked up once per
 * reader.
 */
using System.Data;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Data.Sqlite;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Utils;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Services;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Providers;
using Dratavo.SurfBrowser.WindowsModern.Model;
using System.Threading.Tasks;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.DataProviders
{
    /// <summary>
    /// Manages the history data
    /// </summary>
    internal sealed class HistoryProvider : IHistoryProvider
    {
        /// <summary>
        /// SQL query parameter name for the limit of the number of history items.
        /// </summary>
        private const string Limit = "@limit";

        /// <summary>
        /// SQL query parameter name for the offset of the history items.
        /// </summary>
        private const string Offset = "@offset";

        /// <summary>
        /// SQL query parameter name for the search term of the history items.
        /// </summary>
        private const string SearchTerm = "@searchTerm";

        /// <summary>
        /// SQL query parameter name for UserId
        /// </summary>
        private const string UserIdParam = "@UserId";

        /// <summary>
        /// SQL query parameter name for Title
        /// </summary>
        private const string Title = "@Title";

        /// <summary>
        /// SQL query parameter name for Url
        /// </summary>
        private const string Url = "@Url";

        /// <summary>
        /// SQL query parameter name for Timestamp
        /// </summary>
        private const string Timestamp = "@Timestamp";

        /// <summary>
        /// SQL query parameter name for Id
        /// </summary>
        private const string Id = "@Id";

        /// <summary>
        /// SQL query parameter name for Today
        /// </summary>
        private const string Today = "@Today";

        /// <summary>
        /// SQL query parameter name for history Url pattern
        /// </summary>
        private const string HistoryUrlPattern = "@historyUrlPattern";

        /// <summary>
        /// US Spelling for the column name in the history table.
        /// This is used for backward compatibility.
        /// </summary>
        private const string HistoryURL = "HistoryURL";

        /// <summary>
        /// Select query fragment for maximum history timestamp.
        /// </summary>
        private const string MaxHistoryTimeStampQuery = "MAX(HistoryTimeStamp) AS MaxTimeStamp";

        /// <summary>
        /// The name of the column that contains the maximum history timestamp.
        /// It is used in the GroupBy and OrderBy clauses.
        /// </summary>
        private const string MaxTimeStampColumn = "MaxTimeStamp";

        /// <summary>
        /// A database connection object
        /// </summary>
        private readonly IDatabase database;
        /// <summary>
        /// Used twice per query: AddUserIdCondition on the builder before any further clauses are
        /// chained, and AddUserIdParameter on the command before it runs.
        /// </summary>
        private readonly ISqliteUserQueryHelper sqliteUserQueryHelper;
        private readonly List<string> columns = new List<string> { "HistoryTitle", "HistoryURL", "HistoryTimeStamp", "UserId" };
        private readonly List<string> parameters = new List<string> { Title, Url, Timestamp, UserIdParam };
       
        /// <summary>
        /// Initializes a new instance of the <see cref="HistoryProvider"/> class
        /// </summary>
        /// <param name="database">The databse connection object</param>
        /// <exception cref="ArgumentNullException">Thrown when input parameter is null</exception>
        public HistoryProvider(IDatabase database, ISqliteUserQueryHelper sqliteUserQueryHelper)
        {
            // A null dependency fails here, at construction, instead of on the first query.
            this.database = database ?? throw new ArgumentNullException(nameof(database));
            this.sqliteUserQueryHelper = sqliteUserQueryHelper ?? throw new ArgumentNullException(nameof(sqliteUserQueryHelper));
        }

        /// <inheritdoc />
        public long AddHistory(HistoryModel historyModel)
        {
            if (historyModel == null)
            {
                throw new ArgumentNullException(nameof(historyModel));
            }

            var recordCount = (long)0;
            // Produces an INSERT with the four columns and placeholders from the paired lists; no
            // user condition is needed because UserId is a stored value.
            string insertQuery = new SqliteQueryBuilder()
                                .InsertInto("History")
                                .Columns(columns.ToArray())
                                .Values(parameters.ToArray())
                                .Build();

            using (SqliteConnection sqlConnection = this.database.Connection)
            {
                sqlConnection.Open();
                using (SqliteCommand command = new SqliteCommand(insertQuery, sqlConnection))
                {
                    command.Parameters.AddWithValue(Title, historyModel.Title);
                    command.Parameters.AddWithValue(Url, historyModel.Url);
                    command.Parameters.AddWithValue(Timestamp, historyModel.Timestamp);
                    sqliteUserQueryHelper.AddUserIdParameter(command);
                    // ExecuteNonQuery gives the number of rows affected, so a successful insert
                    // returns 1 and not the new row's HistoryId.
                    recordCount = command.ExecuteNonQuery();
                }
            }
            return recordCount;
        }

        /// <inheritdoc />
		public long DeleteHistory(int id)
        {
            // Zero and negative ids are rejected before a connection is opened.
            if (id <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(id));
            }

            var builder = new SqliteQueryBuilder().DeleteFrom("History");
            // The user condition goes first so that And appends the id test to it, so a row is
            // removed only when both the user condition and HistoryId match.
            sqliteUserQueryHelper.AddUserIdCondition(builder);
            string deleteQuery = builder.And("HistoryId = @Id").Build();

            using (SqliteConnection sqlConnection = this.database.Connection)
            {
                sqlConnection.Open();
                using (SqliteCommand command = new SqliteCommand(deleteQuery, sqlConnection))
                {
                    command.Parameters.AddWithValue(Id, id);
                    sqliteUserQueryHelper.AddUserIdParameter(command);
                    // Returns 0 when no row in the user scope has this id.
                    return command.ExecuteNonQuery();
                }
            }
        }

        /// <inheritdoc />
        public HistoryModel GetTodayHistory(string url)
        {
            // Null and empty URLs are rejected; whitespace passes and is matched as typed.
            if (string.IsNullOrEmpty(url))
            {
                throw new ArgumentException(nameof(url));
            }

            var builder = new SqliteQueryBuilder().Select("HistoryId", "HistoryTitle", HistoryURL, "HistoryTimeStamp", "UserId").From("History");
            sqliteUserQueryHelper.AddUserIdCondition(builder);
            // DATE() on both sides compares calendar days only. @Today is DateTime.UtcNow.Date, so
            // "today" means the current UTC day: a visit stored at 23:50 and one at 00:10 the next
            // UTC day fall on different dates.
            var select = builder.And().EqualTo(HistoryURL, Url).And("DATE(HistoryTimeStamp) = DATE(@Today)").Build();
            using (SqliteConnection sqlConnection = this.database.Connection)
            {
                sqlConnection.Open();
                using (SqliteCommand command = new SqliteCommand(select, sqlConnection))
                {
                    command.Parameters.AddWithValue(Url, url);
                    command.Parameters.AddWithValue(Today, DateTime.UtcNow.Date);
                    sqliteUserQueryHelper.AddUserIdParameter(command);

                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        // Only the first row is read. With no ORDER BY, SQLite decides which of
                        // several same-day rows for this URL is returned.
                        if (reader.Read())
                        {
                            // A NULL HistoryTimeStamp becomes DateTime.MinValue instead of
                            // throwing in Convert.ToDateTime.
                            return new HistoryModel
                            {
                                Id = Convert.ToInt32(reader["HistoryId"]),
                                Url = reader[HistoryURL].ToString(),
                                Title = reader["HistoryTitle"].ToString(),
                                Timestamp = reader["HistoryTimeStamp"] == DBNull.Value
                                    ? DateTime.MinValue
                                    : Convert.ToDateTime(reader["HistoryTimeStamp"]),
                                UserId = (long)reader["UserId"]
                            };
                        }
                    }
                }
            }

            // Null means no row for this URL on the current UTC day within the user scope.
            return null;
        }

        /// <inheritdoc />
        public bool IsHistoryExists(string url, DateTime date)
        {
            if (string.IsNullOrEmpty(url))
            {
                throw new ArgumentException(nameof(url));
            }

            // default(DateTime) is DateTime.MinValue, which counts as no date given.
            if (date == default(DateTime))
            {
                throw new ArgumentException("Invalid date provided.");
            }

            var builder = new SqliteQueryBuilder().SelectCount().From("History");
            sqliteUserQueryHelper.AddUserIdCondition(builder);
            // Same day-only comparison as GetTodayHistory, but against the caller's date, so any
            // time of day in date matches the whole day.
            var select = builder.And().EqualTo(HistoryURL, Url).And("DATE(HistoryTimeStamp) = DATE(@Timestamp)").Build();

            using (SqliteConnection sqlConnection = this.database.Connection)
            {
                sqlConnection.Open();
                using (SqliteCommand command = new SqliteCommand(select, sqlConnection))
                {
                    command.Parameters.AddWithValue(Url, url);
                    command.Parameters.AddWithValue(Timestamp, date);
                    sqliteUserQueryHelper.AddUserIdParameter(command);

                    // COUNT(*) comes back as an integer scalar. Any count of 1 or more, including
                    // duplicate visits on the same day, gives true.
                    return Convert.ToInt32(command.ExecuteScalar()) > 0;
                }
            }
        }

        /// <inheritdoc />
        public long UpdateHistory(HistoryModel historyModel)
        {
            if (historyModel == null)
            {
                throw new ArgumentNullException(nameof(historyModel));
            }

            var recordCount = (long)0;
            // Written as plain SQL rather than through the builder. Only the parameter names are
            // interpolated, and the values are bound below. The row is selected by HistoryId
            // alone, with no user condition or user parameter.
            string updateQuery = $"UPDATE History SET HistoryTitle = {Title}, HistoryURL = {Url}, HistoryTimeStamp = {Timestamp} WHERE HistoryId = {Id}";

            using (SqliteConnection sqlConnection = this.database.Connection)
            {
                sqlConnection.Open();
                using (SqliteCommand command = new SqliteCommand(updateQuery, sqlConnection))
                {
                    command.Parameters.AddWithValue(Title, historyModel.Title);
                    command.Parameters.AddWithValue(Url, historyModel.Url);
                    command.Parameters.AddWithValue(Timestamp, historyModel.Timestamp);
                    command.Parameters.AddWithValue(Id, historyModel.Id);
                    // Returns 0 when no row has historyModel.Id; all four columns are overwritten
                    // from the model otherwise.
                    recordCount = command.ExecuteNonQuery();
                }
            }

            return recordCount;
        }

        /// <inheritdoc />
        public ObservableCollection<HistoryModel> GetFilteredHistory(string historyUrlSubstring, int maxResultCount)
        {
            // Trimming keeps leading or trailing spaces out of the LIKE pattern built below.
            historyUrlSubstring = historyUrlSubstring.Trim();
            var builder = new SqliteQueryBuilder()
                .Select("HistoryId", "HistoryTitle", HistoryURL, "HistoryTimeStamp", "UserId", MaxHistoryTimeStampQuery)
                .From("History");
            sqliteUserQueryHelper.AddUserIdCondition(builder);
            // Grouping by HistoryURL gives one row per distinct URL, ordered by its latest visit.
            // SQLite takes the bare columns of a query with a single MAX() aggregate from the row
            // holding that maximum, so the id, title and timestamp belong to the most recent
            // visit.
            var query = builder.And().Like(HistoryURL, HistoryUrlPattern)
                .GroupBy(HistoryURL)
                .OrderByDescending(MaxTimeStampColumn)
                .Limit(Limit).Build();

            ObservableCollection<HistoryModel> likeUrls = new ObservableCollection<HistoryModel>();
            using (SqliteConnection sqlConnection = this.database.Connection)
            {
                using (SqliteCommand command = new SqliteCommand(query, sqlConnection))
                {
                    sqlConnection.Open();
                    // Wrapping in % matches the text anywhere in the URL: "news" becomes "%news%".
                    // SQLite LIKE ignores ASCII case by default. An empty substring gives "%%",
                    // which matches every URL.
                    string historyUrlPatten = $"%{historyUrlSubstring}%";
                    command.Parameters.AddWithValue(HistoryUrlPattern, historyUrlPatten);
                    // Caps the number of distinct URLs returned, not the number of visits.
                    command.Parameters.AddWithValue(Limit, maxResultCount);
                    sqliteUserQueryHelper.AddUserIdParameter(command);
                    using (var reader = command.ExecuteReader())
                    {
                        // Ordinals are looked up once per reader and reused for every row.
                        var ordinal = GetFieldOrdinal(reader);
                        while (reader.Read())
                        {
                            likeUrls.Add(GetHistoryModelFromReader(reader, ordinal));
                        }
                    }
                    return likeUrls;
                }
            }
        }

        /// <summary>
        /// Deletes every history row that matches the user condition and returns how many were
        /// removed, 0 if there were none.
        /// </summary>
        public int ClearHistory()
        {
            var builder = new SqliteQueryBuilder().DeleteFrom("History");
            sqliteUserQueryHelper.AddUserIdCondition(builder);
            string deleteQuery = builder.Build();

            using (SqliteConnection sqlConnection = this.database.Connection)
            {
                sqlConnection.Open();
                using (var command = new SqliteCommand(deleteQuery, sqlConnection))
                {
                    sqliteUserQueryHelper.AddUserIdParameter(command);
                    return command.ExecuteNonQuery();
                }
            }
        }

        public async Task<IList<HistoryModel>> GetPaginated(string searchTerm, int count, int page = 0)
        {
            // Null, empty and whitespace-only terms are rejected before trimming, so the trimmed
            // term is never empty.
            if (string.IsNullOrWhiteSpace(searchTerm))
            {
                throw new ArgumentException(nameof(searchTerm));
            }
            searchTerm = searchTerm.Trim();
            if (count <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(count));
            }

            // The same pattern is bound once and used for both the URL and the title comparison.
            var searchQuery = '%' + searchTerm + '%';
            var builder = new SqliteQueryBuilder()
                .Select("HistoryId", HistoryURL, "HistoryTitle", "HistoryTimeStamp", "UserId")
                .From("History");
            sqliteUserQueryHelper.AddUserIdCondition(builder);
            // The brackets keep the OR inside the user filter. AND binds tighter than OR, so
            // without them "user AND url LIKE OR title LIKE" would also match title hits from
            // outside the user scope.
            var query = builder.And().OpenBracket()
                              .Like(HistoryURL, SearchTerm)
                              .Or()
                              .Like("HistoryTitle", SearchTerm)
                          .CloseBracket()
                          .OrderByDescending("HistoryTimeStamp")
                          .Limit(Limit)
                          .Offset(Offset).Build();

            using (SqliteConnection sqlConnection = this.database.Connection)
            {
                using (SqliteCommand command = new SqliteCommand(query, sqlConnection))
                {
                    sqlConnection.Open();
                    sqliteUserQueryHelper.AddUserIdParameter(command);
                    // page is zero-based: count 20 and page 2 give OFFSET 40, which returns rows
                    // 41 to 60 in newest-first order.
                    command.Parameters.AddWithValue(Offset, page * count);
                    command.Parameters.AddWithValue(Limit, count);
                    command.Parameters.AddWithValue(SearchTerm, searchQuery);
                    return await ReadHistoryModelsAsync(command, query);
                }
            }
        }

        public async Task<IList<HistoryModel>> GetPaginated(int count, int page = 0)
        {
            if (count <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(count));
            }

            var builder = new SqliteQueryBuilder()
                .Select("HistoryId", HistoryURL, "HistoryTitle", "HistoryTimeStamp", "UserId")
                .From("History");
            sqliteUserQueryHelper.AddUserIdCondition(builder);
            // No search filter here, only the user condition, newest visits first, one page of
            // count rows.
            var query = builder.OrderByDescending("HistoryTimeStamp")
                              .Limit(Limit)
                              .Offset(Offset).Build();

            using (var sqlConnection = this.database.Connection)
            {
                using (var command = new SqliteCommand(query, sqlConnection))
                {
                    sqlConnection.Open();
                    sqliteUserQueryHelper.AddUserIdParameter(command);
                    command.Parameters.AddWithValue(Offset, page * count);
                    command.Parameters.AddWithValue(Limit, count);
                    return await ReadHistoryModelsAsync(command, query);
                }
            }
        }

        /// <summary>
        /// Reads the rows asynchronously into a list and maps each one through the shared ordinal
        /// cache.
        /// </summary>
        private static async Task<List<HistoryModel>> ReadHistoryModelsAsync(SqliteCommand command, string query)
        {
            var histories = new List<HistoryModel>();
            using (SqliteDataReader reader = await command.ExecuteReaderAsync())
            {
                // Cache column ordinals after reader is opened to avoid repeated lookups
                HistoryReaderOrdinalKeys ordinal = GetFieldOrdinal(reader);
                while (await reader.ReadAsync())
                {
                    histories.Add(GetHistoryModelFromReader(reader, ordinal));
                }
            }
            return histories;
        }

        /// <summary>
        /// Holds the column positions from GetFieldOrdinal, so that each row is read by index
        /// instead of by a name lookup.
        /// </summary>
        private class HistoryReaderOrdinalKeys
        {
            public int HistoryId { get; set; }

            public int HistoryUrl { get; set; }

            public int HistoryTitle { get; set; }

            public int HistoryTimeStamp { get; set; }

            public long UserId { get; set; }
        }

        /// <summary>
        /// Maps one row by cached ordinal. Url and Title go through GetValue and ToString, while
        /// Timestamp and Id use typed getters.
        /// </summary>
        private static HistoryModel GetHistoryModelFromReader(IDataReader reader, HistoryReaderOrdinalKeys ordinal)
        {
            return new HistoryModel
            {
                Url = reader.GetValue(ordinal.HistoryUrl)?.ToString(),
                Timestamp = reader.GetDateTime(ordinal.HistoryTimeStamp),
                Id = reader.GetInt32(ordinal.HistoryId),
                Title = reader.GetValue(ordinal.HistoryTitle)?.ToString(),
                UserId = (long)reader.GetValue((int)ordinal.UserId)
            };
        }
        /// <summary>
        /// Resolves positions by column name, so every SELECT that feeds a reader here must include
        /// these five columns, with the URL column named exactly as the HistoryURL constant.
        /// </summary>
        private static HistoryReaderOrdinalKeys GetFieldOrdinal(IDataReader reader)
        {
            return new HistoryReaderOrdinalKeys
            {
                HistoryUrl = reader.GetOrdinal(HistoryURL),
                HistoryId = reader.GetOrdinal("HistoryId"),
                HistoryTimeStamp = reader.GetOrdinal("HistoryTimeStamp"),
                HistoryTitle = reader.GetOrdinal("HistoryTitle"),
                UserId = reader.GetOrdinal("UserId"),
            };
        }
    }
}
