/*
 * Extension methods on DbContext that check whether the database exists, look up mapped table
 * names, and delete rows on the server. Deletes run at once as SQL statements without SaveChanges
 * and without touching the change tracker, so entities already loaded stay in memory after their
 * rows are gone.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Serilog;

namespace Dratavo.Connect.ManagementServer.Database
{
    public static class ContextExtensions
    {
        public static bool Exists(this DbContext context)
        {
            // The as-cast yields null for a non-relational provider, and the null-forgiving call
            // below would then throw a NullReferenceException; only relational providers fit this
            // method.
            var databaseCreator = context.GetService<Microsoft.EntityFrameworkCore.Storage.IDatabaseCreator>() as
                Microsoft.EntityFrameworkCore.Storage.RelationalDatabaseCreator;
            return databaseCreator!.Exists();
        }

        public static string GetTableName(this DbContext context, Type type)
        {
            // FindEntityType returns null for a type the model does not map, so such a type throws
            // here.
            return context.Model.FindEntityType(type)!.GetTableName();
        }

        public static void DeleteWhere<T>(this DbContext context, Expression<Func<T, bool>> filter) where T : class
        {
            // Issues one DELETE for every row matching the predicate; zero matches simply deletes
            // nothing.
            context.Set<T>().Where(filter).ExecuteDelete();
        }

        public static Task DeleteWhereAsync<T>(this DbContext context, Expression<Func<T, bool>> filter) where T : class
        {
            return context.Set<T>().Where(filter).ExecuteDeleteAsync();
        }

        // Batch execution flow setup to prevent memory overload when deleting large amount of records at once
        public static void BatchDelete<T, TKey>(this DbContext context, Expression<Func<T, TKey>> filter, bool asc, int count) where T : class
        {
            // For count 25000 and BatchSize 10000, this gives two full batches and 5000 remaining
            // rows. Each statement deletes the first rows ordered by the key selector, so the next
            // Take reaches the following rows. A count of zero deletes nothing, and a count above
            // the row total leaves later statements with fewer rows or none.
            var batchAmount = (int)Math.Floor((count * 1.0) / BatchSize);
            var remainingAmount = count - (batchAmount * BatchSize);

            // batch execution
            if (batchAmount > 0)
            {
                for (var i = 0; i < batchAmount; i++)
                {
                    if (asc)
                    {
                        context.Set<T>().OrderBy(filter).Take(BatchSize).ExecuteDelete();
                    }
                    else
                    {
                        context.Set<T>().OrderByDescending(filter).Take(BatchSize).ExecuteDelete();
                    }
                }
            }

            // Execute remaining
            if (remainingAmount > 0)
            {
                if (asc)
                {
                    context.Set<T>().OrderBy(filter).Take(remainingAmount).ExecuteDelete();
                }
                else
                {
                    context.Set<T>().OrderByDescending(filter).Take(remainingAmount).ExecuteDelete();
                }
            }
        }

        private const int BatchSize = 10000;
    }
}
