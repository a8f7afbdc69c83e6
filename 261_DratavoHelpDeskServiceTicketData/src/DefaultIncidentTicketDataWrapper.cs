using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;

namespace Dratavo.HelpDesk.Service.Ticket.Database.Interface
{
    /// <summary>Default, basic implementation of the IIncidentTicketDataWrapper interface.</summary>
    public class DefaultIncidentTicketDataWrapper : IIncidentTicketDataWrapper
    {
        /// <summary>Communicates with the back-end storage, generically.</summary>
        private readonly IncidentTicketDataProvider _provider;

        /// <summary>Communicates with the back-end storage, specifically.</summary>
        private readonly string _connectionString;

        /// <summary>Initializes a new instance of the DefaultIncidentTicketDataWrapper class.</summary>
        /// <param name="connectionString">The connection string to the database.</param>
        public DefaultIncidentTicketDataWrapper(string connectionString)
        {
            // The provider gets the same connection string that the hand-written queries below
            // use, so both paths reach the same database. This constructor does not check for null
            // the way DefaultIncidentTicketIdWrapper does.
            _provider = new IncidentTicketDataProvider(connectionString);
            _connectionString = connectionString;
        }

        /// <summary>Persists changes made to the Incident to the back-end store.</summary>
        /// <param name="value">The Incident to update.</param>
        /// <param name="ignoreColumns">The columns to exclude from the update operation.</param>
        public void Update(IncidentTicketData value, IncidentTicketDataColumns ignoreColumns)
        {
            _provider.Update(value, ignoreColumns);
        }

        /// <summary>Persists a new Incident to the back-end store.</summary>
        /// <param name="value">The Incident to add.</param>
        public void Insert(IncidentTicketData value)
        {
            _provider.Insert(value);
        }

        /// <summary>Retrieves all Incidents.</summary>
        /// <returns>A collection of Incidents.</returns>
        public ICollection<IncidentTicketData> GetAll()
        {
            return _provider.GetAll();
        }

        /// <summary>Gets all the Incidents assigned to a specific person.</summary>
        /// <param name="assigneeId">The ID of the assignee.</param>
        /// <returns>The Incidents assigned to the person.</returns>
        public ICollection<IncidentTicketData> GetByAssigneeId(int assigneeId)
        {
            return _provider.GetByAssigneeId(assigneeId);
        }

        /// <summary>Gets all the Incidents created by a specific person.</summary>
        /// <param name="creationUserId">The ID of the user who created the Incident.</param>
        /// <returns>The Incidents created by the person.</returns>
        public ICollection<IncidentTicketData> GetByCreationUserId(int creationUserId)
        {
            return _provider.GetByCreationUserId(creationUserId);
        }

        /// <summary>Gets all the Incidents reported by a specific person.</summary>
        /// <param name="reporterId">The ID of the reporter.</param>
        /// <returns>The Incidents reported by the person.</returns>
        public ICollection<IncidentTicketData> GetByReporterId(int reporterId)
        {
            return _provider.GetByReporterId(reporterId);
        }

        /// <summary>Gets all the Incidents resolved by a specific person.</summary>
        /// <param name="resolutionUserId">The ID of the user who marked the Incident resolved.</param>
        /// <returns>The Incidents resolved by the person.</returns>
        public ICollection<IncidentTicketData> GetByResolutionUserId(int resolutionUserId)
        {
            return _provider.GetByResolutionUserId(resolutionUserId);
        }

        /// <summary>Persists changes made to a collection of Incidents to the back-end store.</summary>
        /// <param name="entities">The Incidents to update.</param>
        public void Update(IEnumerable<IncidentTicketData> entities)
        {
            _provider.Update(entities);
        }

