using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using System.Text.Json.Serialization;
using static Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities.Definitions.MqttRpcMessageDefinition;
using static MQTTnet.Formatter.MqttProtocolVersion;
namespace Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities
{
    /// <summary>
    /// Broker connection settings. The JSON property names are the stored keys, so renaming them
    /// breaks existing configuration.
    /// </summary>
    public class MqttSettings : SettingsNG
    {
        [JsonPropertyName("CaCertificate")]
        public FileType CaCertificate { get; set; }

        [JsonPropertyName("Certificate")]
        public FileType Certificate { get; set; }

        [JsonPropertyName("CertificatePassword")]
        public string CertificatePassword { get; set; }

        [JsonPropertyName("CaCertificatePassword")]
        public string CaCertificatePassword { get; set; }

        [JsonPropertyName("DeviceType")]
        public string DeviceType { get; set; }

        [JsonPropertyName("LWT")]
        public string LWT { get; set; }

        [JsonPropertyName("LWTRetainFlag")]
        public bool LWTRetainFlag { get; set; }

        [JsonPropertyName("LWTTopic")]
        public string LWTTopic { get; set; }

        [JsonPropertyName("Port")]
        public int Port { get; set; }

        [JsonPropertyName("TLSVersion")]
        public string TLSVersion { get; set; }

        /// <summary>
        /// Default is `False`.
        /// If set to `True` and MQTT username and tenant ID are set, they are combined and used as the new MQTT username. 
        /// If set to `False`, MQTT username is not changed.
        /// This setting will get ignored if the MQTT broker is a DRATAVO On Premise MQTT Broker.
        /// </summary>
        [JsonPropertyName("UseTenantId")]
        public bool UseTenantId { get; set; }

        #region Not Browsable Properties

        /// <summary>
        /// Defaults to a clean session, so no subscriptions survive a reconnect unless this is
        /// changed.
        /// </summary>
        [JsonPropertyName("CleanSession")]
        public bool CleanSession { get; set; } = true;

        [JsonPropertyName("KeepAlive")]
        public int KeepAlive { get; set; } = 120;

        /// <summary>
        /// MQTT defines QoS values 0, 1 and 2 only.
        /// </summary>
        [JsonPropertyName("LWTQOS")]
        public int LWTQOS { get; set; } = 1;

        /// <summary>
        /// Stored as the MQTTnet enum name, so the default text is "V311".
        /// </summary>
        [JsonPropertyName("MQTTVersion")]
        public string MQTTVersion { get; set; } = V311.ToString();

        //////////////////////////////////////////////////
        /// NOT VISIBLE (non serialized) PROPERTIES
        //////////////////////////////////////////////////

        [JsonIgnore]
        public string TenantId { get; set; } = null;

        #endregion
    }
}
