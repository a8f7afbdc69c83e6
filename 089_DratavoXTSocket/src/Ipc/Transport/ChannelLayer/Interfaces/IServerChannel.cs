/*
 * Server end of a channel. CreateChannelAsync sets it up for a program id, and incoming queries
 * surface through XtsQueryEvent.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.XTSocket.Ipc.Transport.Models;

namespace Dratavo.XTSocket.Ipc.Transport.ChannelLayer.Interfaces
{
    /// <summary>
    /// Server-side channel receiving queries and sending results
    /// </summary>
    internal interface IServerChannel : IChannel, IDisposable
    {
        event EventHandler<XtsQueryEventData> XtsQueryEvent;
        Task CreateChannelAsync(string progId, CancellationToken cancellationToken);
        /// <summary>
        /// Results are addressed by targetConnectionId, so each reply goes to one connection rather
        /// than to all of them.
        /// </summary>
        Task<bool> SendXtsResultAsync(string targetConnectionId, XtsResult xtsResult, CancellationToken cancellationToken = default);
        void TearDownChannel();
    }
}
