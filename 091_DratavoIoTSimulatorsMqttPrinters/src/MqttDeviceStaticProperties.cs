using System;
using Dratavo.Connect.Simulators.Common;
using Dratavo.Connect.Simulators.Common.Mqtt;
using Dratavo.Connect.Simulators.Mqtt.Printers;

namespace Dratavo.IoT.Simulators.Mqtt.Printers
{
    /// <summary>
    /// MqttDevice.SetStaticProperties, which Program calls: hands the settings the printers read
    /// besides the broker configuration to the shared settings helper and the manager.
    /// </summary>
    internal static class MqttDeviceStaticProperties
    {
        extension(MqttDevice)
        {
            internal static void SetStaticProperties(SettingsConfig config, MQTTDeviceManager<MqttDevice> manager)
            {
                var settingsHelper = SimulatorSettingsHelper.GetInstance();
                var random = new Random();
                settingsHelper.LocationManager = new LocationManager(new Location(random), random);
                settingsHelper.DownloadFileOptions = new DownloadFileOptions
                {
                    WriteToDisk = config.WriteToDiskForFileDownloadAction,
                    TimeoutHttpClientSeconds = config.FileDownloadHttpClientTimeoutSeconds,
                    FileDownloadDelayMillis = config.FileDownloadDelayMillis,
                    SimulateFileDownloadFailure = config.SimulateFileDownloadFailure,
                    DeleteFileAfterWritingToDisk = config.DeleteFileAfterWritingToDisk
                };
                manager.DeviceCreated = device => device.TenantId = config.TenantID;
                manager.DeviceInitialized = device => device.InitializeAlerts(config.AlertsEnabled, config.AlertsPeriod);
            }
        }
    }
}
