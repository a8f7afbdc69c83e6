/*
 * Caches the categories found for each host name in a SQLite table named Category. AddCategories
 * inserts or replaces a host's row, GetCategories reads that host's stored string back, and
 * ClearExpiredCategories deletes rows older than a given number of days. ClearExpiredCategories
 * also deletes every row holding "uncategorized", the value AddCategories writes when it receives
 * no categories. Each call opens its own connection from the database and writes debug or error
 * lines through the trace logger.
 */
using System;
using Microsoft.Data.Sqlite;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Providers;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Utils;
using Dratavo.SurfBrowser.WindowsModern.Logging;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.DataProviders
{
    /// <see cref="ICategoryProvider" />
    internal sealed class CategoryProvider : ICategoryProvider
    {
        private const string CategoryProviderName = nameof(CategoryProvider);
        /// <summary>
        /// Parameter names shared by the query text and the bindings, so both always use the same
        /// string.
        /// </summary>
        private const string CategoryDataExpiredTimeStampArgument = "@CategoryDataExpiredTimeStamp";
        private const string HostNameArgument = "@HostName";
        private const string CategoriesArgument = "@Categories";
        private const string LimitParameterName = "@limit";
        private readonly IDatabase database;
        private readonly ITraceLogger trace;

        public CategoryProvider(IDatabase database, ITraceLogger traceLogger)
        {
            CommonUtils.ValidateParam(database, nameof(database));
            CommonUtils.ValidateParam(traceLogger, nameof(traceLogger));
            this.database = database;
            trace = traceLogger;
        }

        /// <see cref="ICategoryProvider" />
        public long AddCategories(string hostName, string categories)
        {
            CommonUtils.ValidateParam(hostName, nameof(hostName));

            // Blank categories are still stored, as "uncategorized", and such rows are removed by
            // the next ClearExpiredCategories regardless of age.
            if (string.IsNullOrWhiteSpace(categories))
            {
                trace.Error(CategoryProviderName + " Provide categories parameter is either null, empty or have only white spaces");
                categories = "uncategorized";
            }

            trace.Debug(CategoryProviderName + " Categories will be added in database " + categories + " for hostname: " + hostName);
            string insertCategoriesQuery = new SqliteQueryBuilder()
                .InsertOrReplaceInto("Category")
                .Columns(new[] { "Hostname", "Categories" })
                .Values(new[] { HostNameArgument, CategoriesArgument })
                .Build();

            using (var connection = database.Connection)
            using (var command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = insertCategoriesQuery;
                command.Parameters.AddWithValue(HostNameArgument, hostName);
                command.Parameters.AddWithValue(CategoriesArgument, categories);

                // Returns the row count reported for the insert or replace.
                return command.ExecuteNonQuery();
            }
        }

        /// <see cref="ICategoryProvider" />
        public void ClearExpiredCategories(double days)
        {
            // Days must be positive; fractions are allowed, for example 0.5 means twelve hours.
            if (days <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(days), "Days can not be less then or equal to 0");
            }

            var timeSpan = TimeSpan.FromDays(days);
            var cacheExpiryDate = DateTimeOffset.UtcNow;
            // The cutoff is the current UTC time minus the span in milliseconds. For 7 days that
            // subtracts 604,800,000 ms; Convert.ToInt64 rounds any fractional millisecond.
            cacheExpiryDate = DateTimeOffset.FromUnixTimeMilliseconds(Convert.ToInt64(cacheExpiryDate.ToUnixTimeMilliseconds() - timeSpan.TotalMilliseconds));
            var timeStamp = cacheExpiryDate.DateTime;

            // Deletes a row when CreatedTimeStamp is before the cutoff OR when Categories equals
            // the bound "uncategorized" value.
            var deleteExpiredCategoriesAndUncategorized = new SqliteQueryBuilder()
                .DeleteFrom("Category")
                .Where()
                .LessThan("CreatedTimeStamp", CategoryDataExpiredTimeStampArgument)
                .Or()
                .EqualTo("Categories", CategoriesArgument)
                .Build();

            using (var connection = database.Connection)
            using (var command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = deleteExpiredCategoriesAndUncategorized;
                command.Parameters.AddWithValue(CategoryDataExpiredTimeStampArgument, timeStamp);
                command.Parameters.AddWithValue(CategoriesArgument, "uncategorized");

                // The count of deleted rows is not returned; the method only logs that it ran.
                command.ExecuteNonQuery();
                trace.Debug(CategoryProviderName + " Cleared all expired and uncategorized category");
            }
        }

        /// <see cref="ICategoryProvider" />
        public string GetCategories(string hostName)
        {
            CommonUtils.ValidateParam(hostName, nameof(hostName));
            trace.Debug(CategoryProviderName + " Categories will be return for hostname " + hostName);
            // LIMIT 1, bound below, returns at most one row even when a host appears more than
            // once.
            string getCategories = new SqliteQueryBuilder()
                .Select(new[] { "Categories" })
                .From("Category")
                .Where()
                .EqualTo("Hostname", HostNameArgument)
                .Limit(LimitParameterName)
                .Build();

            using (var connection = database.Connection)
            using (var command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = getCategories;
                command.Parameters.AddWithValue(HostNameArgument, hostName);
                command.Parameters.AddWithValue(LimitParameterName, 1);

                using (var reader = command.ExecuteReader())
                {
                    // Returns null when the host has no stored row; otherwise the first column,
                    // Categories, as a string.
                    return reader.Read() ? reader.GetString(0) : null;
                }
            }
        }
    }
}
