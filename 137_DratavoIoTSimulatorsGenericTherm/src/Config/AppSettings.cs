/*
 * Holds the simulator's settings as plain classes for the Microsoft.Extensions.Configuration
 * binder to fill. Each property's ConfigurationKeyName attribute names the key it is read from,
 * and properties of class type, such as BluetoothSimulatorConfig and EpsonConfig, are filled from
 * the subsection under their key. A key that no configuration source supplies leaves the property
 * at its initial value. Strings without an initializer stay null, numbers stay 0 and flags stay
 * false. BluetoothSimulatorConfig has in-code defaults of its own. Nothing here checks ranges or
 * how values relate to each other.
 */
using Microsoft.Extensions.Configuration;
using Dratavo.IoT.Simulators.Common;
using Dratavo.IoT.Telemetry;

namespace Dratavo.IoT.Simulators.GenericThermal.Config;

/// <summary>
/// Top-level settings. Configuration keys compare without regard to case, so the key text in an
/// attribute may differ in case from what a source writes and still bind.
/// </summary>
public class AppSettings
{
    /// <summary>
    /// With no ServerAddress key this stays null, since the property has no initializer.
    /// </summary>
    [ConfigurationKeyName("ServerAddress")]
    public string ServerAddress { get; set; }

    /// <summary>
    /// A missing key leaves 0. A value that cannot be converted to int makes binding throw instead
    /// of being skipped.
    /// </summary>
    [ConfigurationKeyName("Port")]
    public int Port { get; set; }

    [ConfigurationKeyName("UserName")]
    public string UserName { get; set; }

    [ConfigurationKeyName("Password")]
    public string Password { get; set; }

    /// <summary>
    /// The key starts lower case while the property does not. Because key matching ignores case,
    /// this binds the same as the property name would.
    /// </summary>
    [ConfigurationKeyName("fileDownloadHttpClientTimeoutSeconds")]
    public int FileDownloadHttpClientTimeoutSeconds { get; set; }

    [ConfigurationKeyName("fileDownloadDelayMillis")]
    public int FileDownloadDelayMillis { get; set; }

    [ConfigurationKeyName("WriteToDiskForFileDownloadAction")]
    public bool WriteToDiskForFileDownloadAction { get; set; }

    [ConfigurationKeyName("deleteFileAfterWritingToDisk")]
    public bool DeleteFileAfterWritingToDisk { get; set; }

    [ConfigurationKeyName("simulateRecurringFileDownloadFailure")]
    public bool SimulateRecurringFileDownloadFailure { get; set; }

    /// <summary>
    /// Nullable, so an absent key gives null, which stays distinct from an explicit 0.
    /// </summary>
    [ConfigurationKeyName("simulateFileDownloadFailureOnceAfterSteps")]
    public int? SimulateFileDownloadFailureOnceAfterSteps { get; set; }

    /// <summary>
    /// Nullable like the setting above, so null means unset rather than zero steps.
    /// </summary>
    [ConfigurationKeyName("simulateFileDownloadTimeoutOnceAfterSteps")]
    public int? SimulateFileDownloadTimeoutOnceAfterSteps { get; set; }

    [ConfigurationKeyName("Cert")]
    public string Cert { get; set; }

    [ConfigurationKeyName("PersistDeviceInfo")]
    public bool PersistDeviceInfo { get; set; }

    [ConfigurationKeyName("UsePersistentDeviceInfoOnStart")]
    public bool UsePersistentDeviceInfoOnStart { get; set; }

    [ConfigurationKeyName("DeviceInfoFilePath")]
    public string DeviceInfoFilePath { get; set; }

    [ConfigurationKeyName("ErrorAlertPeriod")]
    public int ErrorAlertPeriod { get; set; }

    [ConfigurationKeyName("MaxNumberNewDevices")]
    public int MaxNumberNewDevices { get; set; }

    [ConfigurationKeyName("PrinterUnavailableRate")]
    public int PrinterUnavailableRate { get; set; }

    [ConfigurationKeyName("PrinterDelayRate")]
    public int PrinterDelayRate { get; set; }

    [ConfigurationKeyName("PrinterDelay")]
    public int PrinterDelay { get; set; }

    [ConfigurationKeyName("EnableDeviceRegistrySupport")]
    public bool EnableDeviceRegistrySupport { get; set; }

    [ConfigurationKeyName("RESTSimulatorType1Count")]
    public int RESTSimulatorType1Count { get; set; }

    [ConfigurationKeyName("RESTSimulatorType2Count")]
    public int RESTSimulatorType2Count { get; set; }

    [ConfigurationKeyName("RESTSimulatorType3Count")]
    public int RESTSimulatorType3Count { get; set; }

    [ConfigurationKeyName("RESTSimulatorType5Count")]
    public int RESTSimulatorType5Count { get; set; }

    [ConfigurationKeyName("RESTSimulatorType6Count")]
    public int RESTSimulatorType6Count { get; set; }

    [ConfigurationKeyName("AsyncResponseDelaySeconds")]
    public int AsyncResponseDelaySeconds { get; set; }

    [ConfigurationKeyName("WiFiDeviceNumber")]
    public int WiFiDeviceNumber { get; set; }

    [ConfigurationKeyName("IpAddressRangeStart")]
    public string IpAddressRangeStart { get; set; }

    [ConfigurationKeyName("disconnectDevicesRandomly")]
    public bool DisconnectDevicesRandomly { get; set; }

    [ConfigurationKeyName("FqdnPrefix")]
    public string FqdnPrefix { get; set; }

