namespace Dratavo.IoT.Protocols.Stacks.MqttRpc.Utilities
{
    /// <summary>
    /// Represents the type of error that occurred during an MQTT RPC operation.
    /// </summary>
    public enum MqttRpcErrorType
    {
        /// <summary>
        /// No error occurred.
        /// </summary>
        None,
        
        /// <summary>
        /// The operation timed out.
        /// </summary>
        Timeout,

        /// <summary>
        /// The client is disconnected from the MQTT broker.
        /// </summary>
        ClientDisconnected,
        
        /// <summary>
        /// An unspecified generic failure occurred.
        /// </summary>
        GenericFailure
    }
}