        /// <summary>Gets the Incident with a specific prefixed ID.</summary>
        /// <param name="id">The prefixed ID.</param>
        /// <param name="forUpdate">Whether to handle row locks appropriately for a future lock and write.</param>
        /// <returns>The Incident with the prefixed ID.</returns>
        public IncidentTicketData GetByPrefixedId(string id, bool forUpdate)
        {
            // The check runs before a connection is opened, so a null ID fails without a round
            // trip to the database.
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            using (var conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                using (var esql = conn.CreateCommand())
                {
                    esql.CommandType = CommandType.StoredProcedure;
                    // The procedure name is bracketed and schema-qualified. Renaming the stored
                    // procedure means changing this string, because nothing checks it at compile
                    // time.
                    esql.CommandText = string.Concat("[dbo].[", "IncidentTicket_GetByPrefixedId", "]");
                    esql.Parameters.Add(new SqlParameter("@PrefixedId", id));
                    // The flag goes to the procedure unchanged. Any row locking it asks for
                    // happens on the database side, inside this connection's scope.
                    esql.Parameters.Add(new SqlParameter("@ForUpdate", forUpdate));
                    IncidentTicketData entity = null;
                    using (var dataReader = esql.ExecuteReader())
                    {
                        // Every row is read, not just the first, so that a non-unique prefixed ID
                        // is caught instead of silently returning whichever row came first.
                        while (dataReader.Read())
                        {
                            // A second row means the prefixed ID matched more than one ticket. The
                            // lookup throws rather than pick one.
                            if (entity != null)
                            {
                                throw new InvalidOperationException("Duplicate Incident Prefixed IDs encountered");
                            }

                            entity = ParseEntity(dataReader);
                        }
                    }

                    // This is null when the procedure returned no rows. Callers must treat null as
                    // "not found", not as an error.
                    return entity;
                }
            }
        }

        /// <summary>Gets a collection of Incidents with specific prefixed IDs.</summary>
        /// <param name="filter">The prefixed IDs.</param>
        /// <returns>The matching Incidents.</returns>
        public ICollection<IncidentTicketData> GetSpecificPrefixedIds(params string[] filter)
        {
            // A null array is rejected, but an empty array is allowed. An empty array sends a
            // table with no rows to the procedure.
            if (filter == null)
            {
                throw new ArgumentNullException("filter");
            }

            // Create DataTable of the Id values
            var table = new DataTable
            {
                Locale = CultureInfo.InvariantCulture,
            };
            // The table becomes a table-valued parameter. Its single string column must line up
            // with the user-defined table type the procedure expects, so the column's position and
            // type matter.
            var column = new DataColumn("filter", typeof(string))
            {
                AllowDBNull = false,
            };
            table.Columns.Add(column);

            // A null element is refused when the row is added, because the column does not allow
            // nulls. This also happens before any connection is opened. Duplicate IDs are passed
            // through as separate rows.
            foreach (string arg in filter)
            {
                DataRow dataRow = table.NewRow();
                dataRow["filter"] = arg;
                table.Rows.Add(dataRow);
            }

            using (var conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                using (var esql = conn.CreateCommand())
                {
                    esql.CommandType = CommandType.StoredProcedure;
                    esql.CommandText = string.Concat("[dbo].[", "IncidentTicket_GetFiltered_PrefixedId", "]");
                    // Structured marks the DataTable as a table-valued parameter. Without it,
                    // ADO.NET cannot infer the type from a DataTable value.
                    esql.Parameters.Add(new SqlParameter("@Filter", table)
                    {
                        SqlDbType = SqlDbType.Structured,
                    });
                    var entities = new List<IncidentTicketData>();
                    using (var dataReader = esql.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            // Results come back in whatever order the procedure returns them, not
                            // in the order of the filter.
                            entities.Add(ParseEntity(dataReader));
                        }
                    }

                    return entities;
                }
            }
        }

        /// <summary>Gets a collection of Incidents with specific internal IDs.</summary>
        /// <param name="filter">The internal IDs.</param>
        /// <returns>The matching Incidents.</returns>
        public ICollection<IncidentTicketData> GetSpecific(params int[] filter)
        {
            return _provider.GetSpecific(filter);
        }

