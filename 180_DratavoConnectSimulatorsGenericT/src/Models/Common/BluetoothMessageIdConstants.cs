/*
 * Message id strings for the Bluetooth device operations. Each value equals its constant's name,
 * so any code comparing against these strings depends on that exact spelling and case.
 */
namespace Dratavo.Connect.Simulators.GenericThermal.Models.Common
{
    public class BluetoothMessageIdConstants
    {
        public const string CheckIn = "CheckIn";
        public const string GetDeviceFiles = "GetDeviceFiles";
        public const string GetDeviceCertificates = "GetDeviceCertificates";
        public const string Reboot = "Reboot";
        public const string FactoryReset = "FactoryReset";
        public const string InstallFirmware = "InstallFirmware";
        public const string Shutdown = "Shutdown";
        public const string PrintTestPage = "PrintTestPage";
        public const string ChangeSettings = "ChangeSettings";
        public const string ChangeAllowedFileTypes = "ChangeAllowedFileTypes";
        public const string UpdateCertificates = "UpdateCertificates";
        public const string UpdateRootCertificate = "UpdateRootCertificate";
        public const string DownloadFile = "DownloadFile";
    }
}
