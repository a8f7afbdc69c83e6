/*
 * Database purposes numbered from one, so zero matches no name.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities;

public enum ConfigDatabasePurposes
{
    Ms = 1,
    Historical = 2,
    LoggingForMs = 3,
    LoggingForLs = 4,
    FileStore = 5
}
