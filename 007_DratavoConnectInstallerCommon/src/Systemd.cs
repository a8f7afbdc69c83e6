using Dratavo.Connect.Common.HostAccess;
using Dratavo.Connect.Common.Logging;
using System.Buffers;
using System.Text;
using System.Text.RegularExpressions;

namespace Dratavo.Connect.Installer.Common;

public static partial class Systemd
{
    private static readonly ILogger Log = new LazyLogger(typeof(Systemd));

    // Systems without systemd are not supported so will use only this root path.
    private const string SystemdRootPath = "/etc/systemd/system";

    /// <summary>
    /// Writes a unit file named after serviceName, reloads systemd and, if asked, enables it at
    /// boot. The executable is path without its extension: "/opt/app/Svc.dll" runs "/opt/app/Svc"
    /// from "/opt/app". If that file is missing, nothing is written.
    /// </summary>
    public static (bool Success, string Output) Create(
        string serviceName,
        string displayName,
        string path,
        bool isRunAutomaticallyOnStartup,
        string? user,
        string? group)
    {
        string? directory = Path.GetDirectoryName(path);
        string executableFilePath = Path.ChangeExtension(path, null);

        if (!File.Exists(executableFilePath))
        {
            return (false, $"Executable file {executableFilePath} not found");
        }

        // Force ownership should not be required.
        // There seems to be a file access issue where a user cannot write to a file in their own home dir.
        // Possibly UMask configuration issue, unclear.
        // It's also a bit of a security risk to propagate wide permissions like this.
        // Execute rights seem to be required though.
        FileSystem.GiveEveryoneExecutePermission(executableFilePath);

        // A null user or group makes the service run as root.
        user ??= "root";
        group ??= "root";
        // Seconds systemd waits before a restart after failure. With StartLimitIntervalSec=0,
        // restarts are never rate-limited.
        const int serviceRestartSec = 120;

        // This must match the service name we'll give to the SCM
        string serviceFilePath = Path.Combine(SystemdRootPath, $"{serviceName}.service");

        // With Type=notify, systemd treats the unit as started only after the process sends a
        // readiness notification. Without one, start blocks until systemd times out.
        var scripted = $"""
                        [Unit]
                        Description={displayName}
                        After=network.target
                        StartLimitIntervalSec=0

                        [Service]
                        Type=notify
                        User={user}
                        Group={group}
                        ExecStart={executableFilePath}
                        WorkingDirectory={directory}
                        Restart=on-failure
                        RestartSec={serviceRestartSec}
                        LimitNOFILE=infinity

                        [Install]
                        WantedBy=multi-user.target
                        """;

        // Overwrites any existing unit file. The daemon-reload that follows is needed so that
        // systemd reads the new file before enable.
        File.WriteAllText(serviceFilePath, scripted, Encoding.UTF8);
        //there's no specific need to run this with elevated privileges, using default user context for now
        (int Value, string Output) processOut = ShellExecute.ProcessAndReport("systemctl", "daemon-reload");
        if (processOut.Value != 0)
        {
            return (false, processOut.Output);
        }

        if (isRunAutomaticallyOnStartup)
        {
            processOut = ShellExecute.ProcessAndReport("systemctl", $"enable {serviceName}");
        }

        // If autostart is off, this is the daemon-reload result.
        return (processOut.Value == 0, processOut.Output);
    }

    // helper to monitor status and facilitate service recovery
    public static (bool Success, string Output) SetRecoveryActions(string serviceName)
    {
        return (true, string.Empty);
    }

    /// <summary>
    /// Removes only the boot-time start; a running instance keeps running.
    /// </summary>
    public static (bool Success, string Output) SetManualStartMode(string serviceName)
    {
        var (val, output) = ShellExecute.ProcessAndReport("systemctl", $"disable {serviceName}");
        return (val == 0, output);
    }

    /// <summary>
    /// Disable runs before the file is removed because systemctl needs the unit file to find the
    /// links it must remove. The reload then drops the unit, and reset-failed clears any leftover
    /// failed state. Stops at the first failing step, and earlier steps stay done.
    /// </summary>
    public static (bool Success, string Output) Delete(string serviceName)
    {
        //there's no specific need to run this with elevated privileges, using default user context for now
        var (val, output) = ShellExecute.ProcessAndReport("systemctl", $"disable {serviceName}.service");
        if (val != 0)
        {
            return (false, output);
        }

        // File.Delete does not throw when the file is already gone.
        File.Delete(Path.Combine(SystemdRootPath, $"{serviceName}.service"));

        (val, output) = ShellExecute.ProcessAndReport("systemctl", $"daemon-reload");
        if (val != 0)
        {
            return (false, output);
        }

        (val, output) = ShellExecute.ProcessAndReport("systemctl", $"reset-failed");
        if (val != 0)
        {
            return (false, output);
        }

        return (true, output);
    }

