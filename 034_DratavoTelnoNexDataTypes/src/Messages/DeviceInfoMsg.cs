/*
 * Carries a device snapshot plus an opaque package-list blob, both marked for logging. The
 * snapshot object is created once and refilled on each read.
 */
using System.Security.Cryptography;
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DataTypes.Messages
{
	public class DeviceInfoMsg : Message
	{
		[MessageLog]
		public Snapshot Snapshot { get; private set; }

		[MessageLog]
		public byte[] PackageList { get; set; }

		public DeviceInfoMsg() : base((int)MessageType.DeviceInfo)
		{
			Snapshot = new Snapshot();
		}

		public override void Clear()
		{
			base.Clear();
			Snapshot.Clear();
			PackageList = null;
		}

		protected override void SerializePayload(DratavoStreamWriter writer)
		{
			writer.Write(Snapshot);
			writer.WriteBlob(PackageList);
		}

		protected override void DeserializePayload(DratavoStreamReader reader)
		{
			// Reading treats the snapshot as a Dratavo string, so the writer's Snapshot overload
			// has to emit that same form.
			Snapshot.Deserialize(reader.ReadDratavoString());
			PackageList = reader.ReadBlob();
		}
	}
}
