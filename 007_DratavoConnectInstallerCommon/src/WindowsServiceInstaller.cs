/*
 * Implements the service installer contract on Windows. Create, recovery, start-mode and delete
 * calls go to SC unchanged, and lookups go to WMIServiceHelper's substring query.
 */
using System.Runtime.Versioning;
using Serilog;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Installer.Common.Configuration;

namespace Dratavo.Connect.Installer.Common;

/// <summary>
/// Marks the class Windows-only, so platform analyzers warn about calls that are not guarded for
/// Windows.
/// </summary>
[SupportedOSPlatform("windows")]
public class WindowsServiceInstaller : IServiceInstaller
{
    private static readonly ILogger Log = new LazyLogger(typeof(WindowsServiceInstaller));

    /// <summary>
    /// userConfig is not passed on, so account settings have no effect here. Only the name, display
    /// name, description, path and startup flag reach SC.
    /// </summary>
    public (bool success, string failedResult) Create(string serviceName, string displayName, string serviceDescription, string path, bool isRunAutomaticallyOnStartup, ServiceUserConfig userConfig)
    {
        return SC.Create(serviceName, displayName, serviceDescription, path, isRunAutomaticallyOnStartup);
    }

    public (bool success, string failedResult) SetRecoveryActions(string serviceName)
    {
        return SC.SetRecoveryActions(serviceName);
    }

    public (bool success, string failedResult) SetManualStartMode(string serviceName)
    {
        return SC.SetManualStartMode(serviceName);
    }

    public (bool success, string failedResult) Delete(string serviceName)
    {
        return SC.Delete(serviceName);
    }

    /// <summary>
    /// Matches nameLike anywhere in the service name, and returns an empty list when no service
    /// matches.
    /// </summary>
    public List<ServiceDescription> GetServiceInfo(string nameLike)
    {
        return WMIServiceHelper.GetServiceInfo(nameLike);
    }

    public void OnServicesInstalled(ServiceUserConfig serviceUserConfig)
    {
        // No extra steps needed to handle service accounts
    }
}
