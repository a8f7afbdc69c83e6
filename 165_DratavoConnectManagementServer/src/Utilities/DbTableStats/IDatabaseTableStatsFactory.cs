/*
 * Creates a table-statistics collector for a given entity type.
 */
using System;

namespace Dratavo.Connect.ManagementServer.Utilities.DbTableStats
{
    public interface IDatabaseTableStatsFactory
    {
        IDatabaseTableStats CreateDatabaseTableStats(Type entityType);
    }
}
