/*
 * Holds a connection status payload and maps JSON keys such as "mqtt_api_version" and "appl-name"
 * to properties so Json.NET can read or write it. Every key is given explicitly because the wire
 * names use hyphens and underscores that C# identifiers cannot carry.
 */
using Newtonsoft.Json;

namespace Dratavo.IoT.Protocols.Stacks.MqttRpc.Utilities
{
    public class ConnectedMessageInfo
    {
        #region Public Properties

        [JsonProperty(PropertyName = "connected")]
        public bool Connected { get; set; }

        [JsonProperty(PropertyName = "mqtt_api_version")]
        public int ApiVersion { get; set; }

        [JsonProperty(PropertyName = "appl-name")]
        public string ApplName { get; set; }

        [JsonProperty(PropertyName = "appl-link_os_version")]
        public string ApplLinkOsVersion { get; set; }

        [JsonProperty(PropertyName = "device-product_name")]
        public string DeviceProductName { get; set; }

        [JsonProperty(PropertyName = "mqtt-conn1-tenant_id")]
        public string Connection1TenantId { get; set; }

        [JsonProperty(PropertyName = "mqtt-conn2-tenant_id")]
        public string Connection2TenantId { get; set; }

        #endregion
    }
}