    public static (int ExitCode, string Output) StartService(string serviceName)
    {
        return ShellExecute.ProcessAndReport("systemctl", $"start {serviceName}.service");
    }

    public static (int ExitCode, string Output) StopService(string serviceName)
    {
        return ShellExecute.ProcessAndReport("systemctl", $"stop {serviceName}.service");
    }

    /// <summary>
    /// is-active --quiet exits 0 only for an active unit, so an active unit is stopped. Otherwise,
    /// or if stop fails, start runs. The name is checked first because it goes into a bash command
    /// line.
    /// </summary>
    public static (int ExitCode, string Output) ToggleServiceState(string serviceName)
    {
        if (!IsSafeForShell(serviceName))
        {
            return (1, $"Invalid service name {serviceName}");
        }

        return ShellExecute.ProcessAndReport("/bin/bash",
            $"-c \"systemctl is-active --quiet {serviceName} && systemctl stop {serviceName} || systemctl start {serviceName}\" ");
    }

    /// <summary>
    /// Returns an empty list when the pattern fails the shell check. Units whose properties cannot
    /// be read or parsed are logged and left out, so the list can be shorter than the grep output.
    /// </summary>
    public static List<ServiceDescription> GetServiceInfo(string nameLike)
    {
        if (!IsSafeForShell(nameLike))
        {
            Log.Error("Invalid service name pattern {NameLike}", nameLike);
            return new List<ServiceDescription>();
        }

        // get service names matching criteria pattern
        string systemDdList = ShellExecute
            .ProcessAndReport("/bin/bash",
                $"-c \"systemctl --no-pager list-unit-files | grep '^{nameLike}*' | cut -d' ' -f1\"").Output;

        var list = new List<ServiceDescription>();

        string[] svcNames = systemDdList.Split(Environment.NewLine,
            StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        foreach (string name in svcNames)
        {
            // compress the name
            string svcName = name.Replace(".service", string.Empty);

            // parse properties of the service. Reduce to what we require by using option '-value'
            (int exitCode, string output) =
                ShellExecute.ProcessAndReport("/bin/bash",
                    $"-c \"systemctl show '{name}' --no-pager --property=ExecStart,Description,ActiveState --value\"");

            if (exitCode != 0)
            {
                Log.Error("Failed to get info for  service {ServiceName}", svcName);
                continue;
            }

            // we expect three separate lines, from EXEC start command, description, and running status
            string[] results = output.Split(Environment.NewLine, StringSplitOptions.TrimEntries);

            if (results.Length < 3 || !TryGetExecPath(results[0], out string execPath))
            {
                // we don't expect anything else
                Log.Error("Failed to get info for  service {ServiceName}: systemctl output format is unexpected",
                    svcName);
                continue;
            }

            string description = results[1];

            // Any state other than exactly "active", such as "activating" or "failed", is reported
            // as Stopped.
            string status = results[2] == "active"
                ? "Running"
                : "Stopped";

            list.Add(new ServiceDescription(svcName, description, status, execPath));
        }

        return list;
    }

    /// <summary>
    /// ExecStart reads like "{ path=/opt/app/Svc ; argv[]=... }". The group takes the text after
    /// "path=" up to the first ";", trimmed to "/opt/app/Svc".
    /// </summary>
    private static bool TryGetExecPath(string input, out string result)
    {
        Match match = ExecPathRegex().Match(input);

        if (match.Success && match.Groups.Count > 1)
        {
            result = match.Groups[1].Value.Trim();
            return true;
        }

        result = null;
        return false;
    }

    /// <summary>
    /// Allows only letters, digits and ':', '_', '.', '@' and '-', so quotes, spaces and shell
    /// metacharacters cannot reach the bash -c strings.
    /// </summary>
    private static bool IsSafeForShell(string? value)
    {
        return string.IsNullOrEmpty(value) || SafeUnitNameRegex().IsMatch(value);
    }

    /// <summary>
    /// Matching gives up after 1000 ms.
    /// </summary>
    [GeneratedRegex("^{.*path=([^;]+);\\s*.*}$", RegexOptions.Compiled, 1000)]
    private static partial Regex ExecPathRegex();

    [GeneratedRegex(@"^[A-Za-z0-9:_.@-]+$")]
    private static partial Regex SafeUnitNameRegex();
}
