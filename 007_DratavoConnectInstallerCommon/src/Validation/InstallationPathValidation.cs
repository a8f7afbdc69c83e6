/*
 * Decides whether the installer lets the user change the installation path. The answer is yes in
 * every case except Install when the product is already installed, UpdateConfig, UpdateVersion and
 * Uninstall.
 */
namespace Dratavo.Connect.Installer.Common.Validation
{
    public class InstallationPathValidation
    {
        public static bool CanChangleInstallationPath(InstallMode setupMethod, bool isAlreadyInstalled)
        {
            if (setupMethod == InstallMode.Install && isAlreadyInstalled)
            {
                return false;
            }
            if (setupMethod == InstallMode.UpdateConfig || setupMethod == InstallMode.UpdateVersion)
            {
                return false;
            }
            if (setupMethod == InstallMode.Uninstall)
            {
                return false;
            }
            return true;
        }
    }
}
