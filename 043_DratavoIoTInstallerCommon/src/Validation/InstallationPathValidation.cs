/*
 * Allows changing the installation path only for a fresh install or other non-update,
 * non-uninstall modes; installing over an existing installation is refused.
 */
namespace Dratavo.IoT.Installer.Common.Validation
{
    public class InstallationPathValidation
    {
        public static bool CanChangleInstallationPath(InstallMode setupMethod, bool isAlreadyInstalled)
        {
            if (setupMethod == InstallMode.Install & isAlreadyInstalled) return false;
            if (setupMethod == InstallMode.UpdateConfig || setupMethod == InstallMode.UpdateVersion) return false;
            if (setupMethod == InstallMode.Uninstall) return false;
            return true;
        }
    }
}
