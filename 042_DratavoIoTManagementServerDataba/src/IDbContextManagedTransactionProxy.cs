/*
 * Transaction proxy that also exposes the EF Core transaction it manages, for callers that need
 * the underlying object.
 */
using Microsoft.EntityFrameworkCore.Storage;

namespace Dratavo.IoT.ManagementServer.Database;
public interface IDbContextManagedTransactionProxy : IDbContextTransactionProxy
{
    IDbContextTransaction Transaction { get; }
}
