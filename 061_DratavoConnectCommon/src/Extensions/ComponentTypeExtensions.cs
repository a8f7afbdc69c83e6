namespace Dratavo.Connect.Common.Extensions
{
    public static class ComponentTypeExtensions
    {
        /// <summary>
        /// Check if the ProtocolAdapter is a real-time protocol.
        /// </summary>
        /// <param name="componentType">The type of the ProtocolAdapter component to check.</param>
        /// <returns>True if the componentType is a real-time protocol.</returns>
        public static bool IsRealTimeProtocolAdapter(this ComponentType componentType)
        {
            // Only the two MQTT adapter types count as real-time. Any new real-time type has to be
            // added here.
            return componentType is ComponentType.MqttPA or ComponentType.MqttRpcPA;
        }
    }
}
