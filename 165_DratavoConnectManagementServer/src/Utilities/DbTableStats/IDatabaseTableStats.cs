/*
 * Collects table statistics into a DataSet and then reads a size in gigabytes from it, with both
 * steps reporting success through their return value.
 */
using System.Data;
using Dratavo.Connect.ManagementServer.Database;

namespace Dratavo.Connect.ManagementServer.Utilities.DbTableStats
{
    public interface IDatabaseTableStats
    {
        bool TryCollectStats(ApplicationDbContext context, out DataSet stats);

        bool TryGetSize(DataSet stats, out double sizeInGbs);
    }
}
