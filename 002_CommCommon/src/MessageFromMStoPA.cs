/*
 * A message carrying a cid, a text and an ackid, written to and read from a Dratavo stream in one
 * fixed field order, with optional compression.
 */
using Dratavo.Comm.Protocol;
using System.Diagnostics;
using System.IO.Compression;

namespace CommCommon
{
    public class MessageFromMStoPA : Message
    {
        [MessageLog()]
        public string cid { get; set; }
        public string aMessage { get; set; }
        public uint ackid { get; set; }
        public MessageFromMStoPA() : base(24)
        {
            Clear();
        }
        /// <summary>
        /// True selects the Fastest compression level and false selects NoCompression.
        /// </summary>
        public void SetCompression(bool compression)
        {
            if (compression)
                this.CompressionLevel = CompressionLevel.Fastest;
            else
                this.CompressionLevel = CompressionLevel.NoCompression;
        }
        public override void Process()
        {
            base.Process();
        }
        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            writer.WriteDratavoString(this.cid);
            writer.WriteDratavoString(this.aMessage);
            writer.Write(this.ackid);
        }
        /// <summary>
        /// Reads fields in the same order SerializePayload writes them: cid, then aMessage, then
        /// ackid as a 32-bit unsigned integer.
        /// </summary>
        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            this.cid = reader.ReadDratavoString();
            this.aMessage = reader.ReadDratavoString();
            this.ackid = reader.ReadUInt32();
        }
    }
}
