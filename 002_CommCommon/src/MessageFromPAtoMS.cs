/*
 * Defines message type 22 with nine string ids, a list of uint ids, an input JSON string and an
 * ack id. SerializePayload and DeserializePayload use the same fixed order, so a field added,
 * removed or moved must change both. After reading, empty pid, rid, did, opid and opr become null;
 * the other strings stay as read.
 */
using Dratavo.Comm.Protocol;
using System.IO.Compression;
using System.Text.Json;
using System.Xml.Serialization;

namespace CommCommon
{
	public class MessageFromPAtoMS : Message
	{
		[MessageLog]
		public string cid { get; set; }
		[MessageLog]
		public string mid { get; set; }
		[MessageLog]
		public string did { get; set; }
		[MessageLog]
		public string dpid { get; set; }
		[MessageLog]
		public string pid { get; set; }
		public string rid { get; set; }
		public string eid { get; set; }
		[MessageLog]
		public string opid { get; set; }
		[MessageLog]
		public string opr { get; set; }
		[MessageLog]
		public byte pr { get; set; }
		public List<uint> trids { get; set; }
		[MessageLog]
		public string inputNgJson { get; set; }
		public uint ackid { get; set; }
		/// <summary>
		/// The number passed to the base is the message type, distinct from the 23 to 28 used by
		/// the other messages here.
		/// </summary>
		public MessageFromPAtoMS() : base(22)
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
            writer.WriteDratavoString(mid);
            writer.WriteDratavoString(did);
            writer.WriteDratavoString(dpid);
            writer.WriteDratavoString(pid);
            writer.WriteDratavoString(rid);
            writer.WriteDratavoString(eid);
            writer.WriteDratavoString(opid);
            writer.WriteDratavoString(opr);
			// Sent as a JSON string, e.g. [1,2] becomes "[1,2]"; a null list becomes "null", which
			// reads back as null.
			var jt = JsonSerializer.Serialize(trids);
            writer.WriteDratavoString(jt);
			writer.WriteDratavoString(inputNgJson);
            writer.Write(ackid);
        }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            cid = reader.ReadDratavoString();
            mid = reader.ReadDratavoString();
            did = reader.ReadDratavoString();
            dpid = reader.ReadDratavoString();
            pid = reader.ReadDratavoString();
            rid = reader.ReadDratavoString();
            eid = reader.ReadDratavoString();
            opid = reader.ReadDratavoString();
            opr = reader.ReadDratavoString();
            var jt = reader.ReadDratavoString();
            trids = JsonSerializer.Deserialize<List<uint>>(jt); 
            inputNgJson = reader.ReadDratavoString();
            ackid = reader.ReadUInt32();
			// An empty string read here becomes null, e.g. pid "" turns into null.
			if (pid == "") pid = null;
			if (rid == "") rid = null;
			if (did == "") did = null;
			if (opid == "") opid = null;
			if (opr == "") opr = null;
		}
	}
}
