/*
 * Maps the JSON "TenantId" field to TenantIdLegacy, which is separate from the TenantId property
 * on the base settings.
 */
using System.Text.Json.Serialization;
using Dratavo.IoT.Protocols.Stacks.Mqtt.Utilities;

namespace Dratavo.IoT.Protocols.Stacks.MqttRpc
{
    public class MqttRpcSettings : MqttSettings
    {
        [JsonPropertyName("TenantId")]
        public string? TenantIdLegacy { get; set; }
    }
}
