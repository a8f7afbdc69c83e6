/*
 * Creates one WebSocketChannel for each accepted connection and stores it in the connection's
 * UserContext. Later close and data callbacks for that connection are forwarded to its channel.
 */
using System;
using System.IO;
using System.Security.Claims;
using Dratavo.Comm;
using Dratavo.RemoteControl.Server.Core;
using Dratavo.XSight.Framework.CommConnections.Common.Tracer;
using Dratavo.XSight.Framework.Security.Clients;

namespace Dratavo.RemoteControl.Channel.WebSocket
{
    public sealed class WebSocketChannelHost : IChannelHost, IProtocolHandler
    {
        private readonly IMessageRouter _router;
        private readonly ITokenGenerator _tokenGenerator;
        private readonly CommTracerSettingsManager _tracerManager;

        public string ServerAddress { get; set; }

        public WebSocketChannelHost(IMessageRouter router, ITokenGenerator tokenGenerator, CommTracerSettingsManager tracerManager)
        {
            _router = router;
            _tokenGenerator = tokenGenerator;
            _tracerManager = tracerManager;
        }

        public void OnConnected(IConnection connection)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            // The token comes from the identity of the user tied to this connection. The casts
            // throw if that identity is not a ClaimsIdentity or the connection is not a
            // ConnectionBase.
            var token = _tokenGenerator.GenerateHelpDeskToken((ClaimsIdentity)UserRepository.GetUser(connection).Identity);
            var channel = new WebSocketChannel(_router, connection, token, _tracerManager);
            ((ConnectionBase)connection).UserContext = channel;

            channel.OnConnected(connection);
        }

        public void OnClosed(IConnection connection)
        {
            (connection?.UserContext as WebSocketChannel)?.OnClosed(connection);
        }

        public bool Process(IConnection connection, Stream stream)
        {
            // Returns false when the connection is null or carries no WebSocketChannel; otherwise
            // it returns the channel's result.
            return (connection?.UserContext as WebSocketChannel)?.Process(connection, stream) ?? false;
        }
    }
}