        /// <summary>Constructs an Incident from a SQL data reader, based on the results of a standard query to the database.</summary>
        /// <param name="reader">The reader.</param>
        /// <returns>The Incident constructed from the data.</returns>
        private static IncidentTicketData ParseEntity(SqlDataReader reader)
        {
            // Column lookup is by name, so the procedure's result set must include every column
            // read here. A missing column makes GetOrdinal throw.
            var entity = new IncidentTicketData();
            // SpecifyKind only relabels the value as UTC and does not convert it. A stored 10:00
            // is returned as 10:00 UTC, so the database must already hold UTC times.
            entity.CreationDate = DateTime.SpecifyKind((DateTime)reader.GetValue(reader.GetOrdinal("CreationDate")), DateTimeKind.Utc);
            entity.UpdateDate = DateTime.SpecifyKind((DateTime)reader.GetValue(reader.GetOrdinal("UpdateDate")), DateTimeKind.Utc);
            // Nullable date columns are checked for DBNull first. On NULL the entity's property
            // stays null instead of the cast throwing.
            var tempDate = reader.GetValue(reader.GetOrdinal("SubmissionDate"));

            if (tempDate != DBNull.Value)
            {
                entity.SubmissionDate = DateTime.SpecifyKind((DateTime)tempDate, DateTimeKind.Utc);
            }

            tempDate = reader.GetValue(reader.GetOrdinal("ResolutionDate"));
            if (tempDate != DBNull.Value)
            {
                entity.ResolutionDate = DateTime.SpecifyKind((DateTime)tempDate, DateTimeKind.Utc);
            }

            tempDate = reader.GetValue(reader.GetOrdinal("ResolutionTargetDate"));
            if (tempDate != DBNull.Value)
            {
                entity.ResolutionTargetDate = DateTime.SpecifyKind((DateTime)tempDate, DateTimeKind.Utc);
            }

            // Optional user columns follow the same pattern. A NULL leaves the property at null.
            var tempValue = reader.GetValue(reader.GetOrdinal("ResolutionUser"));
            if (tempValue != DBNull.Value)
            {
                entity.ResolutionUser = (string)tempValue;
            }

            tempValue = reader.GetValue(reader.GetOrdinal("ResolutionUserId"));
            if (tempValue != DBNull.Value)
            {
                entity.ResolutionUserId = (int)tempValue;
            }

            // IsDeleted is nullable on the entity, so a NULL here leaves it null rather than
            // false.
            tempValue = reader.GetValue(reader.GetOrdinal("IsDeleted"));
            if (tempValue != DBNull.Value)
            {
                entity.IsDeleted = (bool)reader.GetValue(reader.GetOrdinal("IsDeleted"));
            }

            tempValue = reader.GetValue(reader.GetOrdinal("Assignee"));
            if (tempValue != DBNull.Value)
            {
                entity.Assignee = (string)tempValue;
            }

            tempValue = reader.GetValue(reader.GetOrdinal("AssigneeId"));
            if (tempValue != DBNull.Value)
            {
                entity.AssigneeId = (int)tempValue;
            }

            tempValue = reader.GetValue(reader.GetOrdinal("CreationUser"));
            if (tempValue != DBNull.Value)
            {
                entity.CreationUser = (string)tempValue;
            }

            tempValue = reader.GetValue(reader.GetOrdinal("CreationUserId"));
            if (tempValue != DBNull.Value)
            {
                entity.CreationUserId = (int)tempValue;
            }

            // ReporterId is a non-nullable int on the entity, so a NULL column leaves it at 0.
            tempValue = reader.GetValue(reader.GetOrdinal("ReporterId"));
            if (tempValue != DBNull.Value)
            {
                entity.ReporterId = (int)tempValue;
            }

            // The columns from here on are cast without a DBNull check. A NULL in any of them
            // throws InvalidCastException, so the procedure must always return values for them.
            entity.IncidentTicketId = (int)reader.GetValue(reader.GetOrdinal("IncidentTicketId"));
            entity.PrefixedId = (string)reader.GetValue(reader.GetOrdinal("PrefixedId"));
            entity.Title = (string)reader.GetValue(reader.GetOrdinal("Title"));
            entity.Status = (string)reader.GetValue(reader.GetOrdinal("Status"));
            entity.Priority = (string)reader.GetValue(reader.GetOrdinal("Priority"));
            entity.Description = (string)reader.GetValue(reader.GetOrdinal("Description"));
            entity.ReportedMethod = (string)reader.GetValue(reader.GetOrdinal("ReportedMethod"));
            // The column name is spelled "ActivityID" here. GetOrdinal falls back to a
            // case-insensitive match, so it still finds "ActivityId".
            entity.ActivityId = (int)reader.GetValue(reader.GetOrdinal("ActivityID"));
            entity.IsReporterSubscribed = (bool)reader.GetValue(reader.GetOrdinal("IsReporterSubscribed"));
            entity.IsAssigneeSubscribed = (bool)reader.GetValue(reader.GetOrdinal("IsAssigneeSubscribed"));
            entity.GroupId = (int)reader.GetValue(reader.GetOrdinal("GroupId"));

            // Tag is marked obsolete on the entity, so assigning it compiles with a warning. It is
            // still filled so that callers reading it keep getting data.
            tempValue = reader.GetValue(reader.GetOrdinal("Tag"));
            if (tempValue != DBNull.Value)
            {
                entity.Tag = (string)tempValue;
            }
                
            return entity;
        }

        /// <summary>Deletes an Incident from the back-end storage.</summary>
        /// <param name="incidentTicketId">The ID of the Incident to delete.</param>
        public void Delete(int incidentTicketId)
        {
            _provider.Delete(incidentTicketId);
        }
    }
}
