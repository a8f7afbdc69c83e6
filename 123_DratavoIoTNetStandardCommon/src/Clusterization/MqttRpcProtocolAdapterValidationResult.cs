namespace Dratavo.IoT.NetStandardCommon.Clusterization
{
    /// <summary>
    /// Describes the validation result of MQTT RPC command adapter.
    /// </summary>
    public class MqttRpcProtocolAdapterValidationResult : ProtocolAdapterValidationResult
    {
        /// <summary>
        /// This property decides whether the MQTT RPC ingress shall use tenant-id-prefixed-topic format.
        /// </summary>
        public bool UseTenantIdPrefix { get; set; }
    }
}
