/*
 * Builds a new DatabaseTableStats for the given entity type on each call, caching nothing.
 */
namespace Dratavo.IoT.ManagementServer.Utilities.DbTableStats
{
    public class DatabaseTableStatsFactory : IDatabaseTableStatsFactory
    {
        public IDatabaseTableStats CreateDatabaseTableStats(Type entityType)
        {
            return new DatabaseTableStats(entityType);
        }
    }
}
