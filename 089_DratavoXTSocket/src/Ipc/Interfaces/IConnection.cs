/*
 * Connection lifecycle seen by the IPC layer. ConnectServiceAsync opens a link to a program and
 * reports success as a bool, while DisconnectService closes it synchronously.
 */
using System.Threading;
using System.Threading.Tasks;
using Dratavo.XTSocket.Common.Models;
using Dratavo.XTSocket.Ipc.Transport.RpcLayer.Interfaces.IRequest;

namespace Dratavo.XTSocket.Ipc.Interfaces
{
    /// <summary>
    /// Interface for IPC connection lifecycle management
    /// </summary>
    internal interface IConnection
    {
        Task<bool> ConnectServiceAsync(string programId, CancellationToken cancellationToken = default);
        /// <summary>
        /// Exposes the request client used to issue RPC calls over this connection.
        /// </summary>
        IRequestClient GetIRequest();
        void SetListener(XTSockListener listener);
        /// <summary>
        /// Returns process data for the connected producer side.
        /// </summary>
        ProcessData GetProducerProcessData();
        void DisconnectService();
    }
}
