/*
 * Declares a disposable service, started with Run, that processes protocol adapter custom alert
 * messages against a given database context.
 */
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.TransactionEngine.Communication;

namespace Dratavo.IoT.ManagementServer.Services.Communication
{
    public interface IProtocolAdapterCustomAlertService : IDisposable
    {
        void Run();

        Task ProcessCustomAlertMessageAsync (ApplicationDbContext context, PACustomAlert paCustomAlert);
    }
}
