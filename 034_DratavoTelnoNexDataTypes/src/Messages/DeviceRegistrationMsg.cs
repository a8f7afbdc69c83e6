/*
 * Carries a registration request naming the kind of party that registers (Device, Ap or Server)
 * plus a group id. The kind travels as its int value, followed by the group id string.
 */
using System.Security.Cryptography;
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DataTypes.Messages
{
	public class DeviceRegistrationMsg : Message
	{
		public enum RegType
		{
			None,
			Device,
			Ap,
			Server
		}

		[MessageLog]
		public RegType TypeOfRegistration { get; set; }

		[MessageLog]
		public string GroupId { get; set; }

		public DeviceRegistrationMsg() : base((int)MessageType.DeviceRegistration) { }

		protected override void SerializePayload(DratavoStreamWriter writer)
		{
			writer.Write((int)TypeOfRegistration);
			writer.WriteDratavoString(GroupId);
		}

		protected override void DeserializePayload(DratavoStreamReader reader)
		{
			TypeOfRegistration = (RegType)reader.ReadInt32();
			GroupId = reader.ReadDratavoString();
		}
	}
}
