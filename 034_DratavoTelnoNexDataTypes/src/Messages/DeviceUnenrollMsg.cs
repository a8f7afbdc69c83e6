/*
 * Carries an unenroll notice as a device id and a free-form extra info string, both logged. They
 * are written and read as two Dratavo strings in that order, and Clear sets both back to null.
 */
using System.Security.Cryptography;
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DataTypes.Messages
{
	public class DeviceUnenrollMsg : Message
	{
		[MessageLog]
		public string DeviceId { get; set; }

		[MessageLog]
		public string ExtraInfo { get; set; }

		public DeviceUnenrollMsg() : base((int)MessageType.DeviceUnenroll) { }

		public override void Clear()
		{
			base.Clear();
			DeviceId = null;
			ExtraInfo = null;
		}

		protected override void SerializePayload(DratavoStreamWriter writer)
		{
			writer.WriteDratavoString(DeviceId);
			writer.WriteDratavoString(ExtraInfo);
		}

		protected override void DeserializePayload(DratavoStreamReader reader)
		{
			DeviceId = reader.ReadDratavoString();
			ExtraInfo = reader.ReadDratavoString();
		}
	}
}
