using Dratavo.Comm.Protocol;
using Dratavo.Comm.Protocol.RemoteControl;
using System;

namespace Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl
{
    /// <summary>
    /// This class represents the Dos Compress File Message. It carries a compress or decompress command for a file.
    /// </summary>
    public class DosCompressFileMessage : RemoteControlMessage
    {
        /// <summary>
        /// Gets or sets the path of the file being compressed or decompressed.
        /// </summary>
        /// <value>The path of the folder.</value>
        public string FilePath { get; set; }

        /// <summary>
        /// Gets or sets the command type, can be: compress or decompress.
        /// </summary>
        /// <value>The command type</value>
        public CompressionCommandTypes Command { get; set; }

        /// <summary>
        /// Initializes an instance with the message type preset.
        /// </summary>
        public DosCompressFileMessage()
            : base(MessageType.PC_DOS_ZIP_FILE)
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

            // The command byte is cast with no range check, so an unknown value passes through
            // unchanged.
            Command = (CompressionCommandTypes)reader.ReadByte();

            // The path is read only when there is no error code or the error code is zero. For an
            // error reply the payload stops after the command byte, and FilePath stays at its
            // previous value.
            if ((!this.HasErrorCode) || (this.ErrorCode == 0))
            {
                this.FilePath = reader.ReadDratavoString();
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

            // Writing always sends both the command and the path, whatever ErrorCode holds.
            writer.Write((byte)Command);
            writer.WriteDratavoString(this.FilePath);
        }
    }
}
