using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Data.Sqlite;
using System.Data;
using Dratavo.SurfBrowser.WindowsModern.Logging;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Utils;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Providers;
using Dratavo.SurfBrowser.WindowsModern.Model;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.DataProviders
{
    /// <summary>
    /// Image cache provider to get, add and update image cache in database.
    /// </summary>
    /// <seealso cref="IImageCacheProvider" />
    internal class ImageCacheProvider : IImageCacheProvider
    {
        /// <summary>
        /// The logger used in <see cref="ImageCacheProvider"/> class.
        /// </summary>
        private const string logger = nameof(ImageCacheProvider);

        /// <summary>
        /// The image URL parameter name used in the query
        /// </summary>
        private const string QueryParameterImageUrlName = "@ImageUrl";

        /// <summary>
        /// The cached image data parameter name used in the query
        /// </summary>
        private const string QueryParameterCachedImageData = "@CachedImageData";

        /// <summary>
        /// A database connection object.
        /// </summary>
        private readonly IDatabase database;

        /// <summary>
        /// Trace logger provider.
        /// </summary>
        private readonly ITraceLogger traceLogger;

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageCacheProvider" /> class.
        /// </summary>
        /// <param name="database">The database.</param>
        /// <param name="traceLogger">Logger to use for logging informational messages</param>
        /// <exception cref="ArgumentNullException">when input parameter is null</exception>
        public ImageCacheProvider(IDatabase database, ITraceLogger traceLogger)
        {
            this.database = database ?? throw new ArgumentNullException(nameof(database));
            this.traceLogger = traceLogger ?? throw new ArgumentNullException(nameof(traceLogger));
        }

        /// <summary>
        /// Adds image to a database.
        /// </summary>
        /// <param name="imageCache">The image cache model object containing image url and cached image data.</param>
        /// <returns>Returns the number of rows affected.</returns>
        public long AddImage(ImageCache imageCache)
        {
            // Every check runs before anything is logged or written, so an invalid input never
            // reaches the database.
            CommonUtils.ValidateParam(imageCache, nameof(imageCache));
            CommonUtils.ValidateParam(imageCache.ImageUrl, nameof(imageCache.ImageUrl));
            CommonUtils.ValidateParam(imageCache.CachedImageData, nameof(imageCache.CachedImageData));

            this.traceLogger.Debug($"{logger} ImageUrl is cached in database for URL: {imageCache.ImageUrl}");

            // Insert-or-replace makes this an upsert: if ImageUrl is a unique key, caching the
            // same URL again replaces the stored data instead of failing.
            var insertQuery = new SqliteQueryBuilder()
                                    .InsertOrReplaceInto("ImageCache")
                                    .Columns("ImageUrl", "CachedImageData")
                                    .Values(QueryParameterImageUrlName, QueryParameterCachedImageData)
                                    .Build();

            using (SqliteConnection sqlConnection = this.database.Connection)
            {
                using SqliteCommand command = sqlConnection.CreateCommand();
                // The command is created before the connection opens; this works because it only
                // runs after Open.
                sqlConnection.Open();
                command.CommandText = insertQuery;

                command.Parameters.AddWithValue(QueryParameterImageUrlName, imageCache.ImageUrl);
                command.Parameters.AddWithValue(QueryParameterCachedImageData, imageCache.CachedImageData);
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Updates the image in database.
        /// </summary>
        /// <param name="imageCache">The image cache model object containing image url and cached image data.</param>
        /// <returns>Returns the number of rows affected.</returns>
        public long UpdateImage(ImageCache imageCache)
        {
            CommonUtils.ValidateParam(imageCache, nameof(imageCache));
            CommonUtils.ValidateParam(imageCache.ImageUrl, nameof(imageCache.ImageUrl));
            CommonUtils.ValidateParam(imageCache.CachedImageData, nameof(imageCache.CachedImageData));
            this.traceLogger.Debug($"{logger} CachedImageData is updated in database for URL: {imageCache.ImageUrl}");
            var updateQueryHistory = new SqliteQueryBuilder()
                                      .Update("ImageCache")
                                      .Set($"ImageUrl = {QueryParameterImageUrlName}")
                                      .SetAnother("CachedImageData = @CachedImageData").Where()
                                      .EqualTo("ImageUrl", QueryParameterImageUrlName).Build();

            using (SqliteConnection sqlConnection = this.database.Connection)
            {
                using SqliteCommand command = sqlConnection.CreateCommand();
                sqlConnection.Open();
                command.CommandText = updateQueryHistory;
                command.Parameters.AddWithValue(QueryParameterImageUrlName, imageCache.ImageUrl);
                command.Parameters.AddWithValue(QueryParameterCachedImageData, imageCache.CachedImageData);
                // Returns 0 when the URL is not cached yet, because update does not insert;
                // AddImage does.
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Determines whether the specified image is cached in URL.
        /// </summary>
        /// <param name="url">The image URL.</param>
        /// <returns>Returns true if image is cached in database, otherwise false</returns>
        public bool IsImageCached(string url)
        {
            CommonUtils.ValidateParam(url, nameof(url));

            string sqlQuery = new SqliteQueryBuilder()
                .SelectCount()
                .From("ImageCache")
                .Where()
                .EqualTo("ImageUrl", QueryParameterImageUrlName)
                .Build();

            using (SqliteConnection sqlConnection = this.database.Connection)
            {
                sqlConnection.Open();
                using (var sqlCommand = new SqliteCommand(sqlQuery, sqlConnection))
                {
                    sqlCommand.Parameters.AddWithValue(QueryParameterImageUrlName, url);

                    // Any count above zero counts as cached.
                    return Convert.ToInt32(sqlCommand.ExecuteScalar()) > 0;
                }
            }
        }

        /// <summary>
        /// Gets the cached image from URL.
        /// </summary>
        /// <param name="url">The image URL.</param>
        /// <returns>Returns cached image data for the given url.</returns>
        public ImageCache GetImage(string url)
        {
            CommonUtils.ValidateParam(url, nameof(url));

            this.traceLogger.Debug($"{logger} CachedImageData will be return for URL {url}");

            var selectQuery = new SqliteQueryBuilder()
                .SelectAll()
                .From("ImageCache")
                .Where()
                .EqualTo("ImageUrl", QueryParameterImageUrlName)
                .Build();

            using (SqliteConnection sqlConnection = this.database.Connection)
            {
                using (SqliteCommand command = sqlConnection.CreateCommand())
                {
                    sqlConnection.Open();
                    command.CommandText = selectQuery;

                    command.Parameters.AddWithValue(QueryParameterImageUrlName, url);
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // The cast to byte[] throws if the stored image data is null or not a
                            // blob.
                            return new ImageCache
                            {
                                ImageUrl = reader["ImageUrl"].ToString(),
                                CachedImageData = (byte[])reader["CachedImageData"]
                            };
                        }
                    }
                }
            }

            // Null means the URL has no cached image.
            return null;
        }

        /// <summary>
        /// Gets all the images in the given list.
        /// </summary>
        /// <param name="domainList">List of image URLs to query against the database.</param>
        /// <returns>
        /// Delivers response with cached images from the database for the given domains.
        /// </returns>
        public Dictionary<string, byte[]> GetImagesList(List<string> domainList)
        {
            // One numbered placeholder per URL, for example @param0 and @param1 for two URLs, so
            // no URL is ever written into the SQL text. A null list throws here.
            var parameterPlaceholders = new string[domainList.Count];
            for (int paramIndex = 0; paramIndex < domainList.Count; paramIndex++)
            {
                parameterPlaceholders[paramIndex] = $"@param{paramIndex}";
            }

            // An empty list gives an IN with no values; what that does depends on the query
            // builder.
            string sqlQuery = new SqliteQueryBuilder()
                .SelectAll()
                .From("ImageCache")
                .Where()
                .In("ImageUrl", parameterPlaceholders)
                .Build();

            var imageCacheList = new Dictionary<string, byte[]>();
            using (var sqlConnection = this.database.Connection)
            {
                using (var sqlCommand = sqlConnection.CreateCommand())
                {
                    sqlCommand.CommandText = sqlQuery;
                    for (int paramIndex = 0; paramIndex < domainList.Count; paramIndex++)
                    {
                        sqlCommand.Parameters.AddWithValue(parameterPlaceholders[paramIndex], domainList[paramIndex]);
                    }

                    sqlConnection.Open();
                    using (SqliteDataReader sqlDataReader = sqlCommand.ExecuteReader())
                    {
                        var ordinals = GetFieldOrdinal(sqlDataReader);
                        while (sqlDataReader.Read())
                        {
                            var imageCache = GetCachedImageFromReader(sqlDataReader, ordinals);
                            // The indexer overwrites instead of throwing, so a URL stored twice
                            // leaves the last row read. URLs with no cached image are simply
                            // absent from the result.
                            imageCacheList[imageCache.ImageUrl] = imageCache.CachedImageData;
                        }
                    }
                }

                return imageCacheList;
            }
        }

        private class ImageCacheOrdinalKeys
        {
            public int ImageUrl { get; set; }

            public int CachedImageData { get; set; }
        }

        private static ImageCache GetCachedImageFromReader(IDataReader sqlDataReader, ImageCacheOrdinalKeys ordinals)
        {
            return new ImageCache
            {
                ImageUrl = sqlDataReader.GetValue(ordinals.ImageUrl)?.ToString(),
                CachedImageData = (byte[])sqlDataReader[ordinals.CachedImageData]
            };
        }

        private static ImageCacheOrdinalKeys GetFieldOrdinal(IDataReader sqliteDataReader)
        {
            return new ImageCacheOrdinalKeys
            {
                ImageUrl = sqliteDataReader.GetOrdinal("ImageUrl"),
                CachedImageData = sqliteDataReader.GetOrdinal("CachedImageData")
            };
        }
    }
}
