/*
 * Connection settings for an MQTT client: certificates, session and keep-alive, last-will message,
 * protocol and TLS versions, port and tenant use. Every serialized property pins its JSON name
 * with JsonPropertyName, so a naming policy cannot rename it.
 */
namespace Dratavo.IoT.Protocols.Stacks.Mqtt.Utilities
{
    using System.Collections.Generic;
    using System.Text.Json.Serialization;
    using MQTTnet.Formatter;
    using Dratavo.IoT.Common.Definitions.DataTypes;
    using Dratavo.IoT.Protocols.Stacks.Base.ParserObjects;

    public class MqttSettings : SettingsNG
    {
        [JsonPropertyName("ApiIds")]
        public List<string> ApiIds { get; set; }

        [JsonPropertyName("CaCertificate")]
        public FileType CaCertificate { get; set; }

        [JsonPropertyName("Certificate")]
        public FileType Certificate { get; set; }

        [JsonPropertyName("CertificatePassword")]
        public string CertificatePassword { get; set; }

        [JsonPropertyName("CaCertificatePassword")]
        public string CaCertificatePassword { get; set; }

        /// <summary>
        /// Starts a clean session unless the configuration says otherwise.
        /// </summary>
        [JsonPropertyName("CleanSession")]
        public bool CleanSession { get; set; } = true;

        [JsonPropertyName("DeviceType")]
        public string DeviceType { get; set; }

        [JsonPropertyName("KeepAlive")]
        public int KeepAlive { get; set; } = 120;

        [JsonPropertyName("LWT")]
        public string LWT { get; set; }

        [JsonPropertyName("LWTRetainFlag")]
        public bool LWTRetainFlag { get; set; }

        [JsonPropertyName("LWTTopic")]
        public string LWTTopic { get; set; }

        /// <summary>
        /// Last-will QoS defaults to 1. The LWT text, topic and retain flag have no defaults.
        /// </summary>
        [JsonPropertyName("LWTQOS")]
        public int LWTQOS { get; set; } = 1;

        /// <summary>
        /// Stored as the enum name, which by default is "V311".
        /// </summary>
        [JsonPropertyName("MQTTVersion")]
        public string MQTTVersion { get; set; } = MqttProtocolVersion.V311.ToString();

        [JsonPropertyName("Port")]
        public int Port { get; set; }

        [JsonPropertyName("TLSVersion")]
        public string TLSVersion { get; set; }

        [JsonPropertyName("UseTenantId")]
        public bool UseTenantId { get; set; }

        /// <summary>
        /// Excluded from JSON, so it is never read from or written to the settings file and must be
        /// set in code.
        /// </summary>
        [JsonIgnore]
        public string TenantId { get; set; }
    }
}
