/*
 * Holds five named GUID-format string constants with no logic or state.
 */
namespace Dratavo.IoT.Protocols.Stacks.Mqtt.Utilities
{
    /// <summary>
    /// Being const, each value is compiled into callers, so changing one requires rebuilding
    /// assemblies that reference it.
    /// </summary>
    public static class MqttConstants
    {
        public const string PI_SENS = "99DADA38-26C2-41B2-841B-C7864677D0E7";
        public const string AWS = "A855A9D1-8CFE-404F-9EDF-70569A0CC669";
        public const string BLUE_MIX = "B28B0FA5-CE25-43A2-8AD8-235C9608D119";
        public const string MQTT_SDK = "E1138DF8-B607-4463-8D70-347F702FEE14";
        public const string ZEBRA_BLUETOOTH = "FD8FDE96-70CF-475A-8672-744C3A46C735";
    }
}