    [ConfigurationKeyName("FqdnSuffix")]
    public string FqdnSuffix { get; set; }

    [ConfigurationKeyName("FqdnRangeMin")]
    public int FqdnRangeMin { get; set; }

    [ConfigurationKeyName("FqdnRangeMax")]
    public int FqdnRangeMax { get; set; }

    [ConfigurationKeyName("FileCountType1")]
    public int FileCountType1 { get; set; }

    [ConfigurationKeyName("FileCountType2")]
    public int FileCountType2 { get; set; }

    [ConfigurationKeyName("FileCountType3")]
    public int FileCountType3 { get; set; }

    [ConfigurationKeyName("FileCountType4")]
    public int FileCountType4 { get; set; }

    [ConfigurationKeyName("LocationCountType1")]
    public int LocationCountType1 { get; set; }

    [ConfigurationKeyName("LocationCountType2")]
    public int LocationCountType2 { get; set; }

    [ConfigurationKeyName("LocationCountType3")]
    public int LocationCountType3 { get; set; }

    [ConfigurationKeyName("LocationCountType4")]
    public int LocationCountType4 { get; set; }

    [ConfigurationKeyName("CertPasswordSecured")]
    public string CertPasswordSecured { get; set; }

    [ConfigurationKeyName("EncryptionKeySecured")]
    public string EncryptionKeySecured { get; set; }

    /// <summary>
    /// Filled from the BluetoothSimulatorConfig subsection. Keys missing there keep the initializer
    /// values declared in that class.
    /// </summary>
    [ConfigurationKeyName("BluetoothSimulatorConfig")]
    public BluetoothSimulatorConfig BluetoothSimulatorConfig { get; set; }

    [ConfigurationKeyName("TelemetrySettings")]
    public TelemetrySettings TelemetrySettings { get; set; }

    /// <summary>
    /// The key Epson differs from the property name EpsonConfig, so this attribute is what points
    /// the binder at the Epson subsection. Without it the binder would look for a key named
    /// EpsonConfig.
    /// </summary>
    [ConfigurationKeyName("Epson")]
    public EpsonConfig EpsonConfig { get; set; }

    [ConfigurationKeyName("strictWebhookValidation")]
    public bool StrictWebhookValidation { get; set; }

    /// <summary>
    /// Bound from the realisticAlertConfig subsection into a RealisticAlertConfig object.
    /// </summary>
    [ConfigurationKeyName("realisticAlertConfig")]
    public RealisticAlertConfig RealisticAlertConfig { get; set; }

    [ConfigurationKeyName("MultiprotocolMode")]
    public bool MultiprotocolMode { get; set; }

    [ConfigurationKeyName("SatoPort")]
    public int SatoPort { get; set; }
}

/// <summary>
/// The binder overwrites only properties whose keys appear in the subsection. For example, a
/// subsection that gives only AvailabilityImmediateCount leaves AvailabilityMiddleMinTime at 1,
/// AvailabilityMiddleMaxTime at 4 and both sleep times at 10.
/// </summary>
public class BluetoothSimulatorConfig
{
    [ConfigurationKeyName("AvailabilityImmediateCount")]
    public int AvailabilityImmediateCount { get; set; }

    [ConfigurationKeyName("AvailabilityMiddleCount")]
    public int AvailabilityMiddleCount { get; set; }

    [ConfigurationKeyName("AvailabilityNeverCount")]
    public int AvailabilityNeverCount { get; set; }

    [ConfigurationKeyName("AvailabilityMiddleMinTime")]
    public int AvailabilityMiddleMinTime { get; set; } = 1;

    [ConfigurationKeyName("AvailabilityMiddleMaxTime")]
    public int AvailabilityMiddleMaxTime { get; set; } = 4;

    [ConfigurationKeyName("AvailableActionsSleepTimeInSeconds")]
    public int AvailableActionsSleepTimeInSeconds { get; set; } = 10;

    [ConfigurationKeyName("SleepTimePerActionQueueInSeconds")]
    public int SleepTimePerActionQueueInSeconds { get; set; } = 10;

    [ConfigurationKeyName("QueueCleanupIntervalMinutes")]
    public int QueueCleanupIntervalMinutes { get; set; } = 60;

    /// <summary>
    /// The default 3600 * 1000 evaluates to 3,600,000, which is one hour if read as milliseconds as
    /// the key states. The product fits easily in an int.
    /// </summary>
    [ConfigurationKeyName("ConnectionStatusAlertsPeriodMilliseconds")]
    public int ConnectionStatusAlertsPeriodMilliseconds { get; set; } = 3600 * 1000;

    /// <summary>
    /// Defaults to 25. The key describes it as a percentage, but the setting itself accepts any
    /// int.
    /// </summary>
    [ConfigurationKeyName("ConnectionStatusAlertsBucketSizeInPercentage")]
    public int ConnectionStatusAlertsBucketSizeInPercentage { get; set; } = 25;
}

/// <summary>
/// Settings bound from the Epson key of AppSettings. Each lower camel case key is mapped explicitly
/// onto its property by the attribute.
/// </summary>
public class EpsonConfig
{
    [ConfigurationKeyName("enabled")]
    public bool Enabled { get; set; }

    [ConfigurationKeyName("picSerialNumber")]
    public string PICSerialNumber { get; set; }

    [ConfigurationKeyName("tenantId")]
    public string TenantId { get; set; }

    [ConfigurationKeyName("registrationUrl")]
    public string RegistrationUrl { get; set; }
}
