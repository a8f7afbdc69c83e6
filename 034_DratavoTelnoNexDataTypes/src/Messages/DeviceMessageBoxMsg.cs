/*
 * Carries a text message for a device, with a message type code and a display time in seconds. It
 * is written and read back as two ints followed by the string.
 */
using System.Security.Cryptography;
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DataTypes.Messages
{
	public class DeviceMessageBoxMsg : Message
	{
		public int TypeOfMessage { get; set; }

		public int DisplayTimeInSeconds { get; set; }

		[MessageLog]
		public string Message { get; set; }

		public DeviceMessageBoxMsg() : base((int)MessageType.DeviceMessage) { }

		protected override void SerializePayload(DratavoStreamWriter writer)
		{
			writer.Write(TypeOfMessage);
			writer.Write(DisplayTimeInSeconds);
			writer.WriteDratavoString(Message);
		}

		protected override void DeserializePayload(DratavoStreamReader reader)
		{
			TypeOfMessage = reader.ReadInt32();
			DisplayTimeInSeconds = reader.ReadInt32();
			Message = reader.ReadDratavoString();
		}
	}
}
