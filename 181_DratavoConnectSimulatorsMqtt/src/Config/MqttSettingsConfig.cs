/*
 * Carries the MQTT broker connection settings bound from the mqttServer section of AppSettings:
 * address and port, login and secured passwords, client and CA certificates, tenant, QoS,
 * connection retry policy and keep-alive behaviour.
 */
using System;
using Microsoft.Extensions.Configuration;
using Dratavo.Connect.Simulators.Common;

namespace Dratavo.Connect.Simulators.Mqtt.Config
{
    public class MqttSettingsConfig
    {
        [ConfigurationKeyName(name: "mqttServerAddress")]
        public string MqttServerAddress { get; set; }

        [ConfigurationKeyName(name: "mqttPort")]
        public int MqttPort { get; set; }

        [ConfigurationKeyName(name: "mqttStrictValidation")]
        public bool MqttStrictValidation { get; set; }

        [ConfigurationKeyName(name: "mqttLogin")]
        public string MqttLogin { get; set; }

        [ConfigurationKeyName(name: "mqttPasswordSecured")]
        public string MqttPasswordSecured { get; set; }

        [ConfigurationKeyName(name: "mqttCert")]
        public string MqttCert { get; set; }

        [ConfigurationKeyName(name: "mqttCertPasswordSecured")]
        public string MqttCertPasswordSecured { get; set; }

        [ConfigurationKeyName(name: "mqttCaCert")]
        public string MqttCaCert { get; set; }
        [ConfigurationKeyName(name: "mqttCaCertPasswordSecured")]
        public string MqttCaCertPasswordSecured { get; set; }

        [ConfigurationKeyName(name: "tenantId")]
        public string TenantId { get; set; }

        /// <summary>
        /// QoS is bound as a string, so it is kept exactly as written, with no numeric check at
        /// binding time.
        /// </summary>
        [ConfigurationKeyName(name: "qos")]
        public string Qos { get; set; }

        [ConfigurationKeyName(name: "mqttBrokerConnectionRetry")]
        public RetryConfig MqttBrokerConnectionRetry { get; set; }

        /// <summary>
        /// The binder converts this through TimeSpan parsing, so 00:00:30 yields thirty seconds. An
        /// absent key leaves TimeSpan.Zero.
        /// </summary>
        [ConfigurationKeyName(name: "keepAlive")]
        public TimeSpan KeepAlive { get; set; }

        [ConfigurationKeyName(name: "keepMqttInIdleMode")]
        public bool KeepMqttInIdleMode { get; set; }
    }
}
