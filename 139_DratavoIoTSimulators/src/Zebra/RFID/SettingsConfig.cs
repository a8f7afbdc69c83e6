/*
 * Receives the AppSettings section of the simulator's JSON config. Each property is bound from the
 * key named in its ConfigurationKeyName attribute, not from its C# name. Program reads these
 * values to build the MQTT connection, the NetworkManager and the device manager's Init call. The
 * whole object is also passed to ZebraRFID.SetStaticProperties, so settings Program never reads,
 * such as alerts, file download and the encryption key, still reach that class.
 */
using Dratavo.Connect.Simulators.Common;
using System;
using Microsoft.Extensions.Configuration;

namespace Dratavo.IoT.Simulators.Zebra.RFID
{
    public class SettingsConfig
    {
        [ConfigurationKeyName("server")]
        public string ServerAddress { get; set; }

        [ConfigurationKeyName("port")]
        public int Port { get; set; }

        /// <summary>
        /// Program only creates the device manager when this is greater than zero.
        /// </summary>
        [ConfigurationKeyName("number_of_rfid_devices")]
        public int NumberOfRFIDDevices { get; set; }

        [ConfigurationKeyName("parallel_multiplier")]
        public int ParallelMultiplier { get; set; }

        /// <summary>
        /// Used with the FQDN prefix, suffix and range fields below to build the NetworkManager.
        /// </summary>
        [ConfigurationKeyName("ip_address_range_start")]
        public string IPAddressRangeStart { get; set; }

        [ConfigurationKeyName("dynamic_ip")]
        public bool DynamicIP { get; set; }

        [ConfigurationKeyName("fqdn_prefix")]
        public string FQDNPrefix { get; set; }

        [ConfigurationKeyName("fqdn_suffix")]
        public string FQDNSuffix { get; set; }

        [ConfigurationKeyName("fqdn_range_min")]
        public int FQDNRangeMin { get; set; }

        [ConfigurationKeyName("fqdn_range_max")]
        public int FQDNRangeMax { get; set; }

        /// <summary>
        /// StoreDevices and UseExistingDevices are passed straight to the device manager's Init.
        /// </summary>
        [ConfigurationKeyName("persist_device")]
        public bool StoreDevices { get; set; }

        [ConfigurationKeyName("use_stored_device")]
        public bool UseExistingDevices { get; set; }

        [ConfigurationKeyName("alerts_enabled")]
        public bool AlertsEnabled { get; set; }
        [ConfigurationKeyName("alerts_period")]
        public int AlertsPeriod { get; set; }

        [ConfigurationKeyName("writeToDiskForFileDownloadAction")]
        public bool WriteToDiskForFileDownloadAction { get; set; }

        [ConfigurationKeyName("deleteFileAfterWritingToDisk")]
        public bool DeleteFileAfterWritingToDisk { get; set; }
        [ConfigurationKeyName("simulateFileDownloadFailure")]
        public bool SimulateFileDownloadFailure { get; set; }

        [ConfigurationKeyName("fileDownloadHttpClientTimeoutSeconds")]
        public int FileDownloadHttpClientTimeoutSeconds { get; set; }


        [ConfigurationKeyName("fileDownloadDelayMillis")]
        public int FileDownloadDelayMillis { get; set; }

        [ConfigurationKeyName("responseDelayForDownloadAction")]
        public int ResponseDelayForDownloadAction { get; set; }

        [ConfigurationKeyName("cert")]
        public string CertPath { get; set; }

        [ConfigurationKeyName("cert_password")]
        public string CertPassword { get; set; }

        [ConfigurationKeyName("cacert")]
        public string CACertPath { get; set; }

        [ConfigurationKeyName("cacert_password")]
        public string CACertPassword { get; set; }

        [ConfigurationKeyName("tenant_id")]
        public string TenantID { get; set; }

        /// <summary>
        /// Only 0, 1 and 2 are recognized; Program turns any other value into QoS 1 with a warning.
        /// </summary>
        [ConfigurationKeyName("qos")]
        public int QOS { get; set; }

        [ConfigurationKeyName("encryptionKeySecured")]
        public string EncryptionKey { get; set; }

        /// <summary>
        /// Stays false when the key is absent from the config.
        /// </summary>
        [ConfigurationKeyName("strict_validation")]
        public bool StrictValidation { get; set; } = false;

        [ConfigurationKeyName("login")]
        public string Username { get; set; }

        [ConfigurationKeyName("passw")]
        public string Password { get; set; }

        /// <summary>
        /// Program replaces values outside 1 to 30 with 5, so a missing key (0) also ends up as 5.
        /// </summary>
        [ConfigurationKeyName("publishDelay")]
        public int PublishDelay { get; set; }

        /// <summary>
        /// Bound from a time span string such as "00:00:30"; a missing key leaves TimeSpan.Zero.
        /// </summary>
        [ConfigurationKeyName("keepAlive")]
        public TimeSpan KeepAlive { get; set; }

        /// <summary>
        /// Starts as a new RetryConfig, so a missing section gives default retry settings rather
        /// than null.
        /// </summary>
        [ConfigurationKeyName("mqttBrokerConnectionRetry")]
        public RetryConfig MqttBrokerConnectionRetry { get; set; } = new RetryConfig();
    }
}
