/*
 * Extends the commit/rollback proxy by also exposing the underlying EF Core transaction.
 */
using Microsoft.EntityFrameworkCore.Storage;

namespace Dratavo.Connect.ManagementServer.Database
{
    public interface IDbContextManagedTransactionProxy : IDbContextTransactionProxy
    {
        IDbContextTransaction Transaction { get; }
    }
}
