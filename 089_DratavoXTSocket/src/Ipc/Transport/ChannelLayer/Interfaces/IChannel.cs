using System;
using Dratavo.XTSocket.Common.Models;

namespace Dratavo.XTSocket.Ipc.Transport.ChannelLayer.Interfaces
{
    /// <summary>
    /// Base channel interface reporting connection events
    /// </summary>
    internal interface IChannel : IDisposable
    {
        /// <summary>
        /// Reports connect and disconnect changes for both the client and the server side of a
        /// channel.
        /// </summary>
        event EventHandler<ConnectionData> ConnectionEvent;
    }
}
