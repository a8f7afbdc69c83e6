/*
 * Records which service owns a SQL database, its backup file, and whether a backup is needed.
 */
using Dratavo.Connect.Common.Installer;

namespace Dratavo.Connect.Installer.Common;

internal class SqlDatabaseInstallState
{
    public ServiceNamesEnum OwnerService { get; set; }
    
    public string Name { get; set; }
    
    public string BackupFile { get; set; }
    
    public bool IsBackupRequired { get; set; }
}
