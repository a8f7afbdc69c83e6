using System;

namespace Dratavo.Comm.Protocol.RemoteControl
{
    /// <summary>
    /// Message class for PocketCommProtocol
    /// </summary>
    public class PocketCommMsg : PocketMessage
    {
        /// <summary>
        /// PocketComm message signature
        /// </summary>
        public const byte PocketCommMessageSignature = 214;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="type">Message classifier</param>
        public PocketCommMsg(MessageType type = MessageType.PC_UNDEF) : base((int)type)
        {
        }

        /// <summary>
        /// Message signature
        /// </summary>
        public override int Signature
        {
            get { return PocketCommMessageSignature; }
        }

        /// <summary>
        /// Message type
        /// </summary>
        public MessageType Type
        {
            get { return (MessageType)this.MessageType; }
            set { this.MessageType = (int)value; }
        }

        /// <summary>
        /// Converts this object to a string.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            // The output looks like JSON but shows only the payload length, not its contents, e.g.
            // "PocketCommMsg":{"Type":"PC_UNDEF","Payload":0}.
            return string.Format("\"{0}\":{{\"Type\":\"{1}\",\"Payload\":{2}}}",
                GetType().Name, Type, InternalPayload?.Length ?? 0);
        }

        /// <summary>
        /// Converts current instance to T
        /// </summary>
        internal T ConvertTo<T>()
            where T : PocketCommMsg, new()
        {
            var msg = new T();
            // Only the type is copied; the signature comes from the derived type's own override.
            msg.MessageType = this.MessageType;

            // Payloads that are null or empty are skipped, so the new message keeps its default
            // fields.
            if (InternalPayload?.Length > 0)
            {
                // The payload is lent to the new message only while it decodes its own fields,
                // then taken away so it is not kept after conversion.
                msg.InternalPayload = InternalPayload;
                msg.DeserializePayload();
                msg.InternalPayload = null;
            }

            return msg;
        }
    }
}
