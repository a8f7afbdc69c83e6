/*
 * Message I/O over an ISocket. WriteMessageAsync sends strings, and StartReceiverAsync begins
 * reading.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.XTSocket.Common.SocketLayer.Interfaces;

namespace Dratavo.XTSocket.Ipc.Transport.ChannelLayer.Interfaces
{
    /// <summary>
    /// Reads and writes messages on a socket
    /// </summary>
    internal interface ISocketIo
    {
        /// <summary>
        /// Each received message is raised here as a string.
        /// </summary>
        event EventHandler<string> MessageReceivedEvent;
        /// <summary>
        /// The bool carries the receiver's status as it changes.
        /// </summary>
        event EventHandler<bool> ReceiverStatusEvent;
        ISocket GetSocket();
        Task WriteMessageAsync(string message, CancellationToken cancellationToken = default);
        Task StartReceiverAsync(CancellationToken cancellationToken = default);
    }
}
