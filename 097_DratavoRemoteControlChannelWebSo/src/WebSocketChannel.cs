/*
 * Connects one WebSocket connection to the message router in both directions. Outbound
 * PocketMessages are traced, encoded and written to the connection. Inbound, the host calls
 * Process with the buffered stream, and the message header is checked. Once the stream holds a
 * complete message, the channel picks a decoder by the header signature, traces the decoded
 * message and routes it with this channel as its source. Closing the connection leads to OnClosed,
 * which tells the router the channel is gone.
 */
using System;
using System.Globalization;
using System.IO;
using log4net;
using Dratavo.Comm;
using Dratavo.Comm.Protocol;
using Dratavo.Comm.Protocol.RemoteControl;
using Dratavo.RemoteControl.Server.Core;
using Dratavo.RemoteControl.Server.Protocol;
using Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl.Web;
using Dratavo.RemoteControl.Server.Protocol.Messages.ValraNix;
using Dratavo.XSight.Framework.CommConnections.Common.Tracer;

namespace Dratavo.RemoteControl.Channel.WebSocket
{
    public sealed class WebSocketChannel : IChannel
    {
        /// <summary>
        /// A declared length above this (10 MB) or below zero is rejected with
        /// InvalidDataException.
        /// </summary>
        private const int MaxMessageLength = 10485760; // 10MB

        /// <summary>
        /// These three values are compared with the header read from the stream to choose how the
        /// message body is decoded.
        /// </summary>
        private const int RcWebMessageSignature = 213;
        private const int PocketCommMessageSignature = 214;
        private const int ValraNixMessageSignature = 215;

        private readonly IMessageRouter _router;
        private readonly IConnection _connection;
        private readonly PocketCommMessageHandler _pocketCommMessageHandler;
        private readonly ValraNixMessageHandler _valraNixMessageHandler;
        private readonly CommTracerSettingsManager _tracerManager;


        /// <summary>
        /// Each channel builds its own PocketComm and ValraNix handlers, so no decoder state is
        /// shared between connections.
        /// </summary>
        public WebSocketChannel(IMessageRouter router, IConnection connection, string token, CommTracerSettingsManager  tracerManager)
        {
            _router = router ?? throw new ArgumentNullException(nameof(router));
            _connection = connection ?? throw new ArgumentNullException(nameof(connection));
            AccessToken = token ?? throw new ArgumentNullException(nameof(token));
            _pocketCommMessageHandler = new PocketCommMessageHandler();
            _valraNixMessageHandler = new ValraNixMessageHandler();
            _tracerManager = tracerManager;
        }

        public ChannelType Type => ChannelType.WebSocket;
        public string AccessToken { get; private set; }

        

        public void Send(Message message)
        {
            // Only the PocketMessage overload sends; this one always throws.
            throw new NotSupportedException();
        }

        public void Send(PocketMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            _tracerManager.LogWsToTracer(message, CommDebugMsg.DebugFlags.Outbound, _connection);

            // PocketCommMsg goes through the handler's encoder; any other PocketMessage serializes
            // itself.
            MemoryStream serialized = message is PocketCommMsg pocketCommMsg
                ? _pocketCommMessageHandler.Encode(pocketCommMsg, true)
                : message.Serialize();
            try
            {
                // GetBuffer can return an underlying array longer than the written data, so Length
                // limits how many bytes are sent.
                _connection.Send(serialized.GetBuffer(), 0, (int)serialized.Length);
            }
            finally
            {
                // The serialized stream is disposed even when the send throws.
                serialized?.Dispose();
            }
        }

        /// <summary>
        /// Nothing to open; the channel is usable as soon as it is constructed.
        /// </summary>
        public void Open()
        {
        }

        public void Close()
        {
            if (_connection.IsConnected)
            {
                Log.DebugFormat("[WebsocketChannel]: channel {0} disconnected", _connection);
                // No need to disconnect the connection. but call the Close method, so that we send event 'onClosed' from RCConnectionManager
                _connection.Close();
            }
        }

        public void OnConnected(IConnection connection)
        {
        }

        public void OnClosed(IConnection connection)
        {
            // Reports this channel to the router as disconnected.
            _router.ChannelDisconnected(this);
        }

        public bool Process(IConnection connection, Stream stream)
        {
            ProcessIncomingMessage(stream);
            // Returns true whether or not a full message was available to consume.
            return true;
        }

        public void Dispose()
        {
            _connection.Close();
        }

        private void ProcessIncomingMessage(Stream stream)
        {
            int header = PocketMessage.GetMessageInfo(stream, out int length, out int version);
            // Checked before anything else, so an oversized or negative length fails before any
            // body bytes are read.
            if (length < 0 || length > MaxMessageLength)
            {
                throw new InvalidDataException($"Invalid message length {length}");
            }

            // If the header says 100 bytes but only 60 remain, this returns without decoding, and
            // the message is handled on a later call once more data has arrived.
            if (length > (stream.Length - stream.Position)) // Continue reading from the websocket if not sufficient data
            {
                return;
            }

            // Only process if buffered full message otherwise InvalidDataException exception causes websocket to be closed
            if (header == PocketCommMessageSignature)
            {
                // A failed decode throws. A successful decode that yields null is dropped without
                // routing.
                if (!_pocketCommMessageHandler.Decode(stream, true, out PocketCommMsg message))
                {
                    throw new InvalidDataException("Unknown data format");
                }
                if (message != null)
                {
                    // The message is disposed once Route returns.
                    using (message)
                    {
                        _tracerManager.LogWsToTracer(message, CommDebugMsg.DebugFlags.Inbound, _connection);
                        _router.Route(message, source: this);
                    }
                }
            }
            else if (header == RcWebMessageSignature)
            {
                // Every message with this signature is read as a session-init web request.
                using (var request = new WebInitRCSessionMessageRequest())
                {
                    request.Deserialize(stream);
                    _tracerManager.LogWsToTracer(request, CommDebugMsg.DebugFlags.Inbound, _connection);
                    _router.Route(request, source: this);
                }
            }
            else if (header == ValraNixMessageSignature)
            {
                if (!_valraNixMessageHandler.Decode(stream, true, out ValraNixMessage message))
                {
                    throw new InvalidDataException("Unknown data format");
                }
                if (message != null)
                {
                    using (message)
                    {
                        _tracerManager.LogWsToTracer(message, CommDebugMsg.DebugFlags.Inbound, _connection);
                        _router.Route(message, source: this);
                    }
                }
            }
            else
            {
                // For example, header 16 produces "Unknown message signature 0x10".
                throw new InvalidDataException(string.Format(CultureInfo.CurrentCulture, "Unknown message signature 0x{0:X2}", header));
            }
        }

        private static readonly ILog Log = LogManager.GetLogger(typeof(WebSocketChannel));

    }
}
