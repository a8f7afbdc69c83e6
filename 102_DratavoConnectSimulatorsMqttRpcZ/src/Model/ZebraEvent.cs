/*
 * Event message with a method name and RpcAlert parameters under "params". Unlike ZebraAlert, it
 * has no data or error fields.
 */
using Dratavo.Connect.Simulators.Common.Mqtt;
using System.Text.Json.Serialization;
using JsonExtensions = Dratavo.Connect.Simulators.Common.JsonExtensions;

namespace Dratavo.Connect.Simulators.MqttRpc.Zebra.Model
{
    internal class ZebraEvent : Message
    {
        public string method;

        [JsonPropertyName("params")]
        [JsonExtensions.DisallowNull("params")]
        public RpcAlert parameters;
    }
}
