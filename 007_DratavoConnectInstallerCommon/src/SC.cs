/*
 * Drives the Windows sc.exe tool to create, configure and delete services. Each public method
 * builds an argument line, runs sc.exe through ShellExecute.ProcessAndReport and reports success
 * when the exit code is zero, together with the process output. The tool path is resolved again on
 * every call, and a missing Windows folder or sc.exe throws an exception instead of returning a
 * failed result.
 */
using System.Runtime.Versioning;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.Installer.Common;

[SupportedOSPlatform("windows")]
public static class SC
{
    private static readonly ILogger Log = new LazyLogger(typeof(Systemd));

    public static (bool success, string failedResult) Create(string serviceName, string displayName, string serviceDescription, string path, bool isRunAutomaticallyOnStartup)
    {
        // delayed-auto starts the service automatically shortly after boot; demand leaves it to be
        // started manually.
        string startMode = isRunAutomaticallyOnStartup ? "delayed-auto" : "demand";
        // sc.exe expects a space after each "option=" so that the value is read as a separate
        // token.
        // The stored image path is quoted; a path that is already quoted (an executable followed by
        // arguments) is kept as it is.
        var quotedPath = path.StartsWith('"') ? path : $"\"{path}\"";
        // Inner quotes are escaped for the command line, so C:\a b\x.exe becomes binPath= "\"C:\a
        // b\x.exe\"" and sc.exe stores the quoted path.
        var (exitCode, output) = ShellExecute.ProcessAndReport(GetSCFilePath(), $"create {serviceName} binPath= \"{quotedPath.Replace("\"", "\\\"")}\" DisplayName= \"{displayName}\" start= {startMode}");
        if (exitCode != 0)
        {
            return (false, output);
        }

        (exitCode, output) = ShellExecute.ProcessAndReport(GetSCFilePath(), $"description {serviceName} \"{serviceDescription}\"");
        // If only the description step fails, the service already exists but false is returned.
        return (exitCode == 0, output);
    }

    public static (bool success, string failedResult) SetRecoveryActions(string serviceName)
    {
        const int recoveryDelayMillis = 120 * 1000;

        // Failure counts reset after 86400 seconds, one day; the first two failures each restart
        // the service after 120000 ms, two minutes.
        var (exitCode, output) = ShellExecute.ProcessAndReport(GetSCFilePath(), $"failure {serviceName} reset= 86400 actions= restart/{recoveryDelayMillis}/restart/{recoveryDelayMillis}//");
        return (exitCode == 0, output);
    }

    public static (bool success, string failedResult) SetManualStartMode(string serviceName)
    {
        var (exitCode, output) = ShellExecute.ProcessAndReport(GetSCFilePath(), $"config {serviceName} start= demand");
        return (exitCode == 0, output);
    }

    public static (bool success, string failedResult) Delete(string serviceName)
    {
        var (exitCode, output) = ShellExecute.ProcessAndReport(GetSCFilePath(), $"delete {serviceName}");
        return (exitCode == 0, output);
    }

    private static string GetSCFilePath()
    {
        var windowsPath = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
        if (string.IsNullOrWhiteSpace(windowsPath) || !Directory.Exists(windowsPath))
        {
            throw new DirectoryNotFoundException("windows directory not found");
        }

        var scFilePath = Path.Combine(windowsPath, "System32", "sc.exe");
        if (!File.Exists(scFilePath))
        {
            throw new FileNotFoundException("sc.exe not found at path " + scFilePath);
        }

        return scFilePath;
    }
}
