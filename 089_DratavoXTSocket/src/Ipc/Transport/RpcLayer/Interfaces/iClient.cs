using System;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.XTSocket.Common.Models;
using Dratavo.XTSocket.Ipc.Models;
using Dratavo.XTSocket.Ipc.Transport.Models;
using Dratavo.XTSocket.Ipc.Transport.RpcLayer.Interfaces.IRequest;

namespace Dratavo.XTSocket.Ipc.Transport.RpcLayer.Interfaces
{
    /// <summary>
    /// RPC Client for sending requests to Server and receiving events/messages
    /// </summary>
    internal interface IClient : IRequestClient
    {
        /// <summary>
        /// This method establishes a connection to the specified Program ID.
        /// </summary>
        /// <param name="progId">Program ID</param>
        /// <param name="cancellationToken">CancellationToken</param>
        /// <returns>True if connection is successful</returns>
        Task<bool> ConnectAsync(string progId, CancellationToken cancellationToken);

        /// <summary>
        /// Closes the active connection by closing the underlying channel.
        /// Safe to call multiple times - subsequent calls are ignored.
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Returns the process data for the process we are connected to.
        /// </summary>
        /// <returns>ProcessData for our XT Socket service</returns>
        ProcessData GetServerProcessData();

        /// <summary>
        /// Carries events and messages pushed by the server outside the request and reply flow.
        /// </summary>
        event EventHandler<MessageEvent> EventReceived;

        /// <summary>
        /// Raised when the underlying channel disconnects (e.g. heartbeat timeout).
        /// Allows the Ipc layer to move to Disconnected state without requiring
        /// the consumer app to explicitly call Disconnect().
        /// </summary>
        event EventHandler<ConnectionData> ConnectionEvent;
    }
}
