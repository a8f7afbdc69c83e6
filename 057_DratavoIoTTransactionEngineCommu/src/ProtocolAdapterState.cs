/*
 * Reports a protocol adapter's connection status and its descriptive details, such as address,
 * type, version and cluster weight.
 */
namespace Dratavo.IoT.TransactionEngine.Communication
{
    public class ProtocolAdapterState
    {
        public string? ProtocolAdapterId { get; set; }

        public string? IpAddress { get; set; }

        public bool IsConnected { get; set; }

        public string? PaType { get; set; }

        public string? Version { get; set; }

        /// <summary>
        /// Defaults to false when the sender omits it.
        /// </summary>
        public bool MqttPa25HasLegacyTenantIdToggle { get; set; } = false;

        public string? OverridePaName { get; set; }

        public double? ClusterPaWeight { get; set; }

        public string? WebhookReceiverAddress { get; set; }

        public override string ToString()
        {
            // Only the id and connection state are logged; the other fields are left out.
            return $"{nameof(ProtocolAdapterState)} #Id:{ProtocolAdapterId} IsConnected:{IsConnected}";
        }
    }
}
