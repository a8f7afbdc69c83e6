using System;

namespace Dratavo.IoT.ManagementServer.Utilities.DbTableStats
{
    /// <summary>
    /// Creates a stats collector bound to the table of one entity type.
    /// </summary>
    public interface IDatabaseTableStatsFactory
    {
        /// <summary>
        /// Get Database Table Stats collector for desired entity
        /// </summary>
        /// <param name="entityType">Entity type</param>
        /// <returns>Database table stats collector</returns>
        IDatabaseTableStats CreateDatabaseTableStats(Type entityType);
    }
}
