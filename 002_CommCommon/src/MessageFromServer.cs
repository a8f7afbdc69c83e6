/*
 * Defines message type 24 carrying a client id, a text payload and an ack id, written and read in
 * that order.
 */
using Dratavo.Comm.Protocol;
using System.IO.Compression;

namespace CommCommon
{
	public class MessageFromServer : Message
	{
		[MessageLog]
		public string cid { get; set; }

		public string aMessage { get; set; }

		public uint ackid { get; set; }

		public MessageFromServer() : base(24)
		{
			Clear();
		}

		public void SetCompression(bool compression)
		{
			// True selects Fastest compression, false turns compression off.
			if (compression) CompressionLevel = CompressionLevel.Fastest;
			else CompressionLevel = CompressionLevel.NoCompression;
		}

		public override void Process() {
			base.Process();
		}

		protected override void SerializePayload(DratavoStreamWriter writer)
		{
            writer.WriteDratavoString(cid);
            writer.WriteDratavoString(aMessage);
			writer.Write(ackid);
        }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            cid = reader.ReadDratavoString();
            aMessage = reader.ReadDratavoString();
			ackid = reader.ReadUInt32();
        }
	}
}
