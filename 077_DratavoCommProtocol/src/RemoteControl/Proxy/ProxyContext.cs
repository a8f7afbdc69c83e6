/*
 * Joins two connections as peers by installing a proxy context on each, and inspects the pocket
 * messages that cross them. Link builds a device-side context for the server and a viewer-side one
 * for the client. Close either closes the peer or, when the peer was linked to be kept, only
 * clears its context. Process reads each message header and holds back traffic from a kept device
 * until a message other than type 0 or 61 arrives. It also copies subscribed message types into
 * the Subscription queue and can withhold them from base processing, while LeftoverBytes tracks a
 * message split across calls.
 */
using Dratavo.Comm.Protocol.RemoteControl.Web.Messages;
using System;
using System.IO;

namespace Dratavo.Comm.Protocol.RemoteControl.Proxy
{
    internal sealed class ProxyContext : RemoteControlContext
    {
        /// <summary>
        /// Signature byte of a pocket message header; messages with any other signature skip all
        /// proxy inspection.
        /// </summary>
        private const int PocketMessageSignature = 214;

        /// <summary>
        /// When set on the peer, closing this side clears the peer's context instead of closing its
        /// connection.
        /// </summary>
        private readonly bool _keepConnection;
        private readonly Subscription _subscription;
        private readonly Action<Subscription> _onClose;
        private readonly MemoryStream _buffer;
        private bool _allowProxy;
        /// <summary>
        /// State of the message in progress, kept across calls while LeftoverBytes is non-zero:
        /// whether it is being copied, whether it is withheld, and its total size.
        /// </summary>
        private bool _intercepted;
        private bool _swallowMessage;
        private int _messageSize;

        private ProxyContext(IConnection connection, bool isDevice, bool keepConnection = false,
            Subscription subscription = null, Action<Subscription> onClose = null)
            : base(connection, isDevice)
        {
            // The context registers itself on the connection's CommContext, so constructing it is
            // what installs it; the caller keeps no reference.
            CommContext commContext = connection.UserContext as CommContext;
            if (commContext == null)
            {
                throw new ArgumentNullException($"'{nameof(connection.UserContext)}' is not a valid context");
            }

            commContext.CommVersion = MessageProtocolHandler.SupportedVersion;
            commContext.RemoteControlContext = this;

            _keepConnection = keepConnection;
            _subscription = subscription;
            _onClose = onClose;

            // Only a context with a subscription needs a buffer for copying messages.
            _buffer = subscription == null ? null : new MemoryStream();
            _allowProxy = !isDevice || !keepConnection;
        }

        public override bool CanSendPartialMessage => true;

        public static void Link(IConnection server, IConnection client, bool keepServerConnection = false,
            Subscription subscription = null, Action<Subscription> onClose = null)
        {
            if (server == null)
            {
                throw new ArgumentNullException(nameof(server));
            }

            if (client == null)
            {
                throw new ArgumentNullException(nameof(client));
            }

            // Lock client to prevent context to be cleared by other thread in other.Close() before it is set completely in 'this' and peer context
            using (new RemoteControlSafeLock(client))
            {
                lock (server.SyncRoot)
                {
                    // These are bytes still owed by a message that the server's previous proxy
                    // context was in the middle of; the new context drops them so it starts on a
                    // message boundary.
                    int leftoverBytes = ((server.UserContext as CommContext)
                        ?.RemoteControlContext as ProxyContext)?.LeftoverBytes ?? 0;

                    new ProxyContext(server, true, keepServerConnection, subscription)
                    {
                        Peer = client,
                        LeftoverBytes = leftoverBytes,
                        DropLeftover = leftoverBytes != 0
                    };
                }
            }

            // The client context gets onClose, so the callback runs when the client side closes;
            // the server side is built without it.
            lock (client.SyncRoot)
            {
                // Associate peer context of the client too
                new ProxyContext(client, false, onClose: onClose, subscription: subscription)
                {
                    Peer = server // Set peer connection that server connection to be linked with.
                };
            }
        }

        public override void Close()
        {
            IConnection peer = Peer;

            Clear();

            if (peer != null)
            {
                using (new RemoteControlSafeLock(Local))
                {
                    ProxyContext peerCtx = (peer.UserContext as CommContext)
                        ?.RemoteControlContext as ProxyContext;
                    // A peer linked with keepServerConnection only has its context cleared and
                    // stays open; any other peer is closed.
                    if (peerCtx != null && peerCtx._keepConnection)
                    {
                        peerCtx.Clear();
                    }
                    else
                    {
                        peer.Close();
                    }
                }
            }

            _onClose?.Invoke(_subscription);
        }

        public override bool Process(IConnection connection, Stream stream)
        {
            if (LeftoverBytes == 0)
            {
                int messageType;
                int signature =
                    PocketMessage.GetMessageInfo(stream, out _messageSize, out messageType);
                if (signature != PocketMessageSignature)
                {
                    return base.Process(connection, stream);
                }

                PocketMessage.CheckMessageLength(_messageSize);

                if (messageType < 0)
                {
                    return true;
                }

                if (!_allowProxy)
                {
                    // For example, if a kept device sends type 61 first, the whole message is
                    // marked as leftover to drop and _allowProxy stays false.
                    _allowProxy = messageType != 0 && messageType != 61;
                    if (!_allowProxy)
                    {
                        LeftoverBytes = _messageSize;
                        DropLeftover = true;
                        return base.Process(connection, stream);
                    }
                }

                _intercepted = _subscription?.IsSubscribed(messageType) == true;
                _swallowMessage = _intercepted && _subscription.ShouldIntercept(messageType, connection);

                _buffer?.SetLength(0);
            }

            if (_intercepted)
            {
                long pos = stream.Position;
                // Copies at most the bytes still owed by this message; a 100-byte message arriving
                // as 60 then 40 bytes fills the buffer across two calls.
                int bytesRead = _buffer.CopyFrom(stream,
                    LeftoverBytes > 0 ? LeftoverBytes : _messageSize, 0);

                // Captured before the reset below so the final chunk is still withheld.
                bool swallow = _swallowMessage;
                if (_buffer.Length == _messageSize)
                {
                    //Received full intercepted message
                    var message = new PocketCommMsg(MessageType.PC_UNDEF);
                    _buffer.Position = 0;
                    message.Deserialize(_buffer, 0);
                    _subscription.Messages.TryAdd(message);

                    _intercepted = _swallowMessage = false;
                    _buffer.SetLength(0);
                }

                if (swallow)
                {
                    // In the 60/40 example, LeftoverBytes becomes 40 after the first call and 0
                    // after the second.
                    if (LeftoverBytes == 0)
                    {
                        LeftoverBytes = _messageSize - bytesRead;
                    }
                    else
                    {
                        LeftoverBytes -= bytesRead;
                    }

                    return true;
                }

                // Restore stream position
                stream.Position = pos;
            }

            return base.Process(connection, stream);
        }

        /// <summary>
        /// Accepts both the pocket (214) and the web remote control (216) signatures.
        /// </summary>
        protected override bool IsSupportedMessageSignature(int signature)
        {
            return signature == PocketMessageSignature ||
                   signature == WebRemoteControlMessage.WebRemoteControlMessageSignature;
        }
    }
}
