/*
 * Gives the base lock-and-status service its SQL Server connections, all built from the single
 * connection string passed in.
 */
using Microsoft.Data.SqlClient;
using Serilog;

namespace Dratavo.Connect.Common.SystemSynchronizedProcesses
{
    public class SynchronizedProcessesDatabaseService : SynchronizedProcessesDatabaseServiceBase
    {
        private readonly string connectionString;

        public SynchronizedProcessesDatabaseService(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>
        /// Returns a new, unopened connection on each call; the base class opens it and disposes
        /// it.
        /// </summary>
        protected override SqlConnection CreateDbConnection()
        {
            return new SqlConnection(connectionString);
        }
    }
}
