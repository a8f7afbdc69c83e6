using Log = Serilog.Log;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.HostAccess;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Common.LocalSettings;

namespace Dratavo.Connect.Installer.Common;

/// <summary>
/// Synchronous domain utilities for reading product version information.
/// </summary>
public static class VersionHelper
{
    /// <summary>
    /// A null container is passed on to ProductVersionStore unchanged.
    /// </summary>
    public static string GetExistingVersionString(FileContainer container = null) =>
        new ProductVersionStore(Log.ForContext<ProductVersionStore>().Wrap(), container).GetProductVersion();

    public static ProductVersion GetExistingVersion(FileContainer container = null) =>
        new(GetExistingVersionString(container));

    public static ProductVersion GetPAVersion(string componentVersionPath, FileContainer container = null)
    {
        // A null path means there is no component to read from, so the method returns null instead
        // of throwing.
        if (componentVersionPath == null) return null;

        var logger = Log.ForContext<ProductVersionStore>().Wrap();
        // Example: "C:\PA" becomes "C:\PA\Settings".
        var paSettingsFolder = Path.Combine(componentVersionPath, "Settings");
        var paVersionString = new ProductVersionStore(logger, paSettingsFolder, container).GetProductVersionForPA();

        // 2.4 PA is from a very old version which by design do not contain PA version, we return null in that case
        if (paVersionString == "2.4")
        {
            return null;
        }

        return new ProductVersion(paVersionString);
    }
}
