/*
 * A disposable collector, started by Run, that handles incoming data file messages asynchronously.
 */
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.TransactionEngine.Communication;

namespace Dratavo.IoT.ManagementServer.Services.FileStore;

interface IDataFileCollector : IDisposable
{
    void Run();

    Task OnDataFileReceivedAsync(ApplicationDbContext context, DataFileMessage dataFileMessage, ActionResponse actionResponse);
}
