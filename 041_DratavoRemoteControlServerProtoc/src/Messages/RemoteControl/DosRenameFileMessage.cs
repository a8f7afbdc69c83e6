using Dratavo.Comm.Protocol;
using Dratavo.Comm.Protocol.RemoteControl;
using System;

namespace Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl
{
    /// <summary>
    /// This class represents the Dos Rename File Message. The message is sent from the server to client in order to rename the file on the Device.
    /// </summary>
    public class DosRenameFileMessage : RemoteControlMessage
    {
        /// <summary>
        /// Gets or sets the name of the original file.
        /// </summary>
        /// <value>The name of the original file.</value>
        public string OrigName { get; set; }

        /// <summary>
        /// Gets or sets the name of the new file.
        /// </summary>
        /// <value>The name of the new file.</value>
        public string NewName { get; set; }

        /// <summary>
        /// Initializes an instance with the message type preset.
        /// </summary>
        public DosRenameFileMessage()
            : base(MessageType.PC_DOS_RENAME)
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

            // The original name comes first and the new name second. Swapping these reads or
            // writes would rename in the wrong direction without any error.
            this.OrigName = reader.ReadDratavoString();
            this.NewName = reader.ReadDratavoString();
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

            // This order must match DeserializePayload: the original name first, then the new
            // name.
            writer.WriteDratavoString(this.OrigName);
            writer.WriteDratavoString(this.NewName);
        }
    }
}
