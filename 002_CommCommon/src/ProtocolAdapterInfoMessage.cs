/*
 * Defines message type 23 describing a protocol adapter. Seven fields are written in a fixed
 * order, with Version last among them despite where it is declared, followed by three optional
 * strings. Reading the optional strings is wrapped so a shorter payload from an older sender logs
 * a warning instead of failing the whole read. ClusterPaWeight has no null on the wire: null goes
 * out as -1, and any value read that is not above zero comes back as null.
 */
using Serilog;
using Dratavo.Comm.Protocol;
using Dratavo.Connect.Common.Logging;

namespace CommCommon
{
	public class ProtocolAdapterInfoMessage : Message
	{
		private static readonly ILogger Log = new LazyLogger(typeof(ProtocolAdapterInfoMessage));
		
		[MessageLog]
        public string MessageId { get; set; }

        [MessageLog]
        public string Cid { get; set; }

		[MessageLog]
		public string PaType { get; set; }

		[MessageLog]
		public string Version { get; set; }

		[MessageLog]
		public bool MqttPa25HasLegacyTenantIdToggle { get; set; }

		[MessageLog]
		public string? OverridePaName { get; set; } = null;

		[MessageLog]
		public double? ClusterPaWeight { get; set; } = null;

		[MessageLog]
		public string WebhookReceiverAddress { get; set; } = null;

		[MessageLog]
		public string RuntimeIdentifier { get; set; } = null;

		[MessageLog]
		public string PaPurpose { get; set; } = null;

		public ProtocolAdapterInfoMessage() : base(23)
		{
			Clear();
		}

		protected override void SerializePayload(DratavoStreamWriter writer)
		{
            writer.WriteDratavoString(MessageId);
            writer.WriteDratavoString(Cid);
            writer.WriteDratavoString(PaType);
            writer.Write(MqttPa25HasLegacyTenantIdToggle);
            writer.WriteDratavoString(OverridePaName);
			// Null goes out as -1.
			writer.Write(ClusterPaWeight ?? -1);

			// handle backward compatibility in the order the properties are serialized, when adding new ones
            writer.WriteDratavoString(Version);
			writer.WriteDratavoString(WebhookReceiverAddress);
			writer.WriteDratavoString(RuntimeIdentifier);
			writer.WriteDratavoString(PaPurpose);
		}

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            MessageId = reader.ReadDratavoString();
            Cid = reader.ReadDratavoString();
            PaType = reader.ReadDratavoString();
            MqttPa25HasLegacyTenantIdToggle = reader.ReadBoolean();
            OverridePaName = reader.ReadDratavoString();
			var d = reader.ReadDouble();
			// Only positive values survive, e.g. -1 and 0 become null while 0.5 stays 0.5.
			ClusterPaWeight = d > 0 ? d : null;
            Version = reader.ReadDratavoString();

			// handle backward compatibility in the order the properties were serialized, when adding new ones
			DeserializeOptionalProperties(reader);
        }

		/// <summary>
		/// Any exception is caught; properties read before it keep their values and the rest are
		/// not assigned by this call.
		/// </summary>
		private void DeserializeOptionalProperties(DratavoStreamReader reader)
		{
			try
			{
				WebhookReceiverAddress = reader.ReadDratavoString();
				RuntimeIdentifier = reader.ReadDratavoString();
				PaPurpose = reader.ReadDratavoString();
			}
			catch (Exception)
			{
				Log.Warning("Failed to deserialize all properties of {Type}, PA is outdated and remote PA update will be performed", nameof(ProtocolAdapterInfoMessage));
			}
		}
	}
}
