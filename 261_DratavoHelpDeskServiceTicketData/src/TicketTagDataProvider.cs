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
    public sealed partial class TicketTagDataProvider : ITicketTagDataProvider
    {
        private readonly string _connectionString;
        
        /// <summary>Initializes a new instance of the <see cref="TicketTagDataProvider"/> class.</summary>
        /// <param name="connectionString">A SQL Server connection string.</param>
        public TicketTagDataProvider(string connectionString)
        {
            if (connectionString == null)
            {
                throw new ArgumentNullException("connectionString");
            }
            
            _connectionString = connectionString;
        }
        
        #region Methods
        
        /// <summary>Insert a TicketTagData.</summary>
        /// <param name="value">An instance of <see cref="TicketTagData"/> to insert.</param>
        public void Insert(TicketTagData value)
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
                    command.CommandText = "[dbo].[GEN_TicketTag_Insert]";
                    command.Parameters.Add(new SqlParameter("@IncidentTicketId", ReplaceDbNulls(value.IncidentTicketId)) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@TagId", ReplaceDbNulls(value.TagId)) { SqlDbType = SqlDbType.Int });
                   command.ExecuteNonQuery();
                }
            }
        }
        
        /// <summary>Delete a <see cref="TicketTagData"/> from the database.</summary>
        /// <param name="incidentTicketId">The incident ticket id of the TicketTag to delete.</param>
        /// <param name="tagId">The tag id of the TicketTag to delete.</param>
        public void Delete(int? incidentTicketId, int? tagId)
        {
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                using (SqlCommand command = connection.CreateCommand())
                {
					command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_TicketTag_Delete]";
					command.Parameters.Add(new SqlParameter("@incidentTicketId", ReplaceDbNulls(incidentTicketId)));
					command.Parameters.Add(new SqlParameter("@tagId", ReplaceDbNulls(tagId)));

                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>Gets a <see cref="TicketTagData"/> by its keys.</summary>
        /// <param name="incidentTicketId">The incident ticket id.</param>
        /// <param name="tagId">The tag id.</param>
        /// <returns>Returns the <see cref="TicketTagData"/>, or null if none found.</returns>
        public TicketTagData Get(int? incidentTicketId, int? tagId)
        {
        
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                using (SqlCommand command = connection.CreateCommand())
                {
					command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_TicketTag_Get]";
					command.Parameters.Add(new SqlParameter("@incidentTicketId", ReplaceDbNulls(incidentTicketId)));
					command.Parameters.Add(new SqlParameter("@tagId", ReplaceDbNulls(tagId)));
					
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            return ParseEntity(reader);
                        }
                    }

                    return null;
                }
            }

        }
        
        /// <summary>Gets the <see cref="TicketTagData"/> entries for a tag.</summary>
        /// <param name="tagId">The tag id.</param>
        /// <returns>Returns the <see cref="TicketTagData"/> entries, empty if none found.</returns>
        public ICollection<TicketTagData> GetByTagId(int? tagId)
        {
        
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                using (SqlCommand command = connection.CreateCommand())
                {
					command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_TicketTag_GetByIndex_TagId]";
					command.Parameters.Add(new SqlParameter("@tagId", ReplaceDbNulls(tagId)));
					
                    var retVal = new List<TicketTagData>();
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
        
        /// <summary>Gets the <see cref="TicketTagData"/> entries for a number of tickets.</summary>
        /// <param name="filter">The incident ticket ids.</param>
        /// <returns>Returns the <see cref="TicketTagData"/> entries, empty if none found.</returns>
        public ICollection<TicketTagData> GetByFK_TicketTag_ToTicket(params int[] filter)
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

            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                using (SqlCommand command = connection.CreateCommand())
                {
					command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_TicketTag_GetByFK_FK_TicketTag_ToTicket]";
                    command.Parameters.Add(new SqlParameter("@Filter", parameter) { SqlDbType = SqlDbType.Structured });
					
                    var retVal = new List<TicketTagData>();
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
        /// <returns>An instance of <see cref="TicketTagData"/>.</returns>
        private TicketTagData ParseEntity(SqlDataReader reader)
        {
		    return new TicketTagData
            {
				IncidentTicketId = (int) reader.GetValue(reader.GetOrdinal("IncidentTicketId")),     
				TagId = (int) reader.GetValue(reader.GetOrdinal("TagId"))     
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
