/*
 * Message shape for an alert: a method name plus an RpcAlert payload written under the JSON key
 * params.
 */
using System.Text.Json.Serialization;
using Dratavo.IoT.Simulators.Common.JsonExtensions;
using Dratavo.IoT.Simulators.Common.MQTT;

namespace Dratavo.IoT.Simulators.MqttRpc.Zebra.Model
{
    internal class ZebraAlert : Message
    {
        public string? method;

        [JsonPropertyName("params")]
        [DisallowNull("params")]
        public RpcAlert? parameters;
    }
}
