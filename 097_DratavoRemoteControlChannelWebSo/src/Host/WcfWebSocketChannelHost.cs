/*
 * Hosts a WCF service that accepts WebSocket connections over HTTPS and turns each connection into
 * a WebSocketChannel wired to the given message router. When a certificate is supplied, the
 * constructor first binds it to the port taken from the server address, then creates the service
 * host. Start builds the byte-stream WebSocket binding, raises throttling limits, turns off the
 * help page and opens the host. Stop closes that host.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using Dratavo.RemoteControl.Channel.WebSocket.Utils;
using Dratavo.RemoteControl.Cryptography;
using Dratavo.RemoteControl.Server.Core;

namespace Dratavo.RemoteControl.Channel.WebSocket.Host
{
    public class WcfWebSocketChannelHost : IChannelHost
    {
        private const int DefaultPort = 443;
        private readonly string _subProtocol;
        private readonly ServiceHost _host;

        public WcfWebSocketChannelHost(IMessageRouter router, string serverAddress, string subProtocol, X509Certificate2 certificate = null)
        {
            if (router == null)
            {
                throw new InvalidOperationException("router");
            }

            _subProtocol = subProtocol;

            if (certificate != null)
            {
                // The port comes from serverAddress, and 443 is passed as the fallback.
                var port = UriPortParser.ParseOrDefault(serverAddress, DefaultPort);
                // The binding manager lives only long enough to register the certificate on that
                // port.
                using (var bindingManager = new X509CertificateBindingManager())
                {
                    bindingManager.SetBinding(port, certificate);
                }
            }

            // WcfWebSocketServiceHost attaches the instance provider that passes the router to
            // every channel it creates.
            _host = new WcfWebSocketServiceHost(router, typeof(WebSocketChannel), new Uri(serverAddress));
        }

        public void Start()
        {
            ICollection<BindingElement> bindingElements = new List<BindingElement>();
            var wsBindingElement = new HttpsTransportBindingElement();
            var byteStreamEncodingElement = new ByteStreamMessageEncodingBindingElement();
            // Always forces all traffic over WebSocket. The connection notification lets a service
            // instance be created as soon as a client connects.
            wsBindingElement.WebSocketSettings.TransportUsage = WebSocketTransportUsage.Always;
            wsBindingElement.WebSocketSettings.CreateNotificationOnConnection = true;
            wsBindingElement.WebSocketSettings.SubProtocol = _subProtocol;
            wsBindingElement.MaxPendingAccepts = 100;
            wsBindingElement.WebSocketSettings.MaxPendingConnections = 100;
            // The encoder is added before the transport because a CustomBinding needs the
            // transport element last.
            bindingElements.Add(byteStreamEncodingElement);
            bindingElements.Add(wsBindingElement);
            var customBinding = new CustomBinding(bindingElements);
            // An empty relative address puts the endpoint at the base address itself.
            _host.AddServiceEndpoint(typeof(IWebSocketService), customBinding, string.Empty);

            // An existing throttling behavior is reused, or a new one is added, so the limits
            // below always apply.
            var throttle = _host.Description.Behaviors
                .Find<ServiceThrottlingBehavior>();

            if (throttle == null)
            {
                throttle = new ServiceThrottlingBehavior();
                _host.Description.Behaviors.Add(throttle);
            }

            throttle.MaxConcurrentCalls = 7000;
            throttle.MaxConcurrentInstances = 7000;
            throttle.MaxConcurrentSessions = 7000;

            // Turning off the help page stops plain HTTP requests from getting the service help
            // page.
            var debug = _host.Description.Behaviors.Find<ServiceDebugBehavior>();
            debug.HttpHelpPageEnabled = false;

            _host.Open();
        }

        public void Stop()
        {
            if (_host == null)
            {
                throw new InvalidOperationException("host is not running");
            }

            _host.Close();
        }

        public override string ToString()
        {
            return GetType().Name;
        }
    }
}
