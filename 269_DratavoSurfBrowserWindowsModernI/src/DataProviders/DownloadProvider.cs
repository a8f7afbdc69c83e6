/*
 * Stores and reads download records in the SQLite table DownloadContent, scoped to a user through
 * the injected query helper. Each public method follows the same path: build SQL text with
 * SqliteQueryBuilder, add the user condition, open a connection, bind named parameters, execute,
 * and return a row count, a new id or mapped models. The named-parameter constants are shared by
 * query text and binding, so a placeholder and its value always use the same string. Read methods
 * resolve column ordinals once per reader with GetColumnIndexes and then map every row through
 * MapDownloadModel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Providers;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Services;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Utils;
using Dratavo.SurfBrowser.WindowsModern.Model;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.DataProviders
{
    /// <summary>
    /// <see cref="IDownloadProvider"/>
    /// </summary>
    internal sealed class DownloadProvider : IDownloadProvider
    {
        private readonly IDatabase database;

        private readonly ISqliteUserQueryHelper sqliteUserQueryHelper;

        #region constants

        /// <summary>
        /// Placeholders for the paged search in GetPaginated; they are bound only there.
        /// </summary>
        private const string Limit = "@limit";

        private const string Offset = "@offset";

        private const string SearchTerm = "@searchTerm";

        private const string FileName = "@FileName";

        private const string Url = "@Url";

        private const string FileSize = "@FileSize";

        private const string ContentPath = "@ContentPath";

        private const string Status = "@Status";

        private const string MimeType = "@MimeType";

        private const string DownloadTime = "@DownloadTime";

        private const string CurrentFileSize = "@CurrentFileSize";

        private const string CurrentDownloadPercent = "@CurrentDownloadPercent";

        private const string TimeLeft = "@TimeLeft";

        private const string InterruptReason = "@InterruptReason";

        /// <summary>
        /// Appended after the INSERT so that one command both inserts and returns the new rowid.
        /// The INSERT yields no rows, so ExecuteScalar returns the value from this SELECT.
        /// </summary>
        private const string ExecuteScalar = "; SELECT LAST_INSERT_ROWID();";

        private const string CurrentDownloadStatus = "@CurrentDownloadStatus";

        private const string DownloadStatus = "@DownloadStatus";

        /// <summary>
        /// The same constant is used both in the query and when binding, so the two stay in step.
        /// </summary>
        private const string IsDownloadChunk = "@IsDownloadChunked";

        private const string Id = "@Id";

        private const string UrlSubstring = "@urlSubstring";

        private readonly List<string> columnLists = new List<string>
                                                   {
                                                       "Filename",
                                                       "url",
                                                       "FileSize",
                                                       "contentPath",
                                                       "downloadStatus",
                                                       "Mimetype",
                                                       "downloadedTime",
                                                       "currentFileSize",
                                                       "currentDownloadPercent",
                                                       "timeLeft",
                                                       "interruptReason",
                                                       "UserId"
                                                   };

        private readonly List<string> columnValues = new List<string>
                                                     {
                                                         FileName,
                                                         Url,
                                                         FileSize,
                                                         ContentPath,
                                                         Status,
                                                         MimeType,
                                                         DownloadTime,
                                                         CurrentFileSize,
                                                         CurrentDownloadPercent,
                                                         TimeLeft,
                                                         InterruptReason,
                                                         "@UserId"
                                                     };

        #endregion

        #region constructor

        /// <summary>
        /// Both dependencies are required. A null throws at construction rather than on the first
        /// query.
        /// </summary>
        public DownloadProvider(IDatabase database, ISqliteUserQueryHelper sqliteUserQueryHelper)
        {
            this.database = database ?? throw new ArgumentNullException(nameof(database));

            this.sqliteUserQueryHelper = sqliteUserQueryHelper ?? throw new ArgumentNullException(nameof(sqliteUserQueryHelper));
        }

        #endregion

        /// <inheritdoc />
        public int AddDownload(DownloadModel downloadModel)
        {
            var actualDownloadId = 0;

            if (downloadModel == null)
            {
                throw new ArgumentNullException(nameof(downloadModel));
            }

            // The column and value arrays are copied from the shared lists on each call, so the
            // builder never holds the lists themselves.
            var queryBuilder = new SqliteQueryBuilder()
                .InsertInto("DownloadContent")
                .Columns(this.columnLists.ToArray())
                .Values(this.columnValues.ToArray());

            // Drops any trailing whitespace the builder leaves before the second statement is
            // added.
            var query = queryBuilder.Build().TrimEnd() + ExecuteScalar;

            // Each public method opens the connection it obtains and disposes it before returning,
            // so no open connection is kept between calls.
            using (var sqlConnection = this.database.Connection)
            {
                sqlConnection.Open();

                using (var sqlCmd = new SqliteCommand(query, sqlConnection))
                {
                    sqlCmd.Parameters.AddWithValue(FileName, downloadModel.FileName);
                    sqlCmd.Parameters.AddWithValue(Url, downloadModel.Url);
                    sqlCmd.Parameters.AddWithValue(FileSize, downloadModel.FileSize);
                    sqlCmd.Parameters.AddWithValue(ContentPath, downloadModel.ContentPath);
                    sqlCmd.Parameters.AddWithValue(Status, downloadModel.Status);
                    sqlCmd.Parameters.AddWithValue(MimeType, downloadModel.MimeType);
                    sqlCmd.Parameters.AddWithValue(DownloadTime, downloadModel.DownloadTime);
                    sqlCmd.Parameters.AddWithValue(CurrentFileSize, downloadModel.CurrentDownloadingFileSize);
                    sqlCmd.Parameters.AddWithValue(CurrentDownloadPercent, downloadModel.CurrentDownloadingFilePercent);
                    sqlCmd.Parameters.AddWithValue(TimeLeft, downloadModel.CurrentDownloadingFileTimeLeft);
                    sqlCmd.Parameters.AddWithValue(InterruptReason, downloadModel.InterruptReason);

                    this.sqliteUserQueryHelper.AddUserIdParameter(sqlCmd);

                    // The rowid comes back as a 64-bit integer. Convert.ToInt32 throws
                    // OverflowException if it exceeds Int32.MaxValue.
                    actualDownloadId = Convert.ToInt32(sqlCmd.ExecuteScalar());
                }
            }

            return actualDownloadId;
        }

        /// <inheritdoc />
        public int UpdateDownloadState(int id, string downloadStatus, string currentDownloadStatus)
        {
            // Null, empty or whitespace-only statuses throw ArgumentException before any
            // connection is opened.
            if (string.IsNullOrWhiteSpace(downloadStatus))
            {
                throw new ArgumentException(nameof(downloadStatus));
            }

            if (string.IsNullOrWhiteSpace(currentDownloadStatus))
            {
                throw new ArgumentException(nameof(currentDownloadStatus));
            }

            var rowsAffected = 0;

            var builder = new SqliteQueryBuilder()
                .Update("DownloadContent")
                .Set("downloadStatus = @DownloadStatus");

            // The user condition is added before the two And clauses, so all three filters apply
            // together.
            this.sqliteUserQueryHelper.AddUserIdCondition(builder, "UserId");

            var query = builder
                .And("DownloadId = @Id")
                .And("downloadStatus = @CurrentDownloadStatus")
                .Build();

            using (var sqlConnection = this.database.Connection)
            {
                sqlConnection.Open();

                using (var sqlCmd = new SqliteCommand(query, sqlConnection))
                {
                    sqlCmd.Parameters.AddWithValue(DownloadStatus, downloadStatus);
                    sqlCmd.Parameters.AddWithValue(Id, id);
                    sqlCmd.Parameters.AddWithValue(CurrentDownloadStatus, currentDownloadStatus);

                    this.sqliteUserQueryHelper.AddUserIdParameter(sqlCmd);

                    rowsAffected = sqlCmd.ExecuteNonQuery();
                }
            }

            return rowsAffected;
        }

        /// <inheritdoc />
        public int UpdateRemainingDownloadingState(int id, ulong currentFileSize, ulong currentDownloadPercent, double timeLeft, ulong totalFileSize)
        {
            // Ids of zero or below are rejected. Other values pass through even if no row matches,
            // which gives a result of 0.
            if (id <= 0)
            {
                throw new ArgumentException(nameof(id));
            }

            var rowsAffected = 0;

            var builder = new SqliteQueryBuilder()
                .Update("DownloadContent")
                .Set("currentFileSize =   @CurrentFileSize")
                .SetAnother("currentDownloadPercent =   @CurrentDownloadPercent")
                .SetAnother("timeLeft =   @TimeLeft")
                .SetAnother("FileSize =   @FileSize");

            this.sqliteUserQueryHelper.AddUserIdCondition(builder, "UserId");

            var query = builder
                .And("DownloadId = @Id")
                .Build();

            using (var sqlConnection = this.database.Connection)
            {
                sqlConnection.Open();

                using (var sqlCmd = new SqliteCommand(query, sqlConnection))
                {
                    sqlCmd.Parameters.AddWithValue(Id, id);
                    sqlCmd.Parameters.AddWithValue(CurrentFileSize, currentFileSize);
                    sqlCmd.Parameters.AddWithValue(CurrentDownloadPercent, currentDownloadPercent);
                    sqlCmd.Parameters.AddWithValue(TimeLeft, timeLeft);
                    // The unsigned sizes and percent are bound as given. MapDownloadModel parses
                    // them back through text into ulong.
                    sqlCmd.Parameters.AddWithValue(FileSize, totalFileSize);

                    this.sqliteUserQueryHelper.AddUserIdParameter(sqlCmd);

                    rowsAffected = sqlCmd.ExecuteNonQuery();
                }
            }

            return rowsAffected;
        }

        /// <inheritdoc />
        public int UpdateInterruptedReason(int id, string downloadStatus, string interruptReason)
        {
            var rowsAffected = 0;

            var builder = new SqliteQueryBuilder()
                .Update("DownloadContent")
                .Set("downloadStatus =  @DownloadStatus")
                .SetAnother("interruptReason =  @InterruptReason");

            this.sqliteUserQueryHelper.AddUserIdCondition(builder, "UserId");

            var query = builder
                .And("DownloadId = @Id")
                .Build();

            using (var sqlConnection = this.database.Connection)
            {
                sqlConnection.Open();

                using (var sqlCmd = new SqliteCommand(query, sqlConnection))
                {
                    sqlCmd.Parameters.AddWithValue(DownloadStatus, downloadStatus);
                    sqlCmd.Parameters.AddWithValue(Id, id);
                    sqlCmd.Parameters.AddWithValue(InterruptReason, interruptReason);

                    this.sqliteUserQueryHelper.AddUserIdParameter(sqlCmd);

                    rowsAffected = sqlCmd.ExecuteNonQuery();
                }
            }

            return rowsAffected;
        }

        /// <inheritdoc />
        public ICollection<DownloadModel> GetFilteredDownloads(string urlSubstring)
        {
            // A null argument throws NullReferenceException here. Surrounding spaces are removed
            // before matching.
            urlSubstring = urlSubstring.Trim();

            // Wraps the term for a substring LIKE match: "report" becomes "%report%". An empty or
            // all-space input becomes "%%", which matches every non-null contentPath. Any % or _
            // typed by the caller also acts as a wildcard, because nothing escapes them.
            var urlSearchTerm = "%" + urlSubstring + "%";

            var builder = new SqliteQueryBuilder()
                .SelectAll()
                .From("DownloadContent");

            this.sqliteUserQueryHelper.AddUserIdCondition(builder, "UserId");

            var query = builder
                .And(null)
                .Like("contentPath", UrlSubstring)
                .OrderByDescending("downloadedTime")
                .Build();

            var result = new List<DownloadModel>();

            using (var sqlConnection = this.database.Connection)
            {
                sqlConnection.Open();

                using (var sqlCmd = new SqliteCommand(query, sqlConnection))
                {
                    sqlCmd.Parameters.AddWithValue(UrlSubstring, urlSearchTerm);
                    this.sqliteUserQueryHelper.AddUserIdParameter(sqlCmd);

                    using (var reader = sqlCmd.ExecuteReader())
                    {
                        // Ordinals are looked up once, before the loop, so each row is read by
                        // position.
                        var columnIndexes = GetColumnIndexes(reader);

                        while (reader.Read())
                        {
                            result.Add(MapDownloadModel(reader, columnIndexes));
                        }
                    }
                }
            }

            return result;
        }

        /// <inheritdoc />
        public long DeleteDownloadedFile(int downloadItemId)
        {
            long result = 0;

            var builder = new SqliteQueryBuilder()
                .DeleteFrom("DownloadContent");

            this.sqliteUserQueryHelper.AddUserIdCondition(builder, "UserId");

            var query = builder
                .And(null)
                .EqualTo("DownloadId", Id)
                .Build();

            using (var sqlConnection = this.database.Connection)
            {
                sqlConnection.Open();

                using (var sqlCmd = new SqliteCommand(query, sqlConnection))
                {
                    sqlCmd.Parameters.AddWithValue(Id, downloadItemId);
                    this.sqliteUserQueryHelper.AddUserIdParameter(sqlCmd);

                    result = sqlCmd.ExecuteNonQuery();
                }
            }

            return result;
        }

        /// <inheritdoc />
        public ICollection<DownloadModel> GetAllDownloads()
        {
            var builder = new SqliteQueryBuilder()
                .SelectAll()
                .From("DownloadContent");

            this.sqliteUserQueryHelper.AddUserIdCondition(builder, "UserId");

            var query = builder
                .OrderByDescending("downloadedTime")
                .Build();

            var result = new List<DownloadModel>();

            using (var sqlConnection = this.database.Connection)
            {
                sqlConnection.Open();

                using (var sqlCmd = new SqliteCommand(query, sqlConnection))
                {
                    this.sqliteUserQueryHelper.AddUserIdParameter(sqlCmd);

                    using (var reader = sqlCmd.ExecuteReader())
                    {
                        var columnIndexes = GetColumnIndexes(reader);

                        while (reader.Read())
                        {
                            result.Add(MapDownloadModel(reader, columnIndexes));
                        }
                    }
                }
            }

            return result;
        }

        /// <inheritdoc />
        public int UpdateDownloadState(string contentPath, string downloadStatus, string currentDownloadStatus)
        {
            if (string.IsNullOrWhiteSpace(contentPath))
            {
                throw new ArgumentException(nameof(contentPath));
            }

            if (string.IsNullOrWhiteSpace(downloadStatus))
            {
                throw new ArgumentException(nameof(downloadStatus));
            }

            if (string.IsNullOrWhiteSpace(currentDownloadStatus))
            {
                throw new ArgumentException(nameof(currentDownloadStatus));
            }

            var rowsAffected = 0;
            var builder = new SqliteQueryBuilder()
                .Update("DownloadContent")
                .Set("downloadStatus = @DownloadStatus");

            this.sqliteUserQueryHelper.AddUserIdCondition(builder, "UserId");

            var query = builder
                .And("contentPath = @ContentPath")
                .And("downloadStatus = @CurrentDownloadStatus")
                .Build();

            using (var sqlConnection = this.database.Connection)
            {
                sqlConnection.Open();

                using (var sqlCmd = new SqliteCommand(query, sqlConnection))
                {
                    sqlCmd.Parameters.AddWithValue(DownloadStatus, downloadStatus);
                    sqlCmd.Parameters.AddWithValue(ContentPath, contentPath);
                    sqlCmd.Parameters.AddWithValue(CurrentDownloadStatus, currentDownloadStatus);

                    this.sqliteUserQueryHelper.AddUserIdParameter(sqlCmd);

                    rowsAffected = sqlCmd.ExecuteNonQuery();
                }
            }

            return rowsAffected;
        }

        /// <inheritdoc />
        public int UpdateIsDownloadChunk(int id, bool isDownloadChunked)
        {
            var rowsAffected = 0;

            var queryBuilder = new SqliteQueryBuilder()
                .Update("DownloadContent")
                .Set("IsDownloadChunked = " + IsDownloadChunk)
                .Where(null).EqualTo("DownloadId", Id).Build();

            using (var sqlConnection = this.database.Connection)
            {
                sqlConnection.Open();

                using (var sqlCmd = new SqliteCommand(queryBuilder, sqlConnection))
                {
                    // The bool is bound as a SQLite integer (0 or 1). MapDownloadModel reads it
                    // back with GetBoolean.
                    sqlCmd.Parameters.AddWithValue(IsDownloadChunk, isDownloadChunked);
                    sqlCmd.Parameters.AddWithValue(Id, id);

                    rowsAffected = sqlCmd.ExecuteNonQuery();
                }
            }

            return rowsAffected;
        }

        /// <inheritdoc />
        public async Task<IList<DownloadModel>> GetPaginated(string searchTerm, int count, int page = 0)
        {
            // A zero or negative page size is rejected. Page is not checked, so a negative page
            // gives a negative offset.
            if (count <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(count));
            }

            var builder = new SqliteQueryBuilder()
                .Select("*")
                .From("DownloadContent");

            this.sqliteUserQueryHelper.AddUserIdCondition(builder, "UserId");

            var searchTermInput = string.Empty;

            // A null, empty or whitespace-only term adds no filter. In that case @searchTerm never
            // appears in the query.
            if (!string.IsNullOrEmpty(searchTerm?.Trim()))
            {
                searchTerm = searchTerm.Trim();
                searchTermInput = "%" + searchTerm + "%";

                // The brackets keep the OR inside the search clause. Without them, "user AND url
                // LIKE … OR contentPath LIKE …" would let contentPath matches from any user
                // through.
                builder = builder
                    .And(null)
                    .OpenBracket()
                    .Like("url", SearchTerm)
                    .Or(null).
                    Like("contentPath", SearchTerm)
                    .CloseBracket();
            }

            builder = builder.OrderByDescending("DownloadId")
                .Limit(Limit)
                .Offset(Offset);

            var query = builder.Build();

            using (var sqlConnection = this.database.Connection)
            using (var command = new SqliteCommand(query, sqlConnection))
            {
                // The command is created before the connection opens; the connection only has to
                // be open by the time the command executes.
                sqlConnection.Open();

                command.Parameters.AddWithValue(Offset, page * count);
                command.Parameters.AddWithValue(Limit, count);

                this.sqliteUserQueryHelper.AddUserIdParameter(command);

                // The same whitespace test as above decides binding, so the parameter is added
                // exactly when the placeholder is in the query.
                if (!string.IsNullOrWhiteSpace(searchTerm))
                {
                    command.Parameters.AddWithValue(SearchTerm, searchTermInput);
                }

                // Awaited inside the using blocks, so the connection and command stay alive until
                // every row has been read.
                return await ExecuteReader(command, query);
            }
        }

        /// <summary>
        /// Reads all rows asynchronously into an ObservableCollection, returned as IList. The
        /// column ordinals are resolved once per reader.
        /// </summary>
        private static async Task<IList<DownloadModel>> ExecuteReader(SqliteCommand command, string query)
        {
            var resultList = new ObservableCollection<DownloadModel>();

            using (var reader = await command.ExecuteReaderAsync())
            {
                var columnIndexes = GetColumnIndexes(reader);

                while (await reader.ReadAsync())
                {
                    resultList.Add(MapDownloadModel(reader, columnIndexes));
                }
            }

            return resultList;
        }

        /// <summary>
        /// Holds column ordinals for one reader, so per-row mapping does not repeat name lookups.
        /// UserId is declared long but holds an ordinal, and it is cast back to int where it is
        /// used.
        /// </summary>
        private class DownloadColumnIndexes
        {
            public int DownloadId { get; set; }

            public int Url { get; set; }

            public int ContentPath { get; set; }

            public int Status { get; set; }

            public int DownloadTime { get; set; }

            public int ModifiedTime { get; set; }

            public int FileSize { get; set; }

            public int FileName { get; set; }

            public int MimeType { get; set; }

            public int InterruptReason { get; set; }

            public int CurrentDownloadingFileSize { get; set; }

            public int CurrentDownloadingFilePercent { get; set; }

            public int CurrentDownloadingFileTimeLeft { get; set; }

            public int IsDownloadChunked { get; set; }

            public long UserId { get; set; }
        }

        /// <summary>
        /// Sizes, percent and ModifiedTime are read through ToString and TryParse, so integer or
        /// text storage both work. A NULL value (DBNull gives an empty string) or unparsable text
        /// leaves them 0 or DateTime.MinValue. Text columns that are NULL come back as empty
        /// strings, not null. DownloadId, downloadedTime, timeLeft and IsDownloadChunked use typed
        /// getters, which throw on NULL. The UserId unboxing cast requires a non-null 64-bit
        /// integer value.
        /// </summary>
        private static DownloadModel MapDownloadModel(IDataReader reader, DownloadColumnIndexes columnIndexes)
        {
            ulong.TryParse(reader.GetValue(columnIndexes.CurrentDownloadingFileSize)?.ToString(), out var currentDownloadingFileSize);
            ulong.TryParse(reader.GetValue(columnIndexes.FileSize)?.ToString(), out var fileSize);
            ulong.TryParse(reader.GetValue(columnIndexes.CurrentDownloadingFilePercent)?.ToString(), out var currentDownloadingFilePercent);
            DateTime.TryParse(reader.GetValue(columnIndexes.ModifiedTime)?.ToString(), out var modifiedTime);

            return new DownloadModel
            {
                Url = reader.GetValue(columnIndexes.Url)?.ToString(),
                ModifiedTime = modifiedTime,
                Id = reader.GetInt32(columnIndexes.DownloadId),
                CurrentDownloadingFileSize = currentDownloadingFileSize,
                MimeType = reader.GetValue(columnIndexes.MimeType)?.ToString(),
                FileName = reader.GetValue(columnIndexes.FileName)?.ToString(),
                FileSize = fileSize,
                ContentPath = reader.GetValue(columnIndexes.ContentPath)?.ToString(),
                DownloadTime = reader.GetDateTime(columnIndexes.DownloadTime),
                InterruptReason = reader.GetValue(columnIndexes.InterruptReason)?.ToString(),
                CurrentDownloadingFilePercent = currentDownloadingFilePercent,
                CurrentDownloadingFileTimeLeft = reader.GetDouble(columnIndexes.CurrentDownloadingFileTimeLeft),
                Status = reader.GetValue(columnIndexes.Status)?.ToString(),
                IsDownloadChunked = reader.GetBoolean(columnIndexes.IsDownloadChunked),
                UserId = (long)reader.GetValue((int)columnIndexes.UserId)
            };
        }

        /// <summary>
        /// GetOrdinal throws if the result set lacks any of these names. Every query mapped through
        /// here must return all fifteen columns, which the SELECT * queries in this class do.
        /// </summary>
        private static DownloadColumnIndexes GetColumnIndexes(IDataReader reader)
        {
            return new DownloadColumnIndexes
            {
                DownloadId = reader.GetOrdinal("DownloadId"),
                Url = reader.GetOrdinal("url"),
                Status = reader.GetOrdinal("downloadStatus"),
                ContentPath = reader.GetOrdinal("contentPath"),
                CurrentDownloadingFilePercent = reader.GetOrdinal("currentDownloadPercent"),
                CurrentDownloadingFileSize = reader.GetOrdinal("currentFileSize"),
                CurrentDownloadingFileTimeLeft = reader.GetOrdinal("timeLeft"),
                DownloadTime = reader.GetOrdinal("downloadedTime"),
                FileName = reader.GetOrdinal("Filename"),
                FileSize = reader.GetOrdinal("FileSize"),
                InterruptReason = reader.GetOrdinal("interruptReason"),
                MimeType = reader.GetOrdinal("Mimetype"),
                ModifiedTime = reader.GetOrdinal("ModifiedTime"),
                IsDownloadChunked = reader.GetOrdinal("IsDownloadChunked"),
                UserId = reader.GetOrdinal("UserId")
            };
        }
    }
}
