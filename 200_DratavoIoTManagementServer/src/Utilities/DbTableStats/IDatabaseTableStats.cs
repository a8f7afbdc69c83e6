using Dratavo.IoT.ManagementServer.Database;
using System.Data;

namespace Dratavo.IoT.ManagementServer.Utilities.DbTableStats
{
    /// <summary>
    /// Table size statistics for one entity's table.
    /// </summary>
    public interface IDatabaseTableStats
    {
        /// <summary>
        /// Load statistics of database table
        /// </summary>
        /// <param name="context">Application context</param>
        /// <param name="stats">Database table stats as a DataSet</param>
        /// <returns>True if database table exist</returns>
        bool TryCollectStats(ApplicationDbContext context, out DataSet stats);

        /// <summary>
        /// Try get a size in GB from database table stats
        /// </summary>
        /// <param name="stats">Database table stats</param>
        /// <param name="sizeInGbs">A size in GB</param>
        /// <returns>True if reading was successful</returns>
        bool TryGetSize(DataSet stats, out double sizeInGbs);
    }
}
