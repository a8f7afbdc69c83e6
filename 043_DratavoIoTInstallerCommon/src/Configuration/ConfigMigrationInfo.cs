/*
 * Two flags naming which configuration migrations to perform; both default to false.
 */
namespace Dratavo.IoT.Installer.Common.Configuration
{
    public class ConfigMigrationInfo
    {
        public bool MigrateComponentIdFromStoreToAppSettings { get; set; }
        public bool MigrateProgramDataAppSettingsFromXmlToJson { get; set; }
    }
}
