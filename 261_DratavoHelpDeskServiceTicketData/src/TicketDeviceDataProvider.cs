namespace Dratavo.HelpDesk.Service.Ticket.Database.Interface
{
    using System;
    using System.Data;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Linq;
    
    /// <summary>
    /// This class is a generated data provider. Updates to this file may cause incorrect behavior and will be lost if
    /// the code is regenerated.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NG Code Generator", "1.0")]
    public sealed class TicketDeviceDataProvider
    {
        private readonly string _connectionString;
        
        /// <summary>Initializes a new instance of the <see cref="TicketDeviceDataProvider"/> class.</summary>
        /// <param name="connectionString">A SQL Server connection string.</param>
        public TicketDeviceDataProvider(string connectionString)
        {
            if (connectionString == null)
            {
                throw new ArgumentNullException("connectionString");
            }
            
            _connectionString = connectionString;
        }
        
        #region Methods
        
        /// <summary>Update a <see cref="TicketDeviceData"/>.</summary>
        /// <param name="value">The value to update.</param>
        /// <param name="ignoreColumns">Those columns to ignore during update.</param>
        public void Update(TicketDeviceData value, TicketDeviceDataColumns ignoreColumns)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            
       using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                using (SqlCommand command = connection.CreateCommand())
                {
					command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "GEN_TicketDevice_Update";
                    command.Parameters.Add(new SqlParameter("@TicketDeviceId", ReplaceDbNulls(value.TicketDeviceId)) { SqlDbType = SqlDbType.Int });
					command.Parameters.Add(new SqlParameter("@IncidentTicketId", ReplaceDbNulls(value.IncidentTicketId)) { SqlDbType = SqlDbType.Int });
					command.Parameters.Add(new SqlParameter("@IncidentTicketIdHasValue", ((ignoreColumns & TicketDeviceDataColumns.IncidentTicketId) == TicketDeviceDataColumns.IncidentTicketId) ? 0 : 1));
					command.Parameters.Add(new SqlParameter("@DeviceId", ReplaceDbNulls(value.DeviceId)) { SqlDbType = SqlDbType.NVarChar });
					command.Parameters.Add(new SqlParameter("@DeviceIdHasValue", ((ignoreColumns & TicketDeviceDataColumns.DeviceId) == TicketDeviceDataColumns.DeviceId) ? 0 : 1));

                    command.ExecuteNonQuery();

                }
            }
        }
        
        /// <summary>Insert a TicketDeviceData.</summary>
        /// <param name="value">An instance of <see cref="TicketDeviceData"/> to insert.</param>
        public void Insert(TicketDeviceData value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                using (SqlCommand command = connection.CreateCommand())
                {
					command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_TicketDevice_Insert]";
					command.Parameters.Add(new SqlParameter("@IncidentTicketId", ReplaceDbNulls(value.IncidentTicketId)) { SqlDbType = SqlDbType.Int });
					command.Parameters.Add(new SqlParameter("@DeviceId", ReplaceDbNulls(value.DeviceId)) { SqlDbType = SqlDbType.NVarChar });
					SqlParameter ticketDeviceId = new SqlParameter("@TicketDeviceId", SqlDbType.Int) { Size = int.MaxValue };
                    ticketDeviceId.Direction = ParameterDirection.Output;
                    command.Parameters.Add(ticketDeviceId);

                    command.ExecuteNonQuery();
                    value.TicketDeviceId = (int) ReplaceDbNulls(ticketDeviceId.Value);
                }
            }
        }
        
        /// <summary>Delete a <see cref="TicketDeviceData"/> from the database.</summary>
        /// <param name="ticketDeviceId">The primary key of the ticket device.</param>
        public void Delete(int? ticketDeviceId)
        {
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                using (SqlCommand command = connection.CreateCommand())
                {
					command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_TicketDevice_Delete]";
					command.Parameters.Add(new SqlParameter("@ticketDeviceId", ReplaceDbNulls(ticketDeviceId)));

                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>Gets all <see cref="TicketDeviceData"/>.</summary>
        /// <returns>Returns the <see cref="TicketDeviceData"/> entries, empty if none found.</returns>
        public ICollection<TicketDeviceData> GetAll()
        {
        
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                using (SqlCommand command = connection.CreateCommand())
                {
				    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_TicketDevice_GetAll]";
                   
                    var retVal = new List<TicketDeviceData>();
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            retVal.Add(ParseEntity(reader));
                        }
                    }

                    return retVal;
                }
            }

        }
        
        /// <summary>
        /// Get a number of TicketDevices
        /// </summary>
        /// <param name="filter">The ids of the objects to process</param>
        /// <returns>TicketDevices</returns>
        public ICollection<TicketDeviceData> GetSpecific(params int[] filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException("filter");
            }
            
            DataTable parameter = new DataTable();
            parameter.Columns.Add(new DataColumn("filter", typeof(int)) {AllowDBNull = false});

            foreach (var id in filter.Distinct())
            {
                DataRow row = parameter.NewRow();
                row["filter"] = id;
                parameter.Rows.Add(row);
            }
                        
            using(SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                using (SqlCommand command = connection.CreateCommand())
                {
				    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_TicketDevice_GetFiltered]";
                    command.Parameters.Add(new SqlParameter("@Filter", parameter) { SqlDbType = SqlDbType.Structured });

                    var retVal = new List<TicketDeviceData>();
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            retVal.Add(ParseEntity(reader));
                        }
                    }

                    return retVal;
                }
            }
        }
        
        #endregion
        #region Private section
        
        /// <summary>Parse a "Entity" from the <see cref="SqlDataReader"/>.</summary>
        /// <param name="reader">An active <see cref="SqlDataReader"/>.</param>
        /// <returns>An instance of <see cref="TicketDeviceData"/>.</returns>
        private TicketDeviceData ParseEntity(SqlDataReader reader)
        {
		    return new TicketDeviceData
            {
				TicketDeviceId = (int) reader.GetValue(reader.GetOrdinal("TicketDeviceId")),
				IncidentTicketId = (int) reader.GetValue(reader.GetOrdinal("IncidentTicketId")),     
				DeviceId = (string) reader.GetValue(reader.GetOrdinal("DeviceId"))     
            };
        }
        
        /// <summary>Converts a list of integer into the SQL type.</summary>
        /// <param name="identifiers">A list of ids.</param>
        /// <returns>Returns a instance of <see cref="DataTable"/>.</returns>
        private DataTable Int32ListToDataTable(IEnumerable<int> identifiers)
        {
            DataTable list = new DataTable();
            list.Columns.Add(new DataColumn("Id", typeof(int)) {AllowDBNull = false});

            foreach (int id in identifiers)
            {
                DataRow row = list.NewRow();
                row["Id"] = id;
                list.Rows.Add(row);
            }

            return list;
        }
        
        /// <summary>Replaces null and DateTime.MinValue's with DBNull.Value</summary>
        /// <param name="value">The object to replate the value of.</param>
        /// <returns>DBNull if null or DateTime.MinValue, null if DBNull, otherwise the original value</returns>
        private static object ReplaceDbNulls(object value)
        {
            if (value is DateTime && ((DateTime)value) == DateTime.MinValue)
            {
                return DBNull.Value;
            }
            
            if (value == null)
            {
                return DBNull.Value;
            }
            
            if (value == DBNull.Value)
            {
                return null;
            }

            return value;
        }
        
        #endregion
    }
}
