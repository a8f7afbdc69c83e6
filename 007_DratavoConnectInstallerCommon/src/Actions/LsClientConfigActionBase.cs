using Dratavo.Connect.Common;
using Dratavo.Connect.Common.HostAccess;

namespace Dratavo.Connect.Installer.Common.Actions
{
    /// <summary>
    /// Version-specific actions for updating the logger client config file.
    /// </summary>
    public abstract class LsClientConfigActionBase(ProductVersion version)
    {
        /// <summary>Version this implementation handles.</summary>
        protected ProductVersion Version { get; init; } = version;

        /// <summary>Update the logger config file with the logging service URL. Resolves path via container from installer config.</summary>
        public void UpdateLogggingServiceAddressInConfigFile(InstallerConfigs installerConfigs, ServiceConfig config, FileContainer container)
        {
            string newValue = $"https://{config.LogServiceIp}:{config.LogServicePort}";
            // The version-specific path from the derived class goes through the container before
            // use.
            string configPath = container.ResolvePath(GetEffectiveLoggerConfigPath(installerConfigs, config));
            // A null or empty resolved path skips the update silently: nothing is written and no
            // error is raised.
            if (!string.IsNullOrEmpty(configPath))
            {
                UpdateLsClientConfig(configPath, newValue);
            }
        }

        /// <summary>Apply single value update to the logger config file at given path.</summary>
        protected abstract void UpdateLsClientConfig(string configFileName, string newValue);

        /// <summary>Resolve effective logger config path from installer config.</summary>
        protected abstract string GetEffectiveLoggerConfigPath(InstallerConfigs installerConfigs, ServiceConfig config);
    }
}
