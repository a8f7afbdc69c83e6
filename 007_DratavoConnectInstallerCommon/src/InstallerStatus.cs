/*
 * Mutable status starting at Success. UpdateProperties overwrites both fields, so calling it
 * without a message clears any earlier message.
 */
namespace Dratavo.Connect.Installer.Common;

public class InstallerStatus
{
    public EnumInstallationStatus EnumInstallationStatus;

    public string? Message;

    public InstallerStatus()
    {
        EnumInstallationStatus = EnumInstallationStatus.Success;
    }

    public void UpdateProperties(EnumInstallationStatus enumInstallationStatus, string? message = null)
    {
        EnumInstallationStatus = enumInstallationStatus;

        Message = message;
    }
}
