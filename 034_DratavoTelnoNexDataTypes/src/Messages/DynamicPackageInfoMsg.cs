/*
 * Wraps a single RmlJobData as the whole payload and hands writing, reading and clearing to that
 * object, which is created once and reused across reads.
 */
using System.Security.Cryptography;
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DataTypes.Messages
{
	public class DynamicPackageInfoMsg : Message
	{
		public RmlJobData JobData { get; private set; }

		public DynamicPackageInfoMsg() : base((int)MessageType.DynamicPackageInfo)
		{
			JobData = new RmlJobData();
		}

		public override void Clear()
		{
			base.Clear();
			JobData.Clear();
		}

		protected override void SerializePayload(DratavoStreamWriter writer) => JobData.Serialize(writer);

		protected override void DeserializePayload(DratavoStreamReader reader) => JobData.Deserialize(reader);
	}
}
