using Dratavo.Comm.Protocol;
using Dratavo.Comm.Protocol.RemoteControl;
using System;

namespace Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl
{
    /// <summary>
    /// This class represents the Dos Delete Folder Message. It is sent from the Server to the client in order to delete folder and its children.
    /// </summary>
    public class DosDeleteFolderMessage : RemoteControlMessage
    {
        /// <summary>
        /// Gets or sets the path of the file being removed.
        /// </summary>
        /// <value>The path of the folder.</value>
        public string FilePath { get; set; }

        /// <summary>
        /// Initializes an instance with the message type preset.
        /// </summary>
        public DosDeleteFolderMessage()
            : base(MessageType.PC_DOS_RMDIR)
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

            // The whole payload is this one path string.
            this.FilePath = reader.ReadDratavoString();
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

            // Only the path is sent, so the same layout serves both sides.
            writer.WriteDratavoString(this.FilePath);
        }
    }
}
