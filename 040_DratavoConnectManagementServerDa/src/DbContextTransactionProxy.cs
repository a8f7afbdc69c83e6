/*
 * Wraps a transaction in two ways. The nested proxy makes Commit, Rollback and Dispose do nothing,
 * leaving the outcome to whoever holds the transaction. The managed proxy forwards each call to
 * it.
 */
using Microsoft.EntityFrameworkCore.Storage;

namespace Dratavo.Connect.ManagementServer.Database
{
    public class DbContextNestedTransactionProxy : IDbContextTransactionProxy
    {
        public void Commit() { }
        public void Rollback() { }

        public void Dispose()
        {
        }

        public IDbContextTransaction Transaction { get; private set; }

        public DbContextNestedTransactionProxy(IDbContextTransaction transaction)
        {
            Transaction = transaction;
        }
    }

    public class DbContextTransactionProxy : IDbContextManagedTransactionProxy
    {
        public void Commit() => Transaction.Commit();
        public void Rollback() => Transaction.Rollback();

        public void Dispose()
        {
            Transaction.Dispose();
            // After Dispose, Commit or Rollback on this proxy throws NullReferenceException,
            // because the transaction reference is cleared.
            Transaction = null;
        }

        public IDbContextTransaction Transaction { get; private set; }

        public DbContextTransactionProxy(IDbContextTransaction transaction)
        {
            Transaction = transaction;
        }
    }
}
