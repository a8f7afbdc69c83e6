/*
 * Stores, reads and edits a user's bookmarks in a SQLite table named Bookmark. Each method builds
 * its SQL with SqliteQueryBuilder, opens a new connection from the database, binds named
 * parameters and runs one command. Every statement that gets AddUserIdCondition on its builder
 * also gets AddUserIdParameter on its command, so the user scoping in the text always has a value
 * bound. Reads that return whole rows share CreateOrdinalMap and MapToBookmark, which find column
 * positions once per reader and then build one BookmarkModel per row. EditBookmark chains
 * IsAlreadyInBookmark, DeleteBookmarkOfType and UpdateBookmark.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Providers;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Services;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Utils;
using Dratavo.SurfBrowser.WindowsModern.Model;
using static Dratavo.SurfBrowser.WindowsModern.Implementation.Utils.SqliteQueryBuilder;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.DataProviders
{
    /// <see cref="IBookmarkProvider" />
    internal sealed class BookmarkProvider : IBookmarkProvider
    {
        private readonly IDatabase _database;
        private readonly ISqliteUserQueryHelper _sqliteUserQueryHelper;
        private readonly List<string> columns = new List<string>() { "BookmarkTitle", "BookmarkUrl", "BookmarkType", "BookmarkTimeStamp", "BookmarkFavIcon", "UserId" };
        private readonly List<string> values = new List<string>() { "@Title", "@Url", "@BookmarkType", "@Timestamp", "@FavIcon", "@UserId" };

        public BookmarkProvider(IDatabase database, ISqliteUserQueryHelper sqliteUserQueryHelper)
        {
            _database = database ?? throw new ArgumentNullException(nameof(database));
            _sqliteUserQueryHelper = sqliteUserQueryHelper ?? throw new ArgumentNullException(nameof(sqliteUserQueryHelper));
        }

        /// <see cref="IBookmarkProvider" />
        public long AddBookmark(BookmarkModel bookmarkModel)
        {
            var rowAffected = 0L;
            if (bookmarkModel == null)
            {
                throw new ArgumentNullException(nameof(bookmarkModel));
            }

            // The insert text is rebuilt on each call from the two lists above.
            var insertBookmark = new SqliteQueryBuilder().InsertInto("Bookmark").Columns(columns.ToArray()).Values(values.ToArray()).Build();

            // Each operation takes the database's Connection and disposes it when the using block
            // ends, so no connection outlives a call.
            using (var sqlConnection = _database.Connection)
            {
                sqlConnection.Open();
                using (var command = new SqliteCommand(insertBookmark, sqlConnection))
                {
                    command.Parameters.AddWithValue("@Title", bookmarkModel.Title);
                    command.Parameters.AddWithValue("@Url", bookmarkModel.Url);
                    command.Parameters.AddWithValue("@BookmarkType", bookmarkModel.BookmarkType);
                    command.Parameters.AddWithValue("@Timestamp", bookmarkModel.Timestamp);
                    command.Parameters.AddWithValue("@FavIcon", bookmarkModel.FavIcon);
                    _sqliteUserQueryHelper.AddUserIdParameter(command);
                    // For a single-row insert this is the number of rows written, 1 on success,
                    // widened to long for the return.
                    rowAffected = command.ExecuteNonQuery();
                }
            }

            return rowAffected;
        }

        /// <see cref="IBookmarkProvider" />
        public long DeleteBookmark(int bookmarkId)
        {
            // Ids start at 1, so zero or negative ids are rejected before any database work.
            if (bookmarkId <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(bookmarkId));
            }

            var queryBuilder = new SqliteQueryBuilder()
                .DeleteFrom("Bookmark");

            _sqliteUserQueryHelper.AddUserIdCondition(queryBuilder, "UserId");

            var deleteBookmark = queryBuilder
                .And()
                .EqualTo("BookmarkId", "@BookmarkId")
                .Build();

            using (var sqlConnection = _database.Connection)
            {
                sqlConnection.Open();
                using (var command = new SqliteCommand(deleteBookmark, sqlConnection))
                {
                    command.Parameters.AddWithValue("@BookmarkId", bookmarkId);
                    _sqliteUserQueryHelper.AddUserIdParameter(command);
                    // Returns the number of rows deleted: 0 when this user has no bookmark with
                    // that id.
                    return command.ExecuteNonQuery();
                }
            }
        }

        /// <see cref="IBookmarkProvider" />
        public long DeleteBookmark(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                throw new ArgumentException(nameof(url));
            }

            var queryBuilder = new SqliteQueryBuilder()
                .DeleteFrom("Bookmark");

            _sqliteUserQueryHelper.AddUserIdCondition(queryBuilder, "UserId");

            var deleteBookmark = queryBuilder
                .And()
                .EqualTo("BookmarkUrl", "@BookmarkUrl")
                .Build();

            using (var sqlConnection = _database.Connection)
            {
                sqlConnection.Open();
                using (var command = new SqliteCommand(deleteBookmark, sqlConnection))
                {
                    // The URL is compared for equality and the type is not checked, so every
                    // bookmark of this user with that URL is removed, whatever its type.
                    // DeleteBookmarkOfType is the narrower form.
                    command.Parameters.AddWithValue("@BookmarkUrl", url);
                    _sqliteUserQueryHelper.AddUserIdParameter(command);
                    return command.ExecuteNonQuery();
                }
            }
        }

        /// <see cref="IBookmarkProvider" />
        public BookmarkModel GetBookmark(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                throw new ArgumentException(nameof(url));
            }

            // UserId is not selected and the columns are read by name below, so the returned
            // model's UserId keeps its default value.
            var selectedColumns = new[] { "BookmarkId", "BookmarkFavIcon", "BookmarkTitle", "BookmarkUrl", "BookmarkType", "BookmarkTimeStamp" };

            var queryBuilder = new SqliteQueryBuilder()
                .Select(selectedColumns)
                .From("Bookmark");

            _sqliteUserQueryHelper.AddUserIdCondition(queryBuilder, "UserId");

            var getBookmarkByUrl = queryBuilder.And()
                .EqualTo("BookmarkUrl", "@Url").Build();

            // When no row matches, a new BookmarkModel with default fields is returned rather than
            // null.
            var resultBookmark = new BookmarkModel();
            using (var sqlConnection = _database.Connection)
            {
                sqlConnection.Open();
                using (var command = new SqliteCommand(getBookmarkByUrl, sqlConnection))
                {
                    command.Parameters.AddWithValue("@Url", url);
                    _sqliteUserQueryHelper.AddUserIdParameter(command);
                    using (var reader = command.ExecuteReader())
                    {
                        // Only the first matching row is read; any further rows with the same URL
                        // are ignored.
                        if (reader.Read())
                        {
                            resultBookmark.BookmarkId = Convert.ToInt32(reader["BookmarkId"]);
                            resultBookmark.FavIcon = reader["BookmarkFavIcon"].ToString();
                            resultBookmark.Url = reader["BookmarkUrl"].ToString();
                            resultBookmark.Title = reader["BookmarkTitle"].ToString();
                            resultBookmark.Timestamp = reader["BookmarkTimeStamp"].ToString();
                            resultBookmark.BookmarkType = Convert.ToInt32(reader["BookmarkType"]);
                        }
                    }
                    return resultBookmark;
                }
            }
        }

        /// <see cref="IBookmarkProvider" />
        public BookmarkModel GetBookmarkById(int bookmarkId)
        {
            if (bookmarkId <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(bookmarkId));
            }

            // UserId is selected here because MapToBookmark reads it through the ordinal map, and
            // GetOrdinal fails for a column that is not in the result.
            var selectedColumns = new[] { "BookmarkId", "BookmarkFavIcon", "BookmarkTitle", "BookmarkUrl", "BookmarkType", "BookmarkTimeStamp", "UserId" };

            var queryBuilder = new SqliteQueryBuilder()
                .Select(selectedColumns)
                .From("Bookmark");

            _sqliteUserQueryHelper.AddUserIdCondition(queryBuilder, "UserId");

            var getBookmarkById = queryBuilder.And()
                .EqualTo("BookmarkId", "@BookmarkId").Build();

            var resultBookmark = new BookmarkModel();
            using (var sqlConnection = _database.Connection)
            {
                sqlConnection.Open();
                using (var command = new SqliteCommand(getBookmarkById, sqlConnection))
                {
                    command.Parameters.AddWithValue("@BookmarkId", bookmarkId);
                    _sqliteUserQueryHelper.AddUserIdParameter(command);
                    using (var reader = command.ExecuteReader())
                    {
                        // Column positions come from the result's schema, so they can be resolved
                        // before the first Read.
                        var ordinalMap = CreateOrdinalMap(reader);

                        if (reader.Read())
                        {
                            resultBookmark = MapToBookmark(reader, ordinalMap);
                        }
                    }
                    return resultBookmark;
                }
            }
        }

        /// <see cref="IBookmarkProvider" />
        public void EditBookmark(BookmarkModel bookmarkModel, string previousUrl, string bookmarkUrl, string title)
        {
            // The passed model is changed in place, so the caller sees the new time, URL and
            // title. The time is a Windows file time, a count of 100-nanosecond ticks, stored as
            // decimal digits.
            bookmarkModel.Timestamp = DateTime.Now.ToFileTime().ToString();
            bookmarkModel.Url = bookmarkUrl;
            bookmarkModel.Title = title;
            // A different bookmark of the same type already holding the new URL is removed first,
            // so the URL stays unique per type. Only rows of the same type with that URL are
            // deleted. previousUrl must not be null.
            if (IsAlreadyInBookmark(bookmarkUrl, bookmarkModel.BookmarkType) && !previousUrl.Equals(bookmarkUrl))
            {
                DeleteBookmarkOfType(bookmarkUrl, bookmarkModel.BookmarkType);
            }

            // The row is located by the model's BookmarkId, so the model must carry the id of the
            // stored bookmark.
            UpdateBookmark(bookmarkModel);
        }

        /// <summary>
        /// Deletes only rows of this user that match both the URL and the type.
        /// </summary>
        private long DeleteBookmarkOfType(string url, int bookmarkType)
        {
            var queryBuilder = new SqliteQueryBuilder()
                .DeleteFrom("Bookmark");

            _sqliteUserQueryHelper.AddUserIdCondition(queryBuilder, "UserId");

            var deleteBookmark = queryBuilder
                .And()
                .EqualTo("BookmarkUrl", "@BookmarkUrl")
                    .And()
                    .EqualTo("BookmarkType", "@BookmarkType")
                .Build();

            using (var sqlConnection = _database.Connection)
            {
                sqlConnection.Open();
                using (var command = new SqliteCommand(deleteBookmark, sqlConnection))
                {
                    command.Parameters.AddWithValue("@BookmarkUrl", url);
                    command.Parameters.AddWithValue("@BookmarkType", bookmarkType);
                    _sqliteUserQueryHelper.AddUserIdParameter(command);
                    return command.ExecuteNonQuery();
                }
            }
        }

        /// <see cref="IBookmarkProvider" />
        public bool IsAlreadyInBookmark(string url, int bookmarkType)
        {
            // A null or empty URL returns false without a query; a whitespace-only URL is still
            // queried.
            if (url != null && !url.Equals(string.Empty))
            {
                var queryBuilder = new SqliteQueryBuilder()
                    .SelectCount()
                    .From("Bookmark");

                _sqliteUserQueryHelper.AddUserIdCondition(queryBuilder, "UserId");

                var isAlreadyInBookmark = queryBuilder
                    .And()
                    .EqualTo("BookmarkUrl", "@Url")
                        .And()
                        .EqualTo("BookmarkType", "@BookmarkType")
                    .Build();

                using (var sqlConnection = _database.Connection)
                {
                    sqlConnection.Open();
                    using (var command = new SqliteCommand(isAlreadyInBookmark, sqlConnection))
                    {
                        command.Parameters.AddWithValue("@Url", url);
                        command.Parameters.AddWithValue("@BookmarkType", bookmarkType);
                        _sqliteUserQueryHelper.AddUserIdParameter(command);
                        // COUNT returns a number of rows: 0 gives false, and any positive count,
                        // for example 2 for duplicate rows, gives true.
                        return Convert.ToInt32(command.ExecuteScalar()) > 0;
                    }
                }
            }
            return false;
        }

        /// <see cref="IBookmarkProvider" />
        public long UpdateBookmark(BookmarkModel bookmarkModel)
        {
            if (bookmarkModel == null)
            {
                throw new ArgumentNullException(nameof(bookmarkModel));
            }

            var rowAffected = 0L;
            // Sets title, URL, type and timestamp; the favicon column is left as it is, and
            // UpdateBookmarkedFavIcon changes only that column.
            var queryBuilder = new SqliteQueryBuilder()
                .Update("Bookmark")
                .Set("BookmarkTitle = @NewTitle")
                .SetAnother("BookmarkUrl = @Url")
                .SetAnother("BookmarkType = @NewType")
                .SetAnother("BookmarkTimeStamp = @NewTimeStamp");

            _sqliteUserQueryHelper.AddUserIdCondition(queryBuilder, "UserId");

            var updateBookmark = queryBuilder
                .And()
                .EqualTo("BookmarkId", "@BookmarkId")
                    .And()
                    .EqualTo("BookmarkType", "@BookmarkType")
                .Build();

            using (var sqlConnection = _database.Connection)
            {
                sqlConnection.Open();
                using (var command = new SqliteCommand(updateBookmark, sqlConnection))
                {
                    command.Parameters.AddWithValue("@NewTitle", bookmarkModel.Title);
                    command.Parameters.AddWithValue("@Url", bookmarkModel.Url);
                    command.Parameters.AddWithValue("@NewType", bookmarkModel.BookmarkType);
                    command.Parameters.AddWithValue("@NewTimeStamp", bookmarkModel.Timestamp);
                    command.Parameters.AddWithValue("@BookmarkId", bookmarkModel.BookmarkId);
                    command.Parameters.AddWithValue("@BookmarkType", 1);
                    _sqliteUserQueryHelper.AddUserIdParameter(command);
                    // Returns the number of rows updated: 0 when no row matched.
                    rowAffected = command.ExecuteNonQuery();
                }
            }

            return rowAffected;
        }

        /// <see cref="IBookmarkProvider" />
        public async Task<List<BookmarkModel>> GetAllBookMarks()
        {
            var queryBuilder = new SqliteQueryBuilder()
                .SelectAll()
                .From("Bookmark");

            _sqliteUserQueryHelper.AddUserIdCondition(queryBuilder, "UserId");

            // Rows come back in ascending BookmarkId order.
            var selectAll = queryBuilder.OrderBy("BookmarkId").Build();

            using (var sqlConnection = _database.Connection)
            {
                sqlConnection.Open();
                using (var command = new SqliteCommand(selectAll, sqlConnection))
                {
                    _sqliteUserQueryHelper.AddUserIdParameter(command);
                    // Awaited inside both using blocks, so the connection and command stay open
                    // until every row has been read.
                    return await ExecuteQueryAsync(command);
                }
            }
        }

        /// <see cref="IBookmarkProvider" />
        public long UpdateBookmarkedFavIcon(BookmarkModel bookmarkModel)
        {
            if (bookmarkModel == null)
            {
                throw new ArgumentNullException(nameof(bookmarkModel));
            }

            var rowAffected = 0L;
            // Only the favicon column is written, on this user's rows whose URL equals the model's
            // Url.
            var queryBuilder = new SqliteQueryBuilder()
                .Update("Bookmark")
                .Set("BookmarkFavIcon = @NewFavicon");

            _sqliteUserQueryHelper.AddUserIdCondition(queryBuilder, "UserId");

            var updateBookmarkedFavIcon = queryBuilder
                .And()
                .EqualTo("BookmarkUrl", "@Url")
                    .And()
                    .EqualTo("BookmarkType", "@BookmarkType")
                .Build();

            using (var sqlConnection = _database.Connection)
            {
                using (var command = new SqliteCommand(updateBookmarkedFavIcon, sqlConnection))
                {
                    sqlConnection.Open();
                    command.Parameters.AddWithValue("@NewTitle", bookmarkModel.Title);
                    command.Parameters.AddWithValue("@Url", bookmarkModel.Url);
                    command.Parameters.AddWithValue("@NewFavicon", bookmarkModel.FavIcon);
                    command.Parameters.AddWithValue("@BookmarkType", 1);
                    _sqliteUserQueryHelper.AddUserIdParameter(command);
                    rowAffected = command.ExecuteNonQuery();
                }
            }

            return rowAffected;
        }

        /// <summary>
        /// Shared by the query text and the parameter binding, so the placeholder and the bound
        /// name always agree.
        /// </summary>
        private const string UrlSubstringParameterName = "@urlSubstring";
        private const string LimitParameterName = "@limit";

        /// <see cref="IBookmarkProvider" />
        public async Task<List<BookmarkModel>> GetFilteredBookmarks(string urlSubstring, int maxResultCount)
        {
            if (string.IsNullOrWhiteSpace(urlSubstring))
            {
                // No need to execute query for empty filter string
                return new List<BookmarkModel>();
            }

            // Trimmed after the blank check, so " news " searches for "news".
            urlSubstring = urlSubstring.Trim();

            // Wrap the search string with SQLite wild card character '%'
            var urlSubstringWildCard = $"%{urlSubstring}%";

            // Example: "news" becomes the pattern %news%, which matches any URL containing news;
            // SQLite's LIKE ignores ASCII case, and a % or _ typed by the user acts as a wildcard
            // too.
            var queryBuilder = new SqliteQueryBuilder()
                .SelectAll()
                .From("Bookmark");

            _sqliteUserQueryHelper.AddUserIdCondition(queryBuilder, "UserId");

            // Newest bookmarks come first by descending id, and at most maxResultCount rows are
            // returned. In SQLite a LIMIT of 0 returns none and a negative LIMIT returns all.
            var selectFilteredList = queryBuilder
                .And().OpenBracket()
                .Like("BookmarkUrl", UrlSubstringParameterName)
                .CloseBracket()
                .OrderByDescending("BookmarkId")
                .Limit(LimitParameterName)
                .Build();

            using (var sqlConnection = _database.Connection)
            {
                using (var command = new SqliteCommand(selectFilteredList, sqlConnection))
                {
                    sqlConnection.Open();
                    command.Parameters.AddWithValue(UrlSubstringParameterName, urlSubstringWildCard);
                    command.Parameters.AddWithValue(LimitParameterName, maxResultCount);
                    _sqliteUserQueryHelper.AddUserIdParameter(command);
                    return await ExecuteQueryAsync(command);
                }
            }
        }

        /// <see cref="IBookmarkProvider" />
        public async Task<List<BookmarkModel>> FilterBookmarkByTitleAndUrl(string urlSubstring)
        {
            // urlSubstring must not be null, since Trim is called on it directly. An empty or
            // blank string becomes the pattern %%, which matches every non-null URL, so all of
            // this user's bookmarks are returned.
            urlSubstring = urlSubstring.Trim();

            // Wrap the search string with SQLite wild card character '%'
            var urlSubstringWildCard = $"%{urlSubstring}%";

            var queryBuilder = new SqliteQueryBuilder()
                .SelectAll()
                .From("Bookmark");

            _sqliteUserQueryHelper.AddUserIdCondition(queryBuilder, "UserId");

            // The brackets keep the OR between URL and title together. Without them AND would bind
            // first, and a title match would come back without the user condition being applied.
            var selectFilteredList = queryBuilder
                .And().OpenBracket()
                .Like("BookmarkUrl", UrlSubstringParameterName)
                .Or().Like("BookmarkTitle", UrlSubstringParameterName)
                .CloseBracket()
                .OrderBy("BookmarkId").Build();

            using (var sqlConnection = _database.Connection)
            {
                using (var command = new SqliteCommand(selectFilteredList, sqlConnection))
                {
                    sqlConnection.Open();
                    command.Parameters.AddWithValue(UrlSubstringParameterName, urlSubstringWildCard);
                    _sqliteUserQueryHelper.AddUserIdParameter(command);
                    return await ExecuteQueryAsync(command);
                }
            }
        }

        /// <summary>
        /// Used by every list query: it opens the reader asynchronously, resolves column positions
        /// once, then maps each row in order.
        /// </summary>
        private static async Task<List<BookmarkModel>> ExecuteQueryAsync(SqliteCommand command)
        {
            var result = new List<BookmarkModel>();
            using (var reader = await command.ExecuteReaderAsync())
            {
                var ordinalMap = CreateOrdinalMap(reader);
                while (reader.Read())
                {
                    result.Add(MapToBookmark(reader, ordinalMap));
                }
            }
            return result;
        }

        /// <summary>
        /// Text columns go through GetValue and ToString; a SQL NULL comes back as DBNull, whose
        /// ToString is an empty string. Id and type are read with GetInt32, so they must be
        /// non-null integers. UserId is unboxed as long, which an integer SQLite column provides.
        /// Its ordinal is cast back to int because the map stores it as long.
        /// </summary>
        private static BookmarkModel MapToBookmark(IDataReader reader, BookmarkOrdinalMap map)
        {
            return new BookmarkModel
            {
                Url = reader.GetValue(map.BookmarkUrl)?.ToString(),
                Timestamp = reader.GetValue(map.BookmarkTimeStamp)?.ToString(),
                BookmarkId = reader.GetInt32(map.BookmarkId),
                BookmarkType = reader.GetInt32(map.BookmarkType),
                FavIcon = reader.GetValue(map.BookmarkFavIcon)?.ToString(),
                Title = reader.GetValue(map.BookmarkTitle)?.ToString(),
                UserId = (long)reader.GetValue((int)map.UserId)
            };
        }

        /// <summary>
        /// Every column named here must appear in the reader's result. The SelectAll queries and
        /// GetBookmarkById's column list include all of them.
        /// </summary>
        private static BookmarkOrdinalMap CreateOrdinalMap(IDataReader reader)
        {
            return new BookmarkOrdinalMap
            {
                BookmarkUrl = reader.GetOrdinal("BookmarkUrl"),
                BookmarkFavIcon = reader.GetOrdinal("BookmarkFavIcon"),
                BookmarkId = reader.GetOrdinal("BookmarkId"),
                BookmarkType = reader.GetOrdinal("BookmarkType"),
                BookmarkTimeStamp = reader.GetOrdinal("BookmarkTimeStamp"),
                BookmarkTitle = reader.GetOrdinal("BookmarkTitle"),
                UserId = reader.GetOrdinal("UserId")
            };
        }

        /// <summary>
        /// Column positions of one result set, filled by CreateOrdinalMap and read by MapToBookmark
        /// for each row.
        /// </summary>
        private class BookmarkOrdinalMap
        {
            public int BookmarkId { get; set; }
            public int BookmarkUrl { get; set; }
            public int BookmarkTitle { get; set; }
            public int BookmarkTimeStamp { get; set; }
            public int BookmarkType { get; set; }
            public int BookmarkFavIcon { get; set; }
            public long UserId { get; set; }
        }
    }
}
