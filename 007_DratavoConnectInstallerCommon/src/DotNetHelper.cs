using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace Dratavo.Connect.Installer.Common;

/// <summary>
/// Checks that the .NET runtime and ASP.NET Core runtime a product version needs are installed on
/// this machine.
/// </summary>
public static class DotNetHelper
{
    /// <summary>
    /// The version the installed product needs: the framework the running installer was built for,
    /// e.g. 10 for net10.0.
    /// </summary>
    public static bool IsLatestDotNetInstalled(out int dotnetVersion)
    {
        var major = AppContext.TargetFrameworkName != null ? new FrameworkName(AppContext.TargetFrameworkName).Version.Major : Environment.Version.Major;
        return IsDotNetInstalled($"net{major}.0", out dotnetVersion);
    }

    /// <summary>
    /// dotnetVersion is a target framework such as "net10.0"; both shared runtimes must have a
    /// version folder of that major version.
    /// </summary>
    public static bool IsDotNetInstalled(string dotnetVersion, out int numericalVersion)
    {
        numericalVersion = -1;
        var version = dotnetVersion.Replace("net", string.Empty).Split('.')[0];
        if (!int.TryParse(version, out numericalVersion))
        {
            return false;
        }

        var shared = Path.Combine(GetDotNetRoot(), "shared");
        var major = numericalVersion;
        return new[] { "Microsoft.NETCore.App", "Microsoft.AspNetCore.App" }.All(runtime =>
            Directory.Exists(Path.Combine(shared, runtime)) &&
            Directory.EnumerateDirectories(Path.Combine(shared, runtime)).Any(d => Path.GetFileName(d).StartsWith($"{major}.")));
    }

    private static string GetDotNetRoot()
    {
        var root = Environment.GetEnvironmentVariable("DOTNET_ROOT");
        if (!string.IsNullOrEmpty(root))
        {
            return root;
        }

        return OperatingSystem.IsWindows()
            ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "dotnet")
            // The running runtime lives in <root>/shared/Microsoft.NETCore.App/<version>.
            : Path.GetFullPath(Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "..", "..", ".."));
    }
}
