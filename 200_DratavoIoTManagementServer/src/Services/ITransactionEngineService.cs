/*
 * Declares one synchronous call that renames a transaction engine, identified by integer id,
 * through the given context.
 */
using Dratavo.IoT.ManagementServer.Database;

namespace Dratavo.IoT.ManagementServer.Services
{
    public interface ITransactionEngineService
    {
        void UpdateTransactionEngineName(ApplicationDbContext context, int transactionEngineId, string name);
    }
}
