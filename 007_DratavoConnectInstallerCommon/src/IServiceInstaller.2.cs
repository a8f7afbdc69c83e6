namespace Dratavo.Connect.Installer.Common
{
    using Dratavo.Connect.Installer.Common.Configuration;

    /// <summary>
    /// The service installer.
    /// </summary>
    public interface IServiceInstaller
    {
        /// <summary>
        /// Create the service.
        /// </summary>
        /// <param name="serviceName">The service name.</param>
        /// <param name="displayName">The service display name.</param>
        /// <param name="serviceDescription">The service description.</param>
        /// <param name="path">The service path.</param>
        /// <param name="isRunAutomaticallyOnStartup">The service runs automatically on startup.</param>
        /// <param name="userConfig">Service user config.</param>
        /// <returns>The create service result.</returns>
        (bool isSuccessful, string message) Create(string serviceName, string displayName, string serviceDescription, string path, bool isRunAutomaticallyOnStartup, ServiceUserConfig userConfig);

        /// <summary>
        /// Set service recovery actions for all failures, so service will try to restart a service on first, second and subsequent failures.
        /// </summary>
        /// <param name="serviceName">Service name</param>
        /// <returns>The update service result</returns>
        (bool isSuccessful, string message) SetRecoveryActions(string serviceName);

        /// <summary>
        /// Changes the start type for the specified service to manual.
        /// </summary>
        /// <param name="serviceName">Service name</param>
        (bool isSuccessful, string message) SetManualStartMode(string serviceName);

        /// <summary>
        /// Delete the service.
        /// </summary>
        /// <param name="serviceName">The service name.</param>
        /// <returns>The delete service result.</returns>
        (bool isSuccessful, string message) Delete(string serviceName);

        /// <summary>
        /// Get service infos by service name like.
        /// </summary>
        /// <param name="nameLike">The service name like.</param>
        /// <returns>The service infos.</returns>
        List<ServiceDescription> GetServiceInfo(string nameLike);

        /// <summary>
        /// Takes the same ServiceUserConfig type that Create receives. Unlike the other members, it
        /// returns no success flag or message, so a caller cannot see whether it succeeded from its
        /// result.
        /// </summary>
        void OnServicesInstalled(ServiceUserConfig serviceUserConfig);
    }
}
