/*
 * Client end of a channel. ConnectChannelAsync opens it for a program id, and SendXtsQueryAsync
 * writes a query and returns a bool.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.XTSocket.Ipc.Transport.Models;

namespace Dratavo.XTSocket.Ipc.Transport.ChannelLayer.Interfaces
{
    /// <summary>
    /// Client-side channel sending queries and receiving results
    /// </summary>
    internal interface IClientChannel : IChannel, IDisposable
    {
        /// <summary>
        /// Results are not returned by SendXtsQueryAsync; they arrive through this event as
        /// XtsResultEventData.
        /// </summary>
        event EventHandler<XtsResultEventData> XtsResultEvent;
        Task<bool> ConnectChannelAsync(string progId, CancellationToken cancellationToken);
        Task<bool> SendXtsQueryAsync(XtsQuery xtsQuery, CancellationToken cancellationToken);
        void DisconnectChannel();
    }
}
