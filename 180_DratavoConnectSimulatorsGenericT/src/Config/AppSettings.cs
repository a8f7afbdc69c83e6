/*
 * Declares the simulator's configuration model, which the Microsoft.Extensions.Configuration
 * binder fills from a configuration section. Each property names its source key through
 * ConfigurationKeyName, so the configuration file must match the key string, not the property
 * name. The scalar settings cover the server connection, file-download behavior and failure
 * injection, device-info persistence, simulated device counts and addressing. Nested objects for
 * Bluetooth, telemetry, Epson, alert realism and device logs bind from the subsections their keys
 * name. An absent key leaves the type default: 0 or false for value types, and null for strings,
 * nested objects and the nullable step counters.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.Extensions.Configuration;
using Dratavo.Connect.Simulators.Common;
using Dratavo.Connect.Telemetry;

namespace Dratavo.Connect.Simulators.GenericThermal.Config;

/// <summary>
/// Every property is public get/set so the binder can assign it. None has an initializer, so this
/// class supplies no non-zero defaults of its own.
/// </summary>
public class AppSettings
{
    [ConfigurationKeyName("ServerAddress")]
    public string ServerAddress { get; set; }

    [ConfigurationKeyName("Port")]
    public int Port { get; set; }

    [ConfigurationKeyName("UserName")]
    public string UserName { get; set; }

    [ConfigurationKeyName("PasswordSecured")]
    public string PasswordSecured { get; set; }

    /// <summary>
    /// Several keys begin in lower case while their properties begin in upper case. Binder key
    /// matching ignores case, but the key's spelling must still match exactly.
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
    /// Nullable, so an absent key yields null rather than 0, and consumers can tell an unset value
    /// from an explicit zero. The timeout counterpart below works the same way.
    /// </summary>
    [ConfigurationKeyName("simulateFileDownloadFailureOnceAfterSteps")]
    public int? SimulateFileDownloadFailureOnceAfterSteps { get; set; }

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

    /// <summary>
    /// Counts exist for simulator types 1, 2, 3, 5 and 6. There is no Type4 key in this group,
    /// unlike the FileCount and LocationCount groups.
    /// </summary>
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
    /// Bound from the BluetoothSimulatorConfig subsection. That class's own initializers fill keys
    /// missing inside the subsection, but if the whole subsection is absent this property can stay
    /// null.
    /// </summary>
    [ConfigurationKeyName("BluetoothSimulatorConfig")]
    public BluetoothSimulatorConfig BluetoothSimulatorConfig { get; set; }

    [ConfigurationKeyName("TelemetrySettings")]
    public TelemetrySettings TelemetrySettings { get; set; }

    /// <summary>
    /// The key is "Epson" while the property is EpsonConfig. Renaming the property does not affect
    /// binding, but renaming the key does.
    /// </summary>
    [ConfigurationKeyName("Epson")]
    public EpsonConfig EpsonConfig { get; set; }

    [ConfigurationKeyName("strictWebhookValidation")]
    public bool StrictWebhookValidation { get; set; }

    [ConfigurationKeyName("realisticAlertConfig")]
    public RealisticAlertConfig RealisticAlertConfig { get; set; }

    [ConfigurationKeyName("MultiprotocolMode")]
    public bool MultiprotocolMode { get; set; }
    
    [ConfigurationKeyName("SatoPort")]
    public int SatoPort { get; set; }

    /// <summary>
    /// Range(0, int.MaxValue) is checked only when data-annotation validation runs on the bound
    /// object; binding alone accepts negatives. The lower-case property name does not affect
    /// binding, because the key is given explicitly.
    /// </summary>
    [ConfigurationKeyName("AltSimSatoDirectoryFileLimit")]
    [Range(0, int.MaxValue)]
    public int altSimSatoDirectoryFileLimit { get; set; }

    [ConfigurationKeyName("DeviceLogsConfiguration")]
    public DeviceLogsConfiguration DeviceLogsConfiguration { get; set; }
}
