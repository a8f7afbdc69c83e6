using System.Xml.Serialization;

namespace Dratavo.Connect.Installer.Common.Configuration
{
    /// <summary>
    /// Information about the migration of the config.
    /// </summary>
    public class ConfigMigrationInfo
    {
        /// <summary>
        /// Migrate formerly set updateconfig.exe up to version 1.0.5 in componentid to AppSettings id.
        /// </summary>
        public bool MigrateComponentIdFromStoreToAppSettings { get; set; }

        /// <summary>
        /// Migrate from ProgramData/Dratavo/ConnectServer.{service-name}/appsettings.config to ProgramData/Dratavo/Directory.{service-name}/appsettings.json.
        /// </summary>
        public bool MigrateProgramDataAppSettingsFromXmlToJson { get; set; }
    }
}
