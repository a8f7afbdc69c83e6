/*
 * Declares a disposable service, started with Run, that processes custom alert messages from
 * protocol adapters within the caller's database context.
 */
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.TransactionEngine.Communication;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.Communication
{
    public interface IProtocolAdapterCustomAlertService : System.IDisposable
    {
        void Run();

        Task ProcessCustomAlertMessageAsync(ApplicationDbContext context, PACustomAlert paCustomAlert);
    }
}
