using System;
using System.IO;
using System.Reflection;
using Dratavo.CloudLink.Common;

namespace Dratavo.CloudLink.Administration
{
    /// <summary>
    /// Resolves the installation directory once, lazily, based on the environment type.
    /// </summary>
    internal sealed class ConfigurationSupplier : IConfigurationSupplier
    {
        private readonly IAdministrationEnvironment _environment;
        private readonly Lazy<string> _installationDirectoryPath;

        public ConfigurationSupplier(IAdministrationEnvironment environment)
        {
            _environment = environment ?? throw new ArgumentNullException("environment");
            _installationDirectoryPath = new Lazy<string>(GetInstallationPath);
        }

        public string InstallationDirectoryPath
        {
            get { return _installationDirectoryPath.Value; }
        }

        /// <summary>
        /// Obtains path to DRATAVO CloudLink Administration installation from the registry.
        /// </summary>
        internal string GetInstallationPath()
        {
            // In local development the path is relative to this assembly's location.
            // Otherwise it is read from HKLM and is null if the value is absent.
            switch (_environment.Type)
            {
                case EnvironmentType.LocalDevelopment:
                    var binPath = new[] {typeof(ConfigurationSupplier).Assembly.Location, "..", "..", "..", "..", ".bin", "Debug"};
                    return Path.GetFullPath(Path.Combine(binPath));
                default:
                    return WinRegistryHelperWrapper.GetLocalMachineValue(@"SOFTWARE\DRATAVO\DRATAVO CloudLink Agent", "InstallationPath")?.ToString();
            }
        }

    }
}
