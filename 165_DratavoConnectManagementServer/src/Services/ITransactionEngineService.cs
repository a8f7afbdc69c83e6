/*
 * Renames a transaction engine, identified by id, through the given database context.
 */
using Dratavo.Connect.ManagementServer.Database;

namespace Dratavo.Connect.ManagementServer.Services
{
    public interface ITransactionEngineService
    {
        void UpdateTransactionEngineName(ApplicationDbContext context, int transactionEngineId, string name);
    }
}
