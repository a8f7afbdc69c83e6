/*
 * Models the connected notification as a Message with a method name and ConnectedMessageInfo
 * parameters under the JSON key "params". That key carries the project's DisallowNull attribute.
 */
using Dratavo.Connect.Protocols.Stacks.MqttRpc.Utilities;
using Dratavo.Connect.Simulators.Common.Mqtt;
using System.Text.Json.Serialization;
using JsonExtensions = Dratavo.Connect.Simulators.Common.JsonExtensions;
// ReSharper disable InconsistentNaming

namespace Dratavo.Connect.Simulators.MqttRpc.Zebra.Model
{
    internal class ZebraConnectedMessage : Message
    {
        public string method;

        [JsonPropertyName("params")]
        [JsonExtensions.DisallowNull("params")]
        public ConnectedMessageInfo parameters { get; set; }

    }
}
