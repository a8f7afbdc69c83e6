/*
 * Implements the service installer contract for systemd hosts by forwarding service creation,
 * recovery, start mode, deletion and lookup to Systemd. After services are installed,
 * OnServicesInstalled raises open file limits in /etc/security/limits.conf and appends kernel
 * network settings to /etc/sysctl.conf. Each of those two steps catches and logs its own
 * exceptions, so a failure in one neither stops the other nor reaches the caller.
 */
using Dratavo.Connect.Common.HostAccess;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Dbus;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Installer.Common.Configuration;

namespace Dratavo.Connect.Installer.Common;

public class LinuxServiceInstaller : IServiceInstaller
{
    private static readonly ILogger Log = new LazyLogger(typeof(LinuxServiceInstaller));

    public (bool success, string failedResult) Create(string serviceName,
        string displayName,
        string serviceDescription,
        string path,
        bool isRunAutomaticallyOnStartup,
        ServiceUserConfig? userConfig)
    {
        // Only the user name and group of the optional config are passed on; with a null config
        // both are null.
        return Systemd.Create(serviceName, displayName, path, isRunAutomaticallyOnStartup, userConfig?.Username, userConfig?.Group);
    }

    public (bool success, string failedResult) SetRecoveryActions(string serviceName)
    {
        return Systemd.SetRecoveryActions(serviceName);
    }

    public (bool success, string failedResult) SetManualStartMode(string serviceName)
    {
        return Systemd.SetManualStartMode(serviceName);
    }

    public (bool success, string failedResult) Delete(string serviceName)
    {
        return Systemd.Delete(serviceName);
    }

    public List<ServiceDescription> GetServiceInfo(string nameLike)
    {
        return Systemd.GetServiceInfo(nameLike);
    }

    public void OnServicesInstalled(ServiceUserConfig? serviceUserConfig)
    {
        IncreaseOpenFileLimit(serviceUserConfig?.Username);
        ChangeTcpConfigs();
    }

    private void IncreaseOpenFileLimit(string? nonRootUser)
    {
        try
        {
            Log.Information("Applying changes to open file limits...");
            var contentsToAdd = new HashSet<string>
            {
                "root  hard    nofile  1000000",
                "root  soft    nofile  1000000"
            };

            // A null or empty name leaves only the two root lines; a name such as svc adds a hard
            // and a soft limit for it, four lines in all.
            if (!string.IsNullOrEmpty(nonRootUser))
            {
                contentsToAdd.Add($"{nonRootUser}  hard    nofile  1000000");
                contentsToAdd.Add($"{nonRootUser}  soft    nofile  1000000");
            }

            // The whole set is passed at once; the bool this call returns is not used here, unlike
            // in ChangeTcpConfigs.
            FileEditing.TryAppendLinesIfNotExist("/etc/security/limits.conf", contentsToAdd);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to increase open file limits");
        }
    }

    private void ChangeTcpConfigs()
    {
        try
        {
            Log.Information("Applying changes to sysctl...");
            var contentsToAdd = new HashSet<string>
            {
                "net.ipv4.tcp_fin_timeout = 30",
                "fs.file-max = 5097152",
                "net.ipv4.tcp_tw_reuse = 1",
                "net.core.rmem_default = 524288",
                "net.core.wmem_default = 524288",
                "net.core.rmem_max = 67108864",
                "net.core.wmem_max = 67108864",
                "net.ipv4.tcp_rmem = 4096 87380 16777216",
                "net.ipv4.tcp_wmem = 4096 65536 16777216"
            };

            // sysctl -p reloads /etc/sysctl.conf so the settings apply without a reboot; it runs
            // only when the append call returns true, and its exit code is not checked.
            if (FileEditing.TryAppendLinesIfNotExist("/etc/sysctl.conf", contentsToAdd))
            {
                ShellExecute.ProcessAndReport("sysctl", "-p");
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to change tcp configs");
        }
    }
}
