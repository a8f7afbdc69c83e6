namespace Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities
{
    /// <summary>
    /// Kind of connection the client uses; Alert and Retained sit beside plain request and response
    /// traffic.
    /// </summary>
    public enum MqttConnectionType
    {
        /// <summary>
        /// Regular request to the mqtt device.
        /// </summary>
        Request,
        /// <summary>
        /// Response from the mqtt device.
        /// </summary>
        Response,
        Alert,
        Retained,
    }

    /// <summary>
    /// MQTT-related constants.
    /// </summary>
    public static class MqttConstants
    {
        /// <summary>
        /// GUID of DRATAVO Connect Protocol SDK.
        /// </summary>
        public const string MQTT_SDK = "E1138DF8-B607-4463-8D70-347F702FEE14";
        /// <summary>
        /// GUID of DRATAVO PI-SENS.
        /// </summary>
        public const string PI_SENS = "99DADA38-26C2-41B2-841B-C7864677D0E7";
        /// <summary>
        /// GUID of Zebra Bluetooth Printer.
        /// </summary>
        public const string ZEBRA_BLUETOOTH = "FD8FDE96-70CF-475A-8672-744C3A46C735";
        /// <summary>
        /// GUID of DRATAVO Blue Mix.
        /// </summary>
        public const string BLUE_MIX = "B28B0FA5-CE25-43A2-8AD8-235C9608D119";
        /// <summary>
        /// GUID of Amazon Web Services AWSIoT.
        /// </summary>
        public const string AWS = "A855A9D1-8CFE-404F-9EDF-70569A0CC669";
    }
}
