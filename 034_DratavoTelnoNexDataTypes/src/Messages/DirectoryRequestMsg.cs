/*
 * Carries a directory authentication or password-change request. The payload is the request type
 * as one byte, a fixed 8-byte salt, an encrypted blob, then the device id. Salt is allocated once
 * and filled in place when reading.
 */
using System.Security.Cryptography;
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DataTypes.Messages
{
	public class DirectoryRequestMsg : Message
	{
		public enum DirectoryRequestType
		{
			Authenticate,
			ChangePassword,
			AuthenticateBySimple,
			AuthenticateNone,
			AuthenticateByToken,
		}

		public const int SizeOfSalt = 8;

		[MessageLog]
		public DirectoryRequestType RequestType { get; set; }

		[MessageLog]
		public string DeviceId { get; set; }

		public byte[] Salt { get; private set; }

		public byte[] EncryptedData { get; set; }

		public DirectoryRequestMsg() : base((int)MessageType.DirectoryRequest) => Salt = new byte[SizeOfSalt];

		public override void Clear()
		{
			base.Clear();
			DeviceId = null;
			EncryptedData = null;
		}

		protected override void SerializePayload(DratavoStreamWriter writer)
		{
			// Sent as a single byte, so request type values must stay below 256.
			writer.Write((byte)RequestType);
			writer.Write(Salt, 0, SizeOfSalt);
			writer.WriteBlob(EncryptedData);

			writer.WriteDratavoString(DeviceId);
		}

		protected override void DeserializePayload(DratavoStreamReader reader)
		{
			RequestType = (DirectoryRequestType)reader.ReadByte();
			// Reads exactly SizeOfSalt bytes into the existing array rather than allocating a new
			// one.
			reader.Read(Salt, 0, SizeOfSalt);
			EncryptedData = reader.ReadBlob();

			DeviceId = reader.ReadDratavoString();
		}
	}
}
