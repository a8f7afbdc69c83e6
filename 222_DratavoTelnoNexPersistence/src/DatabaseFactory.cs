using Dratavo.Data.SqlClient;
using System;

namespace Dratavo.TelnoNex.Persistence
{
    public static class DatabaseFactory
    {
        /// <summary>
        /// Instantiates an <see cref="IDatabase"/> instance using the provided connection string.
        /// </summary>
        /// <param name="connectionString">The connection string to use to connect to the database.</param>
        /// <returns>An initialized <see cref="IDatabase"/> instance.</returns>
        public static IDatabase CreateDatabase(string connectionString)
        {
            // Type guards handle database nulls and DateTime values when reading records.
            var options = new Options(connectionString);
            options.RegisterTypeGuard<DBNull>(new Data.SqlClient.TypeGuards.DBNullGuard());
            options.RegisterTypeGuard<DateTime>(new Data.SqlClient.TypeGuards.DateTimeGuard());
            // The returned database is shared by every collection built from it.
            return new Dratavo.Data.SqlClient.Database(options);
        }
    }
}
