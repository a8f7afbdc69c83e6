using Dratavo.Connect.Installer.Common.Configuration;

namespace Dratavo.Connect.Installer.Common;

/// <summary>
/// Platform-neutral service operations. Each returns the outcome together with the tool output,
/// which is used as the failure text.
/// </summary>
public interface IServiceInstaller
{
    /// <summary>
    /// Creates a new service.
    /// </summary>
    /// <param name="path">Full path to the executable</param>
    /// <param name="userConfig">Optional: If specified, the service will use these credential to run</param>
    (bool success, string failedResult) Create(string serviceName,
        string displayName,
        string serviceDescription,
        string path,
        bool isRunAutomaticallyOnStartup,
        ServiceUserConfig userConfig);

    (bool success, string failedResult) SetRecoveryActions(string serviceName);

    (bool success, string failedResult) SetManualStartMode(string serviceName);

    (bool success, string failedResult) Delete(string serviceName);

    List<ServiceDescription> GetServiceInfo(string nameLike);

    /// <summary>
    /// Runs after the services are installed. A null serviceUserConfig means no service account was
    /// given.
    /// </summary>
    void OnServicesInstalled(ServiceUserConfig? serviceUserConfig);
}
