/*
 * Decides whether the silent install may use the install directory given in the config. It returns
 * true when the setup method and the presence of installed services allow a path change, when no
 * existing install path is found, or when the configured directory equals the existing one.
 * Otherwise it logs and throws, so false is never returned.
 */
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Installer.Common;
using Dratavo.Connect.Installer.Common.Validation;
using static System.Reflection.MethodBase;

using ILogger = Serilog.ILogger;

namespace Dratavo.Connect.SilentInstaller;

/// <summary>
/// Validates installation path
/// </summary>
internal class SilentInstallationPathValidation(IServiceInstaller serviceInstaller)
{
    private static readonly ILogger Log = Serilog.Log.ForContext(GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    /// Validates installation paths
    /// </summary>
    public bool ValidateInstallationPath(InstallerConfigs installerConfigs)
    {
        Log.Information("Validating installation path from config");

        //If not fresh then they are free to choose wherever thay want ¯\_(ツ)_/¯
        var connectInstalled = serviceInstaller.GetServiceInfo("SOTICONNECT").Count != 0;

        // The installed flag, true when the service lookup returned any entry, is passed with the
        // setup method to InstallationPathValidation.
        if (InstallationPathValidation.CanChangleInstallationPath(installerConfigs.SetupMethod, connectInstalled))
        {
            Log.Information("Installation mode allows path changes. Skipping comparison");
            return true;
        }

        var existingInstallationPath = InstallerHelper.GetCurrentInstallationPath(serviceInstaller);
        Log.Information("Existing installation path: {ExistingInstallationPath}", existingInstallationPath);

        if (string.IsNullOrEmpty(existingInstallationPath))
        {
            Log.Information("There are no installed CONNECT services");
            return true;
        }

        // A trailing separator is trimmed before comparing, so a configured path ending in a
        // separator matches the same path without it; IsPathEqual does the comparison.
        var selectedInstallationPath = installerConfigs.InstallDir.TrimEnd(Path.DirectorySeparatorChar);
        Log.Information("Selected installation path in config: {SelectedInstallationPath}", selectedInstallationPath);

        if (selectedInstallationPath.IsPathEqual(existingInstallationPath))
        {
            Log.Information("Path validation successful");
            return true;
        }

        var exception = new Exception($"User selected installation path in config is diffrent from the existing one. Aborting ${installerConfigs.SetupMethod}");

        Log.Error(exception, "Failed to validate installation path");

        throw exception;
    }
}
