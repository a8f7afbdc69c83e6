using System.IO;

namespace Dratavo.CloudLink.Administration
{
    /// <summary>
    /// Builds the config and log paths relative to the installation directory.
    /// </summary>
    public static class ConfigurationSupplierExtensions
    {
        public const string AppConfigurationFileName = "Dratavo.CloudLink.Agent.exe.config";
        private const string Log4NetConfigFileName = "log4net.config";

        /// <summary>
        /// Obtains full path from relative path to installation directory of Administration.
        /// </summary>
        /// <param name="relativePath">File or directory relative to installation directory.</param>
        /// <returns>Absolute path to the file or directory.</returns>
        public static string GetInstallationRelativePath(this IConfigurationSupplier configurationSupplier, string relativePath)
        {
            // A null supplier or a blank relative path throws. A null installation path would
            // surface inside Path.Combine.
            if (configurationSupplier == null)
            {
                throw new System.ArgumentNullException("configurationSupplier");
            }

            if (string.IsNullOrWhiteSpace(relativePath))
            {
                throw new System.ArgumentException("relativePath");
            }

            return Path.Combine(configurationSupplier.InstallationDirectoryPath, relativePath);
        }

        public static string GetCloudLinkConfigFilePath(this IConfigurationSupplier configurationSupplier)
        {
            // NOTE: Even though it doesn't follow the same naming convention as that of Agent, 
            // we want it to have the same name for easy maintenance from Users perspective.
            return configurationSupplier.GetInstallationRelativePath(AppConfigurationFileName);
        }

        /// <summary>
        /// The general log configuration is taken from the installation directory, next to the
        /// agent config file.
        /// </summary>
        public static string GetLog4NetConfigFilePath(this IConfigurationSupplier configurationSupplier)
        {
            return configurationSupplier.GetInstallationRelativePath(Log4NetConfigFileName);
        }
    }
}
