/*
 * Carries a data request by type together with an opaque byte payload, written as the type's int
 * value and then a blob.
 */
using System.Security.Cryptography;
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DataTypes.Messages
{
	public class DeviceRequestDataMsg : Message
	{
		// Don't change the value as it is used for logging.
		public enum RequestDataType
		{
			/// <summary>
			/// These members travel as ints, so their order fixes the wire value: the first member,
			/// 0, is the default, and 1 to 3 follow in declaration order.
			/// </summary>
			Unknwon,
			GetKnoxCertificateList,
			GetKnoxCertificate,
			GetKnoxAttestationBlob,
		}

		public DeviceRequestDataMsg.RequestDataType RequestType { get; set; }

		public byte[] Data { get; set; }

		public DeviceRequestDataMsg() : base((int)MessageType.DeviceRequestData) { }

		public override void Clear()
		{
			base.Clear();
			Data = null;
		}

		protected override void SerializePayload(DratavoStreamWriter writer)
		{
			writer.Write((int)RequestType);
			writer.WriteBlob(Data);
		}

		protected override void DeserializePayload(DratavoStreamReader reader)
		{
			RequestType = (DeviceRequestDataMsg.RequestDataType)reader.ReadInt32();
			Data = reader.ReadBlob();
		}
	}
}
