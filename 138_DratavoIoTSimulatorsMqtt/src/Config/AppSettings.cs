/*
 * Holds the simulator's settings as plain properties that the Microsoft.Extensions.Configuration
 * binder fills in. Each ConfigurationKeyName attribute sets the key the binder reads, so a
 * configuration source must use that key rather than the property name. Nested sections bind into
 * MqttSettingsConfig, NetworkSettings and the other section types. A key missing from the source
 * leaves its property at the default: null for strings and objects, zero for numbers and false for
 * flags.
 */
using System;
using Microsoft.Extensions.Configuration;
using Dratavo.IoT.Simulators.Common;
using Dratavo.IoT.Simulators.Mqtt.Printers;
using Dratavo.IoT.Simulators.MQTT.RFID;
using Dratavo.IoT.Telemetry;
#pragma warning disable RCS1085 // Use auto-implemented property.

namespace Dratavo.IoT.Simulators.Mqtt.Config
{
    /// <summary>
    /// In the root section, the Http-prefixed properties read unprefixed keys, so "ServerAddress"
    /// and "Port" fill HttpServerAddress and HttpPort.
    /// </summary>
    public class AppSettings
    {
        [ConfigurationKeyName("ServerAddress")]
        public string HttpServerAddress { get; set; }
        [ConfigurationKeyName("Port")]
        public int HttpPort { get; set; }
        [ConfigurationKeyName("httpUserName")]
        public string HttpUserName { get; set; }
        [ConfigurationKeyName("httpPassword")]
        public string HttpPassword { get; set; }
        [ConfigurationKeyName("certPasswordSecured")]
        public string HttpCertPasswordSecured { get; set; }
        [ConfigurationKeyName("Cert")]
        public string HttpCert { get; set; }
        [ConfigurationKeyName("EncryptionKeySecured")]
        public string HttpEncryptionKeySecured { get; set; }
        [ConfigurationKeyName("parallelMultiplier")]
        public int ParallelMultiplier { get; set; }
        /// <summary>
        /// The "mqttServer" section binds into MqttSettingsConfig; when that section is absent the
        /// property can stay null, so reading its members then needs a null check.
        /// </summary>
        [ConfigurationKeyName("mqttServer")]
        public MqttSettingsConfig MqttSettings { get; set; }
        [ConfigurationKeyName("publishDelay")]
        public int PublishDelay { get; set; }
        [ConfigurationKeyName("useExistingDeviceStateOnStart")]
        public bool UseExistingDeviceStateOnStart { get; set; }
        [ConfigurationKeyName("storeDevices")]
        public bool StoreDevices { get; set; }
        /// <summary>
        /// The source must use these keys exactly as spelled here, since the binder ignores only
        /// letter case when it matches key names.
        /// </summary>
        [ConfigurationKeyName("softwarErrorAlertsEnabled")]
        public bool SoftwarErrorAlertsEnabled { get; set; }
        [ConfigurationKeyName("softwarErrorAlertsPeriod")]
        public int SoftwarErrorAlertsPeriod { get; set; }
        [ConfigurationKeyName("realisticAlertConfig")]
        public RealisticAlertConfig RealisticAlertConfig { get; set; }
        [ConfigurationKeyName("downloadFileOptions")]
        public DownloadFileOptions DownloadFileOptions { get; set; }
        [ConfigurationKeyName("networkSettings")]
        public NetworkSettings NetworkSettings { get; set; }
        [ConfigurationKeyName("mqttPrinters")]
        public MqttPrinterConfig MqttPrinterConfig { get; set; }
        [ConfigurationKeyName("mqttRpcPrinters")]
        public MqttRpcConfig MqttRpcConfig { get; set; }
        [ConfigurationKeyName("mqttRfdConfig")]
        public MqttRfdConfig MqttRfdConfig { get; set; }
        [ConfigurationKeyName("TelemetrySettings")]
        public TelemetrySettings TelemetrySettings { get; set; }
    }

    /// <summary>
    /// Broker connection settings (address, port, credentials, certificates, tenant and QoS), all
    /// read from the "mqttServer" section.
    /// </summary>
    public class MqttSettingsConfig
    {
        [ConfigurationKeyName("mqttServerAddress")]
        public string MqttServerAddress { get; set; }
        [ConfigurationKeyName("mqttPort")]
        public int MqttPort { get; set; }
        [ConfigurationKeyName("mqttStrictValidation")]
        public bool MqttStrictValidation { get; set; }
        [ConfigurationKeyName("mqttLogin")]
        public string MqttLogin { get; set; }
        [ConfigurationKeyName("mqttPassword")]
        public string MqttPassword { get; set; }
        [ConfigurationKeyName("mqttCert")]
        public string MqttCert { get; set; }
        [ConfigurationKeyName("mqttCertPassword")]
        public string MqttCertPassword { get; set; }
        [ConfigurationKeyName("mqttCaCert")]
        public string MqttCaCert { get; set; }
        [ConfigurationKeyName("mqttCaCertPassword")]
        public string MqttCaCertPassword { get; set; }
        [ConfigurationKeyName("tenantId")]
        public string TenantId { get; set; }
        /// <summary>
        /// Qos is bound as a string, so any value in the source lands here unchecked.
        /// </summary>
        [ConfigurationKeyName("qos")]
        public string Qos { get; set; }
        [ConfigurationKeyName("mqttBrokerConnectionRetry")]
        public RetryConfig MqttBrokerConnectionRetry { get; set; }
        /// <summary>
        /// The binder converts a string such as "00:00:30" into a TimeSpan of 30 seconds, and a
        /// value it cannot parse makes binding fail.
        /// </summary>
        [ConfigurationKeyName("keepAlive")]
        public TimeSpan KeepAlive { get; set; }
    }

    /// <summary>
    /// Network values read from "networkSettings"; the class only stores them, so nothing here
    /// checks that FqdnRangeMin is at most FqdnRangeMax.
    /// </summary>
    public class NetworkSettings
    {
        [ConfigurationKeyName("ipAddressRangeStart")]
        public string IpAddressRangeStart { get; set; }
        [ConfigurationKeyName("fqdnPrefix")]
        public string FqdnPrefix { get; set; }
        [ConfigurationKeyName("fqdnSuffix")]
        public string FqdnSuffix { get; set; }
        [ConfigurationKeyName("fqdnRangeMin")]
        public int FqdnRangeMin { get; set; }
        [ConfigurationKeyName("fqdnRangeMax")]
        public int FqdnRangeMax { get; set; }
    }
}
