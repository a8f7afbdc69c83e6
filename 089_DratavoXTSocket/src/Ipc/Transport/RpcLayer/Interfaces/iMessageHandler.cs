/*
 * Sends an XTSResponse to a single connection id and returns a bool.
 */
using System.Threading;
using System.Threading.Tasks;
using Dratavo.XTSocket.Ipc.Models;

namespace Dratavo.XTSocket.Ipc.Transport.RpcLayer.Interfaces
{
    internal interface IMessageHandler
    {
        Task<bool> SendAsync(string targetConnectionId, XTSResponse xtsResponse,
            CancellationToken cancellationToken = default);
    }
}
