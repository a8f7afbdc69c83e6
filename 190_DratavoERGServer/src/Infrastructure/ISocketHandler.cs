using System;
using System.Net;
using System.Net.Sockets;

namespace Dratavo.ERG.Infrastructure
{
    /// <summary>
    /// One side (device or target server) of a proxied connection. isClient tells which callback
    /// slot of the request state the completion goes to.
    /// </summary>
    public interface ISocketHandler
    {
        Socket Socket { get; set; }
        bool Connected { get; }
        bool ReceiveAsync(SocketAsyncEventArgs e, EventHandler<SocketAsyncEventArgs> callback, object state, bool isClient = false);
        bool SendAsync(SocketAsyncEventArgs e, EventHandler<SocketAsyncEventArgs> callback, object state, bool isClient = false);
        bool ConnectAsync(SocketAsyncEventArgs args, IPAddress address, int port, EventHandler<SocketAsyncEventArgs> callback, object state);
        void Close();
    }
}
