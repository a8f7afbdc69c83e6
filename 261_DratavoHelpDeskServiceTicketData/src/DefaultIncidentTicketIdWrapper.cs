using System;
using System.Data;
using System.Data.SqlClient;

namespace Dratavo.HelpDesk.Service.Ticket.Database.Interface
{
    /// <summary>Default, basic implementation of the IIncidentTicketIdWrapper interface.</summary>
    public class DefaultIncidentTicketIdWrapper : IIncidentTicketIdWrapper
    {
        /// <summary>The connection string to the database.</summary>
        private readonly string _connectionString;

        /// <summary>Initializes a new instance of the DefaultIncidentTicketIdWrapper class.</summary>
        /// <param name="connectionString">The connection string to the database.</param>
        public DefaultIncidentTicketIdWrapper(string connectionString)
        {
            // Unlike the other wrappers, this one fails at construction on a null connection
            // string rather than on first use.
            if (connectionString == null)
            {
                throw new ArgumentNullException("connectionString");
            }

            _connectionString = connectionString;
        }

        /// <summary>Gets the next ID to use for Incident IDs for a specific prefix.</summary>
        /// <param name="prefix">The prefix to get the next Incident ID for.</param>
        /// <returns>The next ID.</returns>
        public string GetNextCountForPrefix(string prefix)
        {
            // Null is rejected before opening a connection. An empty prefix is passed on to the
            // procedure as is.
            if (prefix == null)
            {
                throw new ArgumentNullException("prefix");
            }

            var countString = string.Empty;
            using (var conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                using (var esql = conn.CreateCommand())
                {
                    esql.CommandType = CommandType.StoredProcedure;
                    esql.CommandText = "[dbo].[GetNextCountForPrefix]";
                    // The count comes back through an output parameter, not a result set. That is
                    // why ExecuteNonQuery is enough here.
                    var outputParameter = new SqlParameter("@NextCount", SqlDbType.Int);
                    outputParameter.Direction = ParameterDirection.Output;
                    esql.Parameters.Add(outputParameter);
                    // Parameters are bound by name for stored procedures, so adding the output
                    // parameter before @Prefix does not matter.
                    esql.Parameters.Add(new SqlParameter("@Prefix", prefix));
                    esql.ExecuteNonQuery();
                    // The output value is read only after the command has run. The int is returned
                    // as text without the prefix, for example 42 becomes "42", and joining it to
                    // the prefix is left to the caller.
                    countString = outputParameter.Value.ToString();
                }
            }

            return countString;
        }
    }
}
