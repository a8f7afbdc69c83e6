/*
 * Carries a script for a device and its result, and is always signed. Three booleans and a
 * one-byte script type share one packed uint flags field. That field goes out whole, after the
 * script text and before the response code and response blob.
 */
using System.Security.Cryptography;
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DataTypes.Messages
{
	public class DeviceScriptMsg : Message
	{
		public string Script { get; set; }

		public bool RequireResponse
		{
			// Each flag property tests or sets one bit of m_flags: bit value 1 for a required
			// response, 2 for app control and 8 for a profile report.
			get => Extension.TestBit(m_flags, REQUIRERESPONSEBIT);
			set => Extension.SetBit(ref m_flags, REQUIRERESPONSEBIT, value);
		}

		public bool DisableAppControl
		{
			get => Extension.TestBit(m_flags, DISABLEAPPCONTROLBIT);
			set => Extension.SetBit(ref m_flags, DISABLEAPPCONTROLBIT, value);
		}

		public bool RequireProfileReport
		{
			get => Extension.TestBit(m_flags, REQUIREPROFILEREPORTBIT);
			set => Extension.SetBit(ref m_flags, REQUIREPROFILEREPORTBIT, value);
		}

		public byte ScriptType
		{
			// The script type sits in bits 16 to 23; for m_flags 0x00030009 the getter returns 3,
			// and RequireResponse and RequireProfileReport both read true.
			get  => (byte)((m_flags >> 16) & 0xFF);
			set => m_flags |= (uint)(value << 16);
		}

		public int ResponseCode { get; set; }

		public byte[] Response { get; set; }

		public DeviceScriptMsg() : base((int)MessageType.DeviceScript) => SignMessage = true;

		public override void Clear()
		{
			base.Clear();
			Script = null;
			m_flags = 0;
			ResponseCode = 0;
			Response = null;
		}

		protected override void SerializePayload(DratavoStreamWriter writer)
		{
			writer.WriteDratavoString(Script);
			writer.Write(m_flags);
			writer.Write(ResponseCode);
			writer.WriteBlob(Response);
		}

		protected override void DeserializePayload(DratavoStreamReader reader)
		{
			Script = reader.ReadDratavoString();
			m_flags = reader.ReadUInt32();
			ResponseCode = reader.ReadInt32();
			Response = reader.ReadBlob();
		}

		private const uint REQUIRERESPONSEBIT = 1;
		private const uint DISABLEAPPCONTROLBIT = 2;
		private const uint REQUIREPROFILEREPORTBIT = 8;
		private uint m_flags;
	}
}
