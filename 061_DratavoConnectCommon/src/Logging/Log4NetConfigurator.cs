using log4net;
using log4net.Config;
using log4net.Repository;
using Dratavo.Connect.Common.LocalSettings;
using System.Globalization;
using System.IO;

namespace Dratavo.Connect.Common.Logging
{
    public class Log4NetConfigurator
    {
        public const string Log4NetConfigurationFileName = "log4net.config";
        public const string Log4NetConfigurationFileNameDb = "dblog4net.config";

        private static string? startupConfigFileName;

        public static void ConfigureOnStartup(string componentId, string? configFileName = null)
        {
            //Set default culture for reading numbers with decimal point.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.InvariantCulture;

            startupConfigFileName = configFileName;
            var configFileInfo = GetConfigFileInfo(startupConfigFileName);
            XmlConfigurator.Configure(configFileInfo);

            ComponentId = componentId;
        }

        public static void Restart()
        {
            //Save current component id
            var id = ComponentId;

            ILoggerRepository repository = LogManager.GetRepository(); // Get the existing repository
            LogManager.Shutdown(); // Shutdown the logging system cleanly, this flushes buffers and performs the configured actions.

            var configFileInfo = GetConfigFileInfo(startupConfigFileName);
            if (configFileInfo.Exists)
                XmlConfigurator.Configure(repository, configFileInfo); // Configure the logging subsystem using your config file
            else
                XmlConfigurator.Configure(repository); // configure with default configuration settings.

            //Reset component Id
            ComponentId = id;
        }

        private static FileInfo GetConfigFileInfo(string? configFileName = null)
        {
            return new(Path.Combine(Paths.GetPathConfigDirectory(null), configFileName ?? Log4NetConfigurationFileName));
        }

        public static string? ComponentId
        {
            get => GlobalContext.Properties["ComponentId"] as string;
            set
            {
                if (!string.IsNullOrEmpty(value))
                    GlobalContext.Properties["ComponentId"] = value;
            }
        }
    }
}
