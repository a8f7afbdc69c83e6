/*
 * Holds one installation outcome and message. A new instance starts as Success with a null
 * Message, and UpdateProperties overwrites both fields together.
 */
namespace Dratavo.IoT.Installer.Common
{
    public class InstallerStatus
    {
        public EnumInstallationStatus EnumInstallationStatus;
        public string Message;

        public InstallerStatus()
        {
            EnumInstallationStatus = EnumInstallationStatus.Success;
        }

        public void UpdateProperties(EnumInstallationStatus enumInstallationStatus, string message)
        {
            EnumInstallationStatus = enumInstallationStatus;
            Message = message;
        }
    }
}
