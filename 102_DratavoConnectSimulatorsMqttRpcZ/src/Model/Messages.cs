namespace Dratavo.Connect.Simulators.MqttRpc.Zebra.Model
{
    /// <summary>
    /// Kinds of MQTT-RPC message a Zebra printer exchanges; the lower-case names are the last
    /// segment of its topics ({tenant}/{device}/{kind}) and the method of its connected message.
    /// </summary>
    public static class Messages
    {
        public enum MessageType
        {
            connected,
            command,
            response,
            notification
        }
    }
}
