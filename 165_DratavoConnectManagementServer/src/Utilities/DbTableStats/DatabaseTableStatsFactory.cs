/*
 * Gives each entity type its own new DatabaseTableStats instance with separate table-name state.
 */
namespace Dratavo.Connect.ManagementServer.Utilities.DbTableStats;

public class DatabaseTableStatsFactory : IDatabaseTableStatsFactory
{
    public IDatabaseTableStats CreateDatabaseTableStats(Type entityType)
    {
        return new DatabaseTableStats(entityType);
    }
}
