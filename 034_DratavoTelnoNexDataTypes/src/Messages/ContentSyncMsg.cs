using System;
using System.Collections.Generic;
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DataTypes.Messages
{
    /// <summary>
    /// Starts or stops a content sync, listing the files to transfer by id and version.
    /// </summary>
    public class ContentSyncMsg : Message
    {
        public enum ContentSyncType
        {
            /// <summary>
            /// Values start at 1, so zero is not a valid command.
            /// </summary>
            Start = 1,
            Stop
        }

#pragma warning disable CA1815 // Override equals and operator equals on value types
        public struct ContentFileInfo
#pragma warning restore CA1815 // Override equals and operator equals on value types
        {
            public UInt32 FileId;       // Id of the file
            public Int32 VersionNo;     // Version No of the file
        }

        [MessageLog]
        public ContentSyncType Command { get; set; }
        [MessageLog]
        public int TotalFiles { get; set; }
        [MessageLog]
        public UInt64 TotalFileSize { get; set; }
        public Int32 BlockSize { get; set; }
        public List<ContentFileInfo> Files { get; private set; }

        #region Constructor

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ContentSyncMsg() : base((int)MessageType.ContentSync)
        {
            Files = new List<ContentFileInfo>();
        }

        #endregion

        #region Message overrides

        /// <summary>
        /// Clears all the fields for reuse of the message. This method is used for 
        /// re-using a message instead of always allocating a new one.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            // Clearing resets the command to Stop, not to zero.
            Command = ContentSyncType.Stop;
            TotalFiles = 0;
            TotalFileSize = 0;
            BlockSize = 0;
            Files.Clear();
        }

        /// <summary>
        /// Serializes the message specific fields
        /// </summary>
        /// <param name="writer">Writer to where the fields should be serialized.</param>
        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            writer.Write((Int32)Command);
            writer.Write(TotalFiles);
            // The total size uses the legacy 64-bit encoding and must be read with
            // ReadUInt64Legacy.
            writer.WriteLegacy(TotalFileSize);
            writer.Write(BlockSize);
            // Each file entry is a UInt32 id followed by an Int32 version.
            writer.Write(Files, (w, i) =>
            {
                w.Write(i.FileId);
                w.Write(i.VersionNo);
            });
        }

        /// <summary>
        /// Deserializes the message specific fields.
        /// </summary>
        /// <param name="reader">Reader from where the fields should be deserialized.</param>
        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            Command = (ContentSyncType)reader.ReadInt32();
            TotalFiles = reader.ReadInt32();
            TotalFileSize = reader.ReadUInt64Legacy();
            BlockSize = reader.ReadInt32();

            Files = reader.ReadList(r =>
            {
                var info = new ContentFileInfo();
                // The entries are read through the outer reader; they stay in step only while it
                // is the same reader passed in as r.
                info.FileId = reader.ReadUInt32();
                info.VersionNo = reader.ReadInt32();
                return info;
            });
        }

        #endregion
    }
}
