using Dratavo.Connect.Simulators.Common;
using Dratavo.Connect.Simulators.Common.Mqtt;
using Dratavo.Connect.Simulators.MqttRpc.Zebra;

namespace Dratavo.IoT.Simulators.MqttRpc.Zebra
{
    /// <summary>
    /// MqttRpcZD/MqttRpcZQ.SetStaticProperties, which Program calls: hands the settings the
    /// printers read besides the broker configuration to the shared settings helper and the manager.
    /// </summary>
    internal static class MqttRpcDeviceStaticProperties
    {
        extension<T>(T) where T : MqttRpcDevice, new()
        {
            internal static void SetStaticProperties(SettingsConfig config, MQTTDeviceManager<T> manager)
            {
                SimulatorSettingsHelper.GetInstance().DownloadFileOptions = new DownloadFileOptions
                {
                    WriteToDisk = config.WriteToDiskForFileDownloadAction,
                    TimeoutHttpClientSeconds = config.FileDownloadHttpClientTimeoutSeconds,
                    FileDownloadDelayMillis = config.FileDownloadDelayMillis,
                    SimulateFileDownloadFailure = config.SimulateFileDownloadFailure,
                    DeleteFileAfterWritingToDisk = config.DeleteFileAfterWritingToDisk
                };
                // Without a tenant the printers keep their own, "zebra".
                if (!string.IsNullOrEmpty(config.TenantID))
                {
                    manager.DeviceCreated = device => device.TenantId = config.TenantID;
                }
                manager.DeviceInitialized = device => device.InitializeAlerts(config.AlertsEnabled, config.AlertsPeriod);
            }
        }
    }
}
