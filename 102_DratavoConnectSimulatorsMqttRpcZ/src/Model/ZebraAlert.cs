/*
 * Shapes an alert message with a method name, typed RpcAlert parameters under "params", and a
 * PrintEvent under "data". Its error fields use the capitalized JSON keys "ErrorCode" and
 * "ErrorStatus".
 */
using Dratavo.Connect.Simulators.Common.Mqtt;
using System.Text.Json.Serialization;
using JsonExtensions = Dratavo.Connect.Simulators.Common.JsonExtensions;

// ReSharper disable InconsistentNaming
namespace Dratavo.Connect.Simulators.MqttRpc.Zebra.Model

{
    internal class ZebraAlert : Message
    {
        public string method;

        [JsonPropertyName("params")]
        [JsonExtensions.DisallowNull("params")]
        public RpcAlert parameters;

        [JsonPropertyName("data")]
        public PrintEvent data;

        [JsonPropertyName("ErrorCode")]
        public string errorCode;

        [JsonPropertyName("ErrorStatus")]
        public string errorStatus;
    }
}
