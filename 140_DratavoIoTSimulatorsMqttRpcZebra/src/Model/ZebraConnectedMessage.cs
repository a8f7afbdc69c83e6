/*
 * Message with a method name and a ConnectedMessageInfo payload written under the JSON key params,
 * because params is a C# keyword and cannot be the member name.
 */
using Dratavo.IoT.Protocols.Stacks.MqttRpc.Utilities;
using System.Text.Json.Serialization;
using Dratavo.IoT.Simulators.Common.JsonExtensions;
using Dratavo.IoT.Simulators.Common.MQTT;

namespace Dratavo.IoT.Simulators.MqttRpc.Zebra.Model
{
    internal class ZebraConnectedMessage : Message
    {
        public string? method;

        [JsonPropertyName("params")]
        [DisallowNull("params")]
        public ConnectedMessageInfo? parameters { get; set; }
    }
}
