using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;

namespace Dratavo.HelpDesk.Service.Ticket.Database.Interface
{
    /// <summary>Default, basic implementation of the ITicketDeviceDataWrapper interface.</summary>
    public class DefaultTicketDeviceDataWrapper : ITicketDeviceDataWrapper
    {
        /// <summary>Communicates with the back-end storage, generically.</summary>
        private readonly TicketDeviceDataProvider _provider;

        /// <summary>Communicates with the back-end storage, specifically.</summary>
        private readonly string _connectionString;

        /// <summary>Initializes a new instance of the DefaultTicketDeviceDataWrapper class.</summary>
        /// <param name="connectionString">The connection string to the database.</param>
        public DefaultTicketDeviceDataWrapper(string connectionString)
        {
            // The provider gets the same connection string as the direct queries below, and
            // neither side checks it for null here.
            _provider = new TicketDeviceDataProvider(connectionString);
            _connectionString = connectionString;
        }

        /// <summary>Persists changes made to the Ticket Device association to the back-end store.</summary>
        /// <param name="value">The Ticket Device association to update.</param>
        /// <param name="ignoreColumns">The columns to exclude from the update operation.</param>
        public void Update(TicketDeviceData value, TicketDeviceDataColumns ignoreColumns)
        {
            _provider.Update(value, ignoreColumns);
        }

        /// <summary>Persists a new Ticket Device association to the back-end store.</summary>
        /// <param name="value">The Ticket Device association to add.</param>
        public void Insert(TicketDeviceData value)
        {
            _provider.Insert(value);
        }

        /// <summary>Deletes a Ticket Device association from the back-end storage.</summary>
        /// <param name="ticketDeviceId">The ID of the Ticket Device association to delete.</param>
        public void Delete(int? ticketDeviceId)
        {
            // The nullable ID is handed straight to the provider. What a null ID does depends on
            // the provider.
            _provider.Delete(ticketDeviceId);
        }

        /// <summary>Retrieves all Ticket Device associations.</summary>
        /// <returns>A collection of Ticket Device associations.</returns>
        public ICollection<TicketDeviceData> GetAll()
        {
            return _provider.GetAll();
        }

        /// <summary>Gets all devices, with their associated prefixed (not internal) Incident IDs.</summary>
        /// <returns>The devices, wrapped with prefixed Incident IDs.</returns>
        public ICollection<TicketDeviceDataWrapper> GetAllTicketsWithDevices()
        {
            // The procedure must return a PrefixedId column alongside the association columns,
            // because ParseEntityWrapper reads it by name.
            using (var conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                using (var esql = conn.CreateCommand())
                {
                    esql.CommandType = CommandType.StoredProcedure;
                    esql.CommandText = string.Concat("[dbo].[", "DeviceTicket_GetAll", "]");
                    var entities = new List<TicketDeviceDataWrapper>();
                    using (var dataReader = esql.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            // Each row becomes a wrapper that carries the ticket's prefixed ID as
                            // well as the internal ID.
                            entities.Add(ParseEntityWrapper(dataReader));
                        }
                    }

                    return entities;
                }
            }
        }

