/*
 * Extends MqttSettings with one property that reads and writes the JSON key TenantId under the
 * name TenantIdLegacy.
 */
using Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Protocols.Stacks.MqttRpc
{
    public class MqttRpcSettings : MqttSettings
    {
        [JsonPropertyName("TenantId")]
        public string TenantIdLegacy { get; set; }
    }
}
