/*
 * Creates a WebSocketChannel from the router and the client callback it should reply through.
 */
using Dratavo.RemoteControl.Server.Core;

namespace Dratavo.RemoteControl.Channel.WebSocket
{
    public static class WebSocketChannelFactory
    {
        public static IChannel Create(IMessageRouter router, IWebSocketServiceCallback callback)
        {
            return new WebSocketChannel(router,callback);
        }
    }
}
