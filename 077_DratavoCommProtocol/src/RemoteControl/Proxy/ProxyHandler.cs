/*
 * Public entry point that links a server connection and a client connection as proxy peers by
 * passing every argument to ProxyContext.Link.
 */
using Dratavo.Comm.Protocol;
using System;

namespace Dratavo.Comm.Protocol.RemoteControl.Proxy
{
    public static class ProxyHandler
    {
        public static void Link(IConnection server, IConnection client, bool keepServerConnection = false, Subscription subscription = null, Action<Subscription> onClose = null)
        {
            ProxyContext.Link(server, client, keepServerConnection, subscription, onClose);
        }
    }
}
