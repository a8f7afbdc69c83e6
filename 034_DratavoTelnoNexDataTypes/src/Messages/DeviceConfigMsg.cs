/*
 * Carries a device configuration as a key string and is always signed. On write the configuration
 * becomes a single Dratavo string, and on read that string is parsed back into the existing
 * Configuration object.
 */
using System.Security.Cryptography;
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DataTypes.Messages
{
	public class DeviceConfigMsg : Message
	{
		public DratavoKeyString Configuration { get; private set; }

		public DeviceConfigMsg() : base((int)MessageType.DeviceConfig)
		{
			// Message contains sensitive information. It should be encrypted and signed.
			SignMessage = true;

			Configuration = new DratavoKeyString();
		}

		public override void Clear()
		{
			base.Clear();
			Configuration.Clear();
		}

		protected override void SerializePayload(DratavoStreamWriter writer) => writer.WriteDratavoString(Configuration.Serialize());

		/// <summary>
		/// Reading fills the instance made in the constructor, so Configuration is never replaced.
		/// </summary>
		protected override void DeserializePayload(DratavoStreamReader reader) => Configuration.Deserialize(reader.ReadDratavoString());
	}
}
