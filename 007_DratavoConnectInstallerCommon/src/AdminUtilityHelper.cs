/*
 * Decides whether the Admin Utility is on this machine by checking for its folder on disk. The
 * utility's relative path comes from the installer configs, and with no config entry the answer is
 * false without touching the disk. The folder under the current installation path is checked
 * first, then the one under the configured install directory. The first folder that exists is
 * logged and wins.
 */
using System.IO;
using System.ServiceProcess;
using Serilog;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.Installer.Common
{
    /// <summary>
    /// Static helper class for checking whether the Admin Utility is installed,
    /// based on the current installation path and the installer configs.
    /// </summary>
    public static class AdminUtilityHelper
    {
        private static readonly ILogger Log = new LazyLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        
        public static bool IsAdminUtilityInstalled(InstallerConfigs configs, IServiceInstaller serviceInstaller)
        {
            // Without a configured entry there is no relative path to look for, so the utility
            // counts as not installed.
            if (!configs.ServiceConfigs.TryGetValue(ServiceNamesEnum.SOTICONNECTADMINUTILITY,out var adminUtilityServiceConfig))
            {
                return false;
            }
            
            string path;
            var previousInstallationPath = InstallerHelper.GetCurrentInstallationPath(serviceInstaller);
            
            // A null or empty current path means no existing installation was found, so only the
            // configured install directory is tried.
            if (!string.IsNullOrEmpty(previousInstallationPath))
            {
                path = Paths.BuildProgramFilePathConnectService(previousInstallationPath,adminUtilityServiceConfig.RelativePath);
                if (Directory.Exists(path))
                {
                    Log.Information("Admin Utility exists in {Folder}",path);
                    return true;
                }
            }
            
            path = Paths.BuildProgramFilePathConnectService(configs.InstallDir,adminUtilityServiceConfig.RelativePath);
            if (Directory.Exists(path))
            {
                Log.Information("Admin Utility exists in {Folder}", path);
                return true;
            }

            Log.Information("Admin Utility is not found in current machine");
            return false;

        }
    }
}
