/*
 * Disposable collector started by Run that asynchronously handles each received data file message,
 * together with its action response, against a caller's context.
 */
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.TransactionEngine.Communication;

namespace Dratavo.Connect.ManagementServer.Services.FileStore;
internal interface IDataFileCollector : IDisposable
{
    void Run();

    Task OnDataFileReceivedAsync(
        ApplicationDbContext context,
        DataFileMessage dataFileMessage,
        ActionResponse actionResponse);
}
