/*
 * Holds one database connection string in two forms: one normalized for connecting, one kept
 * separately for logging.
 */
using Microsoft.Data.SqlClient;

namespace Dratavo.Connect.ManagementServer
{
    public class ConnectionStrings
    {
        public string connectionStringLoggable;

        public string connectionStringUseable;

        public ConnectionStrings(string connectionStringUseable, string connectionStringLoggable)
        {
            this.connectionStringLoggable = connectionStringLoggable;
            // Passing the string through the builder re-emits it in canonical form and throws on
            // malformed keywords.
            this.connectionStringUseable =
                new SqlConnectionStringBuilder(connectionStringUseable).ConnectionString;
        }
    }
}
