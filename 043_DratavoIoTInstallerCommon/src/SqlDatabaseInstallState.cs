/*
 * Holds install data for one database: owning service, database name, optional backup file and
 * whether backup is required.
 */
using Dratavo.IoT.Common.Installer;


namespace Dratavo.IoT.Installer.Common
{
    internal class SqlDatabaseInstallState
    {
        public ServiceNamesEnum OwnerService { get; set; }
        public string Name { get; set; }
        public string? BackupFile { get; set; }
        public bool IsBackupRequired { get; set; }
    }
}
