/*
 * Carries a package count and an opaque package-list blob. The payload is the count as an int
 * followed by the blob, and reading takes them back in that same order; nothing here checks the
 * count against the blob.
 */
using System.Security.Cryptography;
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DataTypes.Messages
{
	public class DeltaPackageListMsg : Message
	{
		[MessageLog]
		public int Packages { get; set; }

		public byte[] PackageList { get; set; }

		public DeltaPackageListMsg() : base((int)MessageType.DeltaPackageList) { }

		public override void Clear()
		{
			base.Clear();
			Packages = 0;
			PackageList = null;
		}

		protected override void SerializePayload(DratavoStreamWriter writer)
		{
			writer.Write(Packages);
			writer.WriteBlob(PackageList);
		}

		protected override void DeserializePayload(DratavoStreamReader reader)
		{
			Packages = reader.ReadInt32();
			PackageList = reader.ReadBlob();
		}
	}
}
