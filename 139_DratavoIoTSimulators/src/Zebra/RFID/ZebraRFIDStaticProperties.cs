using Dratavo.Connect.Simulators.Common;
using Dratavo.Connect.Simulators.Common.Mqtt;
using Dratavo.Connect.Simulators.Zebra.RFID;

namespace Dratavo.IoT.Simulators.Zebra.RFID
{
    /// <summary>
    /// ZebraRFID.SetStaticProperties, which Program calls: hands the settings the readers read
    /// besides the broker configuration to the shared settings helper and the manager.
    /// </summary>
    internal static class ZebraRFIDStaticProperties
    {
        /// <summary>
        /// The extension block makes SetStaticProperties callable as a static member of ZebraRFID
        /// itself.
        /// </summary>
        extension(ZebraRFID)
        {
            internal static void SetStaticProperties(SettingsConfig config, MQTTDeviceManager<ZebraRFID> manager)
            {
                // The whole options object is replaced on the shared singleton, so every reader
                // sees the same download settings.
                SimulatorSettingsHelper.GetInstance().DownloadFileOptions = new DownloadFileOptions
                {
                    WriteToDisk = config.WriteToDiskForFileDownloadAction,
                    TimeoutHttpClientSeconds = config.FileDownloadHttpClientTimeoutSeconds,
                    FileDownloadDelayMillis = config.FileDownloadDelayMillis,
                    SimulateFileDownloadFailure = config.SimulateFileDownloadFailure,
                    DeleteFileAfterWritingToDisk = config.DeleteFileAfterWritingToDisk
                };
                // Plain assignment replaces any hook set earlier instead of adding another one.
                manager.DeviceCreated = device => device.TenantId = config.TenantID;
                manager.DeviceInitialized = device => device.InitializeAlerts(config.AlertsEnabled, config.AlertsPeriod);
            }
        }
    }
}
