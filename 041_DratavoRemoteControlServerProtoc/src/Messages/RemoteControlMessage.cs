using Dratavo.Comm.Protocol;
using Dratavo.Comm.Protocol.RemoteControl;





namespace Dratavo.RemoteControl.Server.Protocol.Messages
{
    /// <summary>
    ///     Base class for messages transmitted using THIN.Comm.RC protocol.
    /// </summary>
    public class RemoteControlMessage : PocketCommMsg
    {
        /// <summary>
        ///     Default constructor that uses an undefined message type.
        /// </summary>
        public RemoteControlMessage()
            : this((MessageType) (-1))
        {
        }

        /// <summary>
        ///     Non-default constructor that sets the message type.
        /// </summary>
        public RemoteControlMessage(MessageType type)
            : base(type)
        {
        }

        /// <summary>
        ///     True when the header carries a non-zero error code.
        /// </summary>
        public bool HasErrorCode => ErrorCode != 0;

        /// <summary>
        /// The writer is disposed when serialization ends; subclasses write only through the
        /// overload.
        /// </summary>
        protected override void SerializePayload()
        {
            using (var writer = new DratavoStreamWriter(Payload))
            {
                SerializePayload(writer);
            }
        }

        protected virtual void SerializePayload(DratavoStreamWriter writer)
        {
            // No payload by default.
        }

        protected virtual void DeserializePayload(DratavoStreamReader reader)
        {
            // No payload by default.
        }

        protected override void DeserializePayload()
        {
            using (var reader = new DratavoStreamReader(Payload))
            {
                DeserializePayload(reader);
            }
        }
    }
}