        /// <summary>Gets the Ticket Device associations for an Incident.</summary>
        /// <param name="incidentTicketId">The internal Incident ID to get associations for.</param>
        /// <returns>The associations for the Incident.</returns>
        public ICollection<TicketDeviceData> GetByTicketId(int incidentTicketId)
        {
            using (var conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                using (var esql = conn.CreateCommand())
                {
                    esql.CommandType = CommandType.StoredProcedure;
                    // The internal ticket ID is sent as @TicketId. Every association row for that
                    // ticket is returned, and an empty list means the ticket has no devices.
                    esql.CommandText = string.Concat("[dbo].[", "TicketDevice_GetByTicketId", "]");
                    esql.Parameters.Add(new SqlParameter("@TicketId", incidentTicketId));
                    var entities = new List<TicketDeviceData>();
                    using (var dataReader = esql.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            entities.Add(ParseEntity(dataReader));
                        }
                    }

                    return entities;
                }
            }
        }

        /// <summary>Gets the Ticket Device associations for some Incidents.</summary>
        /// <param name="filter">The prefixed Incident IDs to get associations for.</param>
        /// <returns>The associations for the Incidents.</returns>
        public ICollection<TicketDeviceDataWrapper> GetByTicketIds(params string[] filter)
        {
            // A null array is rejected, and an empty array sends an empty table. The values are
            // prefixed ticket IDs, not internal IDs.
            if (filter == null)
            {
                throw new ArgumentNullException("filter");
            }

            // Create DataTable of the Id values
            var table = new DataTable
            {
                Locale = CultureInfo.InvariantCulture,
            };
            // The column must match the procedure's table type in position and type. Because nulls
            // are not allowed, a null element fails while the rows are being built, before any
            // connection is opened.
            var column = new DataColumn("filter", typeof(string))
            {
                AllowDBNull = false,
            };
            table.Columns.Add(column);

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
                    esql.CommandText = string.Concat("[dbo].[", "DeviceTicket_GetFiltered_Id", "]");
                    // Structured makes the DataTable go over as a table-valued parameter, so all
                    // IDs travel in one call.
                    esql.Parameters.Add(new SqlParameter("@Filter", table)
                    {
                        SqlDbType = SqlDbType.Structured,
                    });
                    var entities = new List<TicketDeviceDataWrapper>();
                    using (var dataReader = esql.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            // The results use the wrapper shape, so this procedure must also
                            // return PrefixedId.
                            entities.Add(ParseEntityWrapper(dataReader));
                        }
                    }

                    return entities;
                }
            }
        }

        /// <summary>Deletes the Ticket Device associations for an Incident.</summary>
        /// <param name="incidentTicketId">The internal Incident ID to delete associations for.</param>
        public void DeleteByTicketId(int incidentTicketId)
        {
            // This removes every association for one ticket in a single call. It does not delete
            // the devices or the ticket itself.
            using (var conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                using (var esql = conn.CreateCommand())
                {
                    esql.CommandType = CommandType.StoredProcedure;
                    esql.CommandText = string.Concat("[dbo].[", "TicketDevice_Delete", "]");
                    esql.Parameters.Add(new SqlParameter("@TicketId", incidentTicketId));
                    // No affected-row count is checked, so a ticket with no associations completes
                    // without error.
                    esql.ExecuteNonQuery();
                }
            }
        }

        /// <summary>Gets a collection of Ticket Device associations with the specific IDs.</summary>
        /// <param name="filter">The IDs of the associations to retrieve.</param>
        /// <returns>The matching Ticket Device associations.</returns>
        public ICollection<TicketDeviceData> GetSpecific(params int[] filter)
        {
            return _provider.GetSpecific(filter);
        }

        /// <summary>Constructs a Ticket Device association from a SQL data reader, based on the results of a standard query to the database.</summary>
        /// <param name="reader">The reader.</param>
        /// <returns>The Ticket Device association constructed from the data.</returns>
        private static TicketDeviceData ParseEntity(SqlDataReader reader)
        {
            // Columns are read by name and cast without DBNull checks. A NULL in any of them
            // throws InvalidCastException.
            var result = new TicketDeviceData
            {
                TicketDeviceId = (int)reader.GetValue(reader.GetOrdinal("TicketDeviceId")),
                IncidentTicketId = (int)reader.GetValue(reader.GetOrdinal("IncidentTicketId")),
                DeviceId = (string)reader.GetValue(reader.GetOrdinal("DeviceId")),
            };

            return result;
        }

        /// <summary>Constructs a wrapped Ticket Device association from a SQL data reader, based on the results of a standard query to the database.</summary>
        /// <param name="reader">The reader.</param>
        /// <returns>The wrapped Ticket Device association constructed from the data.</returns>
        private static TicketDeviceDataWrapper ParseEntityWrapper(SqlDataReader reader)
        {
            // This is the same as ParseEntity plus PrefixedId, which is mapped to TicketId.
            // Procedures feeding this method must return all four columns.
            var result = new TicketDeviceDataWrapper
            {
                TicketDeviceId = (int)reader.GetValue(reader.GetOrdinal("TicketDeviceId")),
                IncidentTicketId = (int)reader.GetValue(reader.GetOrdinal("IncidentTicketId")),
                DeviceId = (string)reader.GetValue(reader.GetOrdinal("DeviceId")),
                TicketId = (string)reader.GetValue(reader.GetOrdinal("PrefixedId")),
            };

            return result;
        }
    }
}
