/*
 * Defines message type 25 carrying one opaque byte array, written and read as a single blob, with
 * a switch between Fastest compression and none.
 */
using Dratavo.Comm.Protocol;
using System.IO.Compression;

namespace CommCommon
{
	public class OrchestrationWrapped : Message
	{
		public byte[] wrapped { get; set; }

		public OrchestrationWrapped() : base(25)
		{
			Clear();
		}

		public void SetCompression(bool compression)
		{
			if (compression)
				CompressionLevel = CompressionLevel.Fastest;
			else
				CompressionLevel = CompressionLevel.NoCompression;
		}

		public override void Process()
		{
			base.Process();
		}

		protected override void SerializePayload(DratavoStreamWriter writer)
		{
			writer.WriteBlob(wrapped);
		}

		protected override void DeserializePayload(DratavoStreamReader reader)
		{
			wrapped = reader.ReadBlob();
		}

		public override string ToString()
		{
			// Returns a fixed name, so logging this message never prints the bytes.
			return "OrchestrationWrapped";
		}
	}
}
