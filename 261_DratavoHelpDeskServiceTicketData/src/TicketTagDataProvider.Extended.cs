namespace Dratavo.HelpDesk.Service.Ticket.Database.Interface
{
    using System;
    using System.Data;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// This class is a generated data provider, extended as per business needs
    /// </summary>
    public sealed partial class TicketTagDataProvider
    {
        /// <summary>
        /// Get a number of TicketTags by ids
        /// </summary>
        /// <param name="filter">The ids of the objects to process</param>
        /// <returns>TicketTags</returns>
        public ICollection<TicketTagDataWrapper> GetByPrefixedTicketIds(params string[] filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException("filter");
            }

            DataTable parameter = new DataTable();
            // Invariant culture keeps the table's string handling independent of the server
            // thread's culture.
            parameter.Locale = CultureInfo.InvariantCulture;
            // The column is non-nullable, so each row must carry a string; an empty filter array
            // still runs the query with an empty table-valued parameter.
            parameter.Columns.Add(new DataColumn("filter", typeof(string)) { AllowDBNull = false });

            // Unlike the integer filters elsewhere, ids are not de-duplicated here, so a repeated
            // prefixed id is sent once per occurrence. A null entry is rejected by the non-null
            // column when the row is added.
            foreach (var id in filter)
            {
                var row = parameter.NewRow();
                row["filter"] = id;
                parameter.Rows.Add(row);
            }

            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[TicketTag_GetFiltered_Id]";
                    // Structured sends the DataTable as a table-valued parameter, so its single
                    // column must match the procedure's table type in order and type.
                    command.Parameters.Add(new SqlParameter("@Filter", parameter) { SqlDbType = SqlDbType.Structured });

                    var retVal = new List<TicketTagDataWrapper>();
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            retVal.Add(this.ParseEntityWrapper(reader));
                        }
                    }

                    return retVal;
                }
            }
        }

        /// <summary>
        /// Delete all the tags for the tickets
        /// </summary>
        /// <param name="incidentTicketId">The id of the ticket</param>
        public void DeleteByTicketId(int incidentTicketId)
        {
            using(SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[TicketTag_DeleteByTicketId]";
                    // The int is boxed and never null, so ReplaceDbNulls always returns it
                    // unchanged.
                    command.Parameters.Add(new SqlParameter("@ticketId", ReplaceDbNulls(incidentTicketId)));

                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>Get a <see cref="TicketTagData"/> from the database.</summary>
        /// <param name="incidentTicketId">The incident ticket id of the TicketTag to fetch</param>
        /// <param name="tagId">The tag id of the TicketTag to fetch</param>
        /// <returns>Returns a <see cref="TicketTagData"/>.</returns>   
        public TicketTagData GetTicketTagAssociation(int? incidentTicketId, int? tagId)
        {
            // Returns null when no association exists, as Get does.
            return this.Get(incidentTicketId, tagId);
        }

        /// <summary>
        /// Gets the tags associated with a ticket
        /// </summary>
        /// <param name="incidentTicketId">The incident ticket id of the TicketTag to fetch</param>
        /// <returns>all TicketTags belonging to the ticket</returns>   
        public System.Collections.Generic.ICollection<TicketTagData> GetByTicketId(int incidentTicketId)
        {
            // Delegates to the multi-ticket lookup with a one-element filter, so the result is
            // empty rather than null when the ticket has no tags.
            return this.GetByFK_TicketTag_ToTicket(new int[] { incidentTicketId });
        }

        /// <summary>Delete All <see cref="TicketTagData"/> from the database for this tag.</summary>
        /// <param name="tagId">The tag id of the TicketTags to delete</param>
        public void Delete(int tagId)
        {
            // This overload takes a non-nullable int and removes every association for the tag,
            // whereas Delete(int?, int?) removes one pair.
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[TicketTag_DeleteByTagId]";
                    command.Parameters.Add(new SqlParameter("@tagId", ReplaceDbNulls(tagId)));

                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>Parse a "Wrapper Entity" from the <see cref="SqlDataReader"/>.</summary>
        /// <param name="reader">An active <see cref="SqlDataReader"/>.</param>
        /// <returns>An instance of <see cref="TicketTagDataWrapper"/>.</returns>
        private TicketTagDataWrapper ParseEntityWrapper(SqlDataReader reader)
        {
            return new TicketTagDataWrapper
            {
                IncidentTicketId = (int)reader.GetValue(reader.GetOrdinal("IncidentTicketId")),
                TagId = (int)reader.GetValue(reader.GetOrdinal("TagId")),
                TicketId = (string)reader.GetValue(reader.GetOrdinal("PrefixedId"))
            };
        }
    }
}
