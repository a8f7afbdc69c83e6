using System;
using System.IO;

namespace Dratavo.Comm.Protocol.RemoteControl
{
    /// <summary>
    /// Remote control state of a Comm connection: while set on the connection's context, the
    /// received pocket messages are relayed unchanged to the <see cref="Peer"/> connection instead
    /// of being read as Comm messages. A message may be relayed in pieces as its bytes arrive
    /// (<see cref="CanSendPartialMessage"/>); <see cref="LeftoverBytes"/> counts the bytes of the
    /// current message still to come, which are dropped instead of relayed while
    /// <see cref="DropLeftover"/> is set.
    /// </summary>
    public abstract class RemoteControlContext
    {
        private const int PocketCommSignature = 214;

        protected RemoteControlContext(IConnection connection, bool isDevice)
        {
            Local = connection ?? throw new ArgumentNullException(nameof(connection));
            IsDevice = isDevice;
        }

        /// <summary>
        /// The connection this context belongs to.
        /// </summary>
        public IConnection Local { get; }

        /// <summary>
        /// The local connection leads to the device (rather than to a console).
        /// </summary>
        public bool IsDevice { get; }

        public IConnection Peer { get; set; }

        public int LeftoverBytes { get; set; }

        public bool DropLeftover { get; set; }

        /// <summary>
        /// Relay each piece of a message as it arrives instead of waiting for the whole message.
        /// </summary>
        public virtual bool CanSendPartialMessage => false;

        /// <summary>
        /// Relays (or drops) the next message or message piece; false for data of an unsupported
        /// protocol family.
        /// </summary>
        public virtual bool Process(IConnection connection, Stream stream)
        {
            long available = stream.Length - stream.Position;
            if (LeftoverBytes == 0)
            {
                int signature = PocketMessage.GetMessageInfo(stream, out int length, out _);
                if (signature == 0)
                {
                    return true; // frame start not complete yet
                }
                if (!IsSupportedMessageSignature(signature))
                {
                    return false;
                }
                PocketMessage.CheckMessageLength(length);
                if (!CanSendPartialMessage && available < length)
                {
                    return true;
                }
                LeftoverBytes = length;
            }

            int count = (int)Math.Min(LeftoverBytes, available);
            if (count == 0)
            {
                return true;
            }
            var piece = new byte[count];
            stream.ReadExactly(piece, 0, count);
            LeftoverBytes -= count;
            bool drop = DropLeftover;
            if (LeftoverBytes == 0)
            {
                DropLeftover = false;
            }

            var peer = Peer;
            if (!drop && peer != null)
            {
                peer.Send(piece, 0, count);
            }
            return true;
        }

        /// <summary>
        /// Ends the relay of this side.
        /// </summary>
        public virtual void Close()
        {
            Clear();
        }

        /// <summary>
        /// Forgets the peer and any message in progress, and hands the connection back to Comm
        /// message processing.
        /// </summary>
        public void Clear()
        {
            Peer = null;
            LeftoverBytes = 0;
            DropLeftover = false;
            if (Local.UserContext is CommContext context && context.RemoteControlContext == this)
            {
                context.RemoteControlContext = null;
            }
        }

        protected virtual bool IsSupportedMessageSignature(int signature)
        {
            return signature == PocketCommSignature;
        }
    }
}
