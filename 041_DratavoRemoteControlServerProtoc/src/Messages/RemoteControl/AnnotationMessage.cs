using Dratavo.Comm.Protocol;
using Dratavo.Comm.Protocol.RemoteControl;
using System;

namespace Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl
{
    /// <summary>
    /// This class represents Annotation messages. This is a base class for all annotation messages like Annotation Start Message, Stop Message, Pen Mode Message etc.
    /// </summary>
    public class AnnotationMessage : RemoteControlMessage
    {
        /// <summary>
        /// Gets or sets the CommandId. This ID signifies what command needs to be performed on Player.
        /// </summary>
        /// <value>The command id.</value>
        public AnnotationMessageType CommandId { get; set; }

        /// <summary>
        /// Initializes an instance with the message type preset.
        /// </summary>
        public AnnotationMessage()
            : base(MessageType.PC_ANNOTATION)
        {
        }

        /// <summary>
        /// Deserializes the payload.
        /// </summary>
        /// <param name="reader">The stream with which to deserialize with.</param>
        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // The first payload byte is the command. Enum.ToObject accepts any byte, even one with
            // no named member, so an unknown command does not throw here.
            CommandId = (AnnotationMessageType)Enum.ToObject(typeof(AnnotationMessageType), reader.ReadByte());
            // This checks the length of the whole underlying stream, not the bytes left to read. A
            // payload holding only the command byte skips the subclass read, and the subclass
            // fields keep their defaults.
            if (reader.BaseStream.Length > 1)
            {
                // Subclasses read their fields here, right after the command byte and in the same
                // order that SerializeAnnotationPayload writes them.
                this.DeserializeAnnotationPayload(reader);
            }
        }

        /// <summary>
        /// Serializes the payload.
        /// </summary>
        /// <param name="writer">The stream with which to serialize with.</param>
        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            writer.Write((byte)CommandId);
            // The command byte always comes first. Subclass fields follow it, and the reader
            // expects exactly this layout.
            this.SerializeAnnotationPayload(writer);
        }

        /// <summary>
        /// Deserializes the annotation payload.
        /// </summary>
        /// <param name="reader">The stream with which to deserialize the payload with.</param>
        public virtual void DeserializeAnnotationPayload(DratavoStreamReader reader)
        {
            // Messages that carry nothing beyond the command byte keep this empty body.
            return;
        }

        /// <summary>
        /// Serializes the annotation payload.
        /// </summary>
        /// <param name="writer">The stream with which to serialize the payload with.</param>
        public virtual void SerializeAnnotationPayload(DratavoStreamWriter writer)
        {
            return;
        }
    }
}
