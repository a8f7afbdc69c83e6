namespace Dratavo.IoT.NetStandardCommon.Clusterization
{
    /// <summary>
    /// Adds the MQTT-specific prefix flag to the common validation result.
    /// </summary>
    public class MqttProtocolAdapterValidationResult: ProtocolAdapterValidationResult
    {
        /// <summary>
        /// This property decides whether the MQTT ingress shall use tenant-id-prefixed-topic format.
        /// </summary>
        public bool UseTenantIdPrefix { get; set; }
    }
}
