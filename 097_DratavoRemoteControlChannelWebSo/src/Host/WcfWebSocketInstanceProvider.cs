/*
 * Creates the service object for each incoming WebSocket session. It takes the callback channel of
 * the current operation and passes it, together with the router, to WebSocketChannelFactory. Both
 * GetInstance overloads end up on the same path.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using Dratavo.RemoteControl.Server.Core;

namespace Dratavo.RemoteControl.Channel.WebSocket.Host
{
    internal class WcfWebSocketInstanceProvider : IInstanceProvider
    {
        private readonly IMessageRouter _router;

        public WcfWebSocketInstanceProvider(IMessageRouter router)
        {
            _router = router;
        }

        public object GetInstance(InstanceContext instanceContext, Message message)
        {
            return GetInstance(instanceContext);
        }

        public object GetInstance(InstanceContext instanceContext)
        {
            if (instanceContext == null)
            {
                throw new ArgumentNullException("instanceContext");
            }

            // OperationContext.Current belongs to the call being dispatched. Its callback channel
            // is what the new channel uses to send messages back to this client.
            var currentContext = OperationContext.Current;
            var callback = currentContext.GetCallbackChannel<IWebSocketServiceCallback>();

            return WebSocketChannelFactory.Create(_router, callback);
        }

        public void ReleaseInstance(InstanceContext instanceContext, object instance)
        {
        }
    }
}
