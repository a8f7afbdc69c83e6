/*
 * Holds the simulator's run options, filled by Microsoft.Extensions.Configuration binding. Each
 * property gets its value from the configuration key named in its attribute, not from the property
 * name. Keys missing from the configuration leave the type defaults: null strings, zero numbers
 * and false flags. MqttBrokerConnectionRetry is the only property that starts with an object, so
 * it is non-null even when no retry section is given.
 */
using System;
using Microsoft.Extensions.Configuration;
using Dratavo.Connect.Simulators.Common;

namespace Dratavo.Connect.Simulators.Mqtt.Sensors;

public class SettingsConfig
{
    /// <summary>
    /// Binding matches only the attribute key, so renaming a property alone does not change which
    /// configuration entry fills it.
    /// </summary>
    [ConfigurationKeyName("server")]
    public string ServerAddress { get; set; }

    [ConfigurationKeyName("port")]
    public int Port { get; set; }

    [ConfigurationKeyName("device_type")]
    public string DeviceType { get; set; }

    [ConfigurationKeyName("number_of_devices")]
    public int NumberOfDevices { get; set; }

    [ConfigurationKeyName("parallel_multiplier")]
    public int ParallelMultiplier { get; set; }

    [ConfigurationKeyName("ip_address_range_start")]
    public string IPAddressRangeStart { get; set; }

    [ConfigurationKeyName("fqdn_prefix")]
    public string FQDNPrefix { get; set; }

    [ConfigurationKeyName("fqdn_suffix")]
    public string FQDNSuffix { get; set; }

    [ConfigurationKeyName("fqdn_range_min")]
    public int FQDNRangeMin { get; set; }

    [ConfigurationKeyName("fqdn_range_max")]
    public int FQDNRangeMax { get; set; }

    /// <summary>
    /// The key and property names differ here, and again for store_devices, encryptionKeySecured,
    /// login and passw, so search by key when tracing a setting.
    /// </summary>
    [ConfigurationKeyName("use_existing_device_state_on_start")]
    public bool UsePersistentDevices { get; set; }

    [ConfigurationKeyName("store_devices")]
    public bool PersistDevices { get; set; }

    [ConfigurationKeyName("alerts_period")]
    public int AlertsPeriod { get; set; }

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

    [ConfigurationKeyName("qos")]
    public int QOS { get; set; }

    [ConfigurationKeyName("encryptionKeySecured")]
    public string EncryptionKey { get; set; }

    [ConfigurationKeyName("strict_validation")]
    public bool StrictValidation { get; set; }

    [ConfigurationKeyName("login")]
    public string Username { get; set; }

    [ConfigurationKeyName("passw")]
    public string Password { get; set; }

    [ConfigurationKeyName("publishDelay")]
    public int PublishDelay { get; set; }

    /// <summary>
    /// Being a TimeSpan, the binder expects a text value such as "00:00:30" rather than a plain
    /// number of seconds.
    /// </summary>
    [ConfigurationKeyName("keepAlive")]
    public TimeSpan KeepAlive { get; set; }

    [ConfigurationKeyName("fileDownloadHttpClientTimeoutSeconds")]
    public int FileDownloadHttpClientTimeoutSeconds { get; set; }

    [ConfigurationKeyName("fileDownloadDelayMillis")]
    public int FileDownloadDelayMillis { get; set; }

    [ConfigurationKeyName("writeToDiskForFileDownloadAction")]
    public bool WriteToDiskForFileDownloadAction { get; set; }

    [ConfigurationKeyName("deleteFileAfterWritingToDisk")]
    public bool DeleteFileAfterWritingToDisk { get; set; }

    [ConfigurationKeyName("simulateFileDownloadFailure")]
    public bool SimulateFileDownloadFailure { get; set; }

    /// <summary>
    /// The binder fills this existing instance, so retry defaults set inside RetryConfig stay in
    /// place for keys the section omits.
    /// </summary>
    [ConfigurationKeyName("mqttBrokerConnectionRetry")]
    public RetryConfig MqttBrokerConnectionRetry { get; set; } = new();
}
