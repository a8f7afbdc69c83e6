/*
 * Names the kinds of MQTT RPC failure; None, the zero value, is the enum's default.
 */
namespace Dratavo.Connect.Protocols.Stacks.MqttRpc.Utilities
{
    public enum MqttRpcErrorType
    {
        None = 0,

        /// <summary>
        /// Members without explicit values count up from None, so Timeout is 1, ClientDisconnected
        /// 2 and GenericFailure 3.
        /// </summary>
        Timeout,

        ClientDisconnected,

        GenericFailure
    }
}
