/*
 * Server lifecycle: asynchronous SetupAsync for a program id, then synchronous TearDown.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.XTSocket.Ipc.Transport.RpcLayer.Interfaces
{
    internal interface IServer
    {
        Task SetupAsync(string progId, CancellationToken cancellationToken = default);
        void TearDown();
    }
}
