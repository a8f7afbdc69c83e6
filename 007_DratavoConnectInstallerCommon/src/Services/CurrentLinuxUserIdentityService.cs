namespace Dratavo.Connect.Installer.Common.Services;

/// <summary>
/// The user the process runs as on Linux; privileged means root (effective user id 0), as
/// installing systemd units and firewall rules needs.
/// </summary>
public class CurrentLinuxUserIdentityService : ICurrentIdentityService
{
    public string GetUserName()
    {
        return Environment.UserName;
    }

    public bool IsPrivileged()
    {
        return Environment.IsPrivilegedProcess;
    }
}
