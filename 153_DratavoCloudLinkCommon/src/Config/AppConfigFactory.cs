/*
 * Builds configuration readers from an explicit file, from the running executable's configuration,
 * or from the ConfigurationManager view. The two that return AppConfig also implement IAppConfig
 * for writing.
 */
using System;
using System.Configuration;
using System.IO;

namespace Dratavo.CloudLink.Common.Config
{
    public static class AppConfigFactory
    {
        public static IAppConfigReader FromFile(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentException(filePath);
            }

            if (!File.Exists(filePath))
            {
                // A missing file is reported as FileNotFoundException, with the path as its
                // message.
                throw new FileNotFoundException(filePath);
            }

            return new AppConfig(ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename  = filePath }, ConfigurationUserLevel.None));
        }

        public static IAppConfigReader FromConfigurationManager()
        {            
            return new ConfigurationManagerReader();
        }

        public static IAppConfigReader FromConfiguration()
        {
            return new AppConfig(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None));
        }
    }
}
