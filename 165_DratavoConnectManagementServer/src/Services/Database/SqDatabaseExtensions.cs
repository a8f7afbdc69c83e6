// Written from the callers (query builders and database services of 165): the SqExpress bridge
// DbContext.CreateSqDatabase(), declared nowhere in the repository.
using System.Data.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using SqExpress;
using SqExpress.SqlExport;

namespace Dratavo.Connect.ManagementServer.Services.Database
{
    public static class SqDatabaseExtensions
    {
        /// <summary>
        /// An ISqDatabase over the context's own connection: its commands join the context's current
        /// transaction, if any, and disposing it leaves the connection to the context.
        /// </summary>
        public static ISqDatabase CreateSqDatabase(this DbContext context)
        {
            var transaction = context.Database.CurrentTransaction?.GetDbTransaction();
            return new SqDatabase<DbConnection>(context.Database.GetDbConnection(),
                (connection, sql) =>
                {
                    var command = connection.CreateCommand();
                    command.CommandText = sql;
                    command.Transaction = transaction;
                    return command;
                },
                TSqlExporter.Default, false);
        }
    }
}
