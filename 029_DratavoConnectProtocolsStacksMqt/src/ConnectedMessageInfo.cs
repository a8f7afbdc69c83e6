using System.Text.Json.Serialization;

namespace Dratavo.Connect.Protocols.Stacks.MqttRpc.Utilities
{
    /// <summary>
    /// Represents the payload received when an agent's peer-connected-message topic stored in the context has
    /// established an MQTT connection to the broker.
    /// This object contains API version information for both the agent and the Connect Service,
    /// as well as (optionally) other metadata about the established connection, such as a TenantId.
    /// </summary>
    public class ConnectedMessageInfo
    {
        /// <summary>
        /// Only System.Text.Json names are declared here, so Newtonsoft.Json would use the C#
        /// property names; the wire names mix underscores and hyphens and must match the device
        /// exactly.
        /// </summary>
        [JsonPropertyName("connected")]
        public bool Connected { get; set; }

        [JsonPropertyName("mqtt_api_version")]
        public int ApiVersion { get; set; }

        [JsonPropertyName("appl-name")]
        public string? ApplName { get; set; }

        [JsonPropertyName("appl-link_os_version")]
        public string? ApplLinkOsVersion { get; set; }

        [JsonPropertyName("device-product_name")]
        public string? DeviceProductName { get; set; }

        /// <summary>
        /// The two tenant ids are separate optional fields; either may be null when the device
        /// reports no tenant for that connection.
        /// </summary>
        [JsonPropertyName("mqtt-conn1-tenant_id")]
        public string? Connection1TenantId { get; set; }

        [JsonPropertyName("mqtt-conn2-tenant_id")]
        public string? Connection2TenantId { get; set; }
    }
}
