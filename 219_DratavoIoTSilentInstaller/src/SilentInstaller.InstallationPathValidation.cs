/*
 * Decides whether the install directory from the configuration may be used, comparing it with the
 * directory of an existing installation when the setup method does not allow moving it.
 */
using Serilog;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Installer.Common;
using Dratavo.IoT.Installer.Common.Validation;
using System.IO;

namespace Dratavo.IoT.SilentInstaller;

internal class SilentInstallationPathValidation
{
    /// <summary>
    /// Instance of logger class.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    /// Returns true or throws; it never returns false. The comparison is skipped when a path change
    /// is allowed or when no existing installation path is found.
    /// </summary>
    public static Boolean ValidateInstallationPath( InstallerConfigs installerConfigs)
    {
        Log.Information("Validating installation path from config");
        // The install counts as an update when the service query returns any entry.
        var isUpdate = WMIServiceHelper.GetServiceInfo("SOTICONNECT").Any();

        if (InstallationPathValidation.CanChangleInstallationPath(installerConfigs.SetupMethod, isUpdate))
        {
            Log.Information("Installation mode allows path changes. Skipping comparison");
            return true;
        }

        var existingInstallationPath = InstallerHelper.GetCurrentInstallationPath();
        Log.Information("Existing installation path: {ExistingInstallationPath}", existingInstallationPath);
        if (string.IsNullOrEmpty(existingInstallationPath))
        {
            Log.Information("There are no installed CONNECT services");
            return true;
        }
        // Trailing directory separators are trimmed so a configured path ending in one still
        // matches; IsPathEqual does the comparison.
        var selectedInstallationPath = installerConfigs.InstallDir.TrimEnd(Path.DirectorySeparatorChar);
        Log.Information("Selected installation path in config: {SelectedInstallationPath}", selectedInstallationPath);
        if (selectedInstallationPath.IsPathEqual(existingInstallationPath))
        {
            Log.Information("Path validation successful");
            return true;
        }
        // A different path aborts with an exception that names the setup method.
        var ex = new Exception($"User selected installation path in config is diffrent from the existing one. Aborting ${installerConfigs.SetupMethod}");
        Log.Error(ex, "Failed to validate installation path");
        throw ex;
    }

}
