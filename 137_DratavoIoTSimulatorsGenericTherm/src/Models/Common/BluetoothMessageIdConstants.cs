/*
 * Message id strings for Bluetooth messages. Each value is produced by nameof, so it equals its
 * own identifier, and renaming a constant changes the string sent or matched.
 */
namespace Dratavo.IoT.Simulators.GenericThermal.Models.Common
{
    public class BluetoothMessageIdConstants
    {
        /// <summary>
        /// For example, CheckIn has the value "CheckIn".
        /// </summary>
        public const string CheckIn = nameof(CheckIn);
        public const string GetDeviceFiles = nameof(GetDeviceFiles);
        public const string GetDeviceCertificates = nameof(GetDeviceCertificates);
        public const string Reboot = nameof(Reboot);
        public const string FactoryReset = nameof(FactoryReset);
        public const string InstallFirmware = nameof(InstallFirmware);
        public const string Shutdown = nameof(Shutdown);
        public const string PrintTestPage = nameof(PrintTestPage);
        public const string ChangeSettings = nameof(ChangeSettings);
        public const string ChangeAllowedFileTypes = nameof(ChangeAllowedFileTypes);
        public const string UpdateCertificates = nameof(UpdateCertificates);
        public const string UpdateRootCertificate = nameof(UpdateRootCertificate);
        public const string DownloadFile = nameof(DownloadFile);
    }
}
