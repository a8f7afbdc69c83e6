using Dratavo.Comm.Protocol;
using Dratavo.Comm.Protocol.RemoteControl;
using System;

namespace Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl
{
    /// <summary>
    /// This class represents the Dos Empty Folder Message. This is a request from client to empty the folder and its children.
    /// </summary>
    public class DosEmptyFolderMessage : RemoteControlMessage
    {
        /// <summary>
        /// Gets or sets the path.
        /// </summary>
        /// <value>The file path</value>
        public string FilePath { get; set; }

        /// <summary>
        /// Initializes an instance with the message type preset.
        /// </summary>
        public DosEmptyFolderMessage()
            : base(MessageType.PC_DOS_EMPTY_FOLDER)
        {
        }

        /// <summary>
        /// Deserializes the payload.
        /// </summary>
        /// <param name="reader">The stream with which to deserialize with.</param>
        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            if (reader is null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            // The payload is a single path string, with the same layout as the delete-folder
            // message.
            this.FilePath = reader.ReadDratavoString();
        }

        /// <summary>
        /// Serializes the payload.
        /// </summary>
        /// <param name="writer">The stream with which to serialize with.</param>
        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            if (writer is null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            // Only the path is written. The reader takes exactly one string back.
            writer.WriteDratavoString(this.FilePath);
        }
    }
}
