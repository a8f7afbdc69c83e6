namespace Dratavo.HelpDesk.Service.Ticket.Database.Interface
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    
    /// <summary>
    /// DataProvider that maps data table dbo.TicketAssociation to entity TicketAssociationData. Automatically generated.
    /// </summary>
    [GeneratedCode("NG Code Generator", "1.0")]
    public sealed class TicketAssociationDataProvider : ITicketAssociationDataProvider
    {
        /// <summary>
        /// Connectionstring used when opening a new SqlConnection.
        /// </summary>
        private readonly string _connectionString;
        /// <summary>
        /// Constructor for TicketAssociationDataProvider.
        /// </summary>
        /// <param name="connectionString">Connectionstring to use when connecting to the database.</param>
        /// <exception cref="ArgumentNullException">Thrown when connectionString parameter is null</exception>
        public TicketAssociationDataProvider(string connectionString)
        {
            if (connectionString == null)
            {
                throw new ArgumentNullException("connectionString");
            }
            this._connectionString = connectionString;
        }
        /// <summary>
        /// Update a row in TicketAssociation. Only columns that should not be ignored will be updated with the values in value.
        /// </summary>
        /// <param name="value">Contains the new values when updating.</param>
        /// <param name="ignoreColumns">Columns that should be ignored when updating the data.</param>
        /// <exception cref="ArgumentNullException">Thrown when value is null.</exception>
        public void Update(TicketAssociationData value, TicketAssociationDataColumns ignoreColumns)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            using (SqlConnection connection = new SqlConnection(this._connectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "GEN_TicketAssociation_Update";
   					command.Parameters.Add(new SqlParameter("@TicketAssociationId", ReplaceDbNulls(value.TicketAssociationId)) { SqlDbType = SqlDbType.Int });
   					command.Parameters.Add(new SqlParameter("@SourceIncidentTicketId", ReplaceDbNulls(value.SourceIncidentTicketId)) { SqlDbType = SqlDbType.Int });
					command.Parameters.Add(new SqlParameter("@SourceIncidentTicketIdHasValue", (ignoreColumns & TicketAssociationDataColumns.SourceIncidentTicketId) == TicketAssociationDataColumns.SourceIncidentTicketId ? 0 : 1));
   					command.Parameters.Add(new SqlParameter("@DestinationIncidentTicketId", ReplaceDbNulls(value.DestinationIncidentTicketId)) { SqlDbType = SqlDbType.Int });
					command.Parameters.Add(new SqlParameter("@DestinationIncidentTicketIdHasValue", (ignoreColumns & TicketAssociationDataColumns.DestinationIncidentTicketId) == TicketAssociationDataColumns.DestinationIncidentTicketId ? 0 : 1));
   					command.Parameters.Add(new SqlParameter("@AssociationType", ReplaceDbNulls(value.AssociationType)) { SqlDbType = SqlDbType.NVarChar });
					command.Parameters.Add(new SqlParameter("@AssociationTypeHasValue", (ignoreColumns & TicketAssociationDataColumns.AssociationType) == TicketAssociationDataColumns.AssociationType ? 0 : 1));
                    command.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Insert a new row in TicketAssociation.
        /// </summary>
        /// <param name="value">TicketAssociationData containing the data.</param>
        /// <exception cref="ArgumentNullException">Thrown when value is null.</exception>
        public void Insert(TicketAssociationData value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            using (SqlConnection connection = new SqlConnection(this._connectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_TicketAssociation_Insert]";
   					command.Parameters.Add(new SqlParameter("@SourceIncidentTicketId", ReplaceDbNulls(value.SourceIncidentTicketId)) { SqlDbType = SqlDbType.Int });
   					command.Parameters.Add(new SqlParameter("@DestinationIncidentTicketId", ReplaceDbNulls(value.DestinationIncidentTicketId)) { SqlDbType = SqlDbType.Int });
   					command.Parameters.Add(new SqlParameter("@AssociationType", ReplaceDbNulls(value.AssociationType)) { SqlDbType = SqlDbType.NVarChar });
					var ticketAssociationIdParameter = new SqlParameter("@TicketAssociationId", SqlDbType.Int) { Size = int.MaxValue };
                    ticketAssociationIdParameter.Direction = ParameterDirection.Output;
					command.Parameters.Add(ticketAssociationIdParameter);
                    command.ExecuteNonQuery();
 					value.TicketAssociationId = (int)ReplaceDbNulls(ticketAssociationIdParameter.Value);
                }
            }
        }
        /// <summary>
        /// Delete a row in TicketAssociation.
        /// </summary>
        /// <param name="ticketAssociationId">Value for column TicketAssociationId.</param>
        public void Delete(int? ticketAssociationId)
        {
            using (SqlConnection connection = new SqlConnection(this._connectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_TicketAssociation_Delete]";
   					command.Parameters.Add(new SqlParameter("@ticketAssociationId", ReplaceDbNulls(ticketAssociationId)));
                    command.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Bulk delete a set of rows in TicketAssociation.
        /// </summary>
        /// <param name="entities">Entities to the records that should be deleted in table TicketAssociation</param>
        /// <exception cref="ArgumentNullException">Thrown when entities is null.</exception>
        public void Delete(IEnumerable<int> entities)
        {
            if (entities == null) throw new ArgumentNullException("entities");
            var dataTable = this.Int32ListToDataTable(entities);
            using (SqlConnection connection = new SqlConnection(this._connectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_TicketAssociation_BulkDelete]";
					command.Parameters.Add(new SqlParameter("@Records", dataTable) { SqlDbType = SqlDbType.Structured });
                    command.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Bulk update a set of rows in TicketAssociation.
        /// </summary>
        /// <param name="entities">Entities containing the data that should be updated in table TicketAssociation</param>
        /// <exception cref="ArgumentNullException">Thrown when entities is null.</exception>
        public void Update(IEnumerable<TicketAssociationData> entities)
        {
            if (entities == null) throw new ArgumentNullException("entities");
            var dataTable = this.TicketAssociationDataListToDataTable(entities);
            using (SqlConnection connection = new SqlConnection(this._connectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_TicketAssociation_BulkModify]";
					command.Parameters.Add(new SqlParameter("@Records", dataTable) { SqlDbType = SqlDbType.Structured });
                    command.ExecuteNonQuery();
                }
            }
        }
        private TicketAssociationData ParseEntity(System.Data.SqlClient.SqlDataReader reader)
        {
            return new TicketAssociationData()
                       {
                           TicketAssociationId = (int)reader.GetValue(reader.GetOrdinal("TicketAssociationId"))
                           , SourceIncidentTicketId = (int)reader.GetValue(reader.GetOrdinal("SourceIncidentTicketId"))
                           , DestinationIncidentTicketId = (int)reader.GetValue(reader.GetOrdinal("DestinationIncidentTicketId"))
                           , AssociationType = (string)reader.GetValue(reader.GetOrdinal("AssociationType"))
                       };
        }
        private DataTable Int32ListToDataTable(IEnumerable<int> identifiers)
        {
            var dataTable = new DataTable();
            dataTable.Columns.Add(new DataColumn("Id", typeof(int)) { AllowDBNull = false });
            foreach (var identifier in identifiers)
            {
                DataRow dataRow = dataTable.NewRow();
                dataRow["Id"] = identifier;
                dataTable.Rows.Add(dataRow);
            }
            return dataTable;
        }
        private DataTable TicketAssociationDataListToDataTable(IEnumerable<TicketAssociationData> entities)
        {
            var dataTable = new DataTable();
            dataTable.Columns.Add(new DataColumn("TicketAssociationId", typeof(int)) { AllowDBNull = false });
            dataTable.Columns.Add(new DataColumn("SourceIncidentTicketId", typeof(int)) { AllowDBNull = false });
            dataTable.Columns.Add(new DataColumn("DestinationIncidentTicketId", typeof(int)) { AllowDBNull = false });
            dataTable.Columns.Add(new DataColumn("AssociationType", typeof(string)) { AllowDBNull = false });
            foreach (var entity in entities)
            {
                DataRow dataRow = dataTable.NewRow();
                dataRow["TicketAssociationId"] = ReplaceDbNulls(entity.TicketAssociationId);
                dataRow["SourceIncidentTicketId"] = ReplaceDbNulls(entity.SourceIncidentTicketId);
                dataRow["DestinationIncidentTicketId"] = ReplaceDbNulls(entity.DestinationIncidentTicketId);
                dataRow["AssociationType"] = ReplaceDbNulls(entity.AssociationType);
                dataTable.Rows.Add(dataRow);
            }
            return dataTable;
        }
        private static object ReplaceDbNulls(object value)
        {
            if (value is DateTime && (DateTime)value == DateTime.MinValue)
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
        public ICollection<TicketAssociationData> GetByTicketId(int incidentTicketId)
        {
            using (SqlConnection connection = new SqlConnection(this._connectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[TicketAssociation_GetByTicketId]";
                    command.Parameters.Add(new SqlParameter("@TicketId", incidentTicketId));
                    List<TicketAssociationData> toReturn = new List<TicketAssociationData>();
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var data = this.ParseEntity(reader);
                            data.SourceIncidentPrefixedId = (string)reader.GetValue(reader.GetOrdinal("SourceIncidentPrefixedId"));
                            data.DestinationIncidentPrefixedId = (string)reader.GetValue(reader.GetOrdinal("DestinationIncidentPrefixedId"));
                            toReturn.Add(data);
                        }
                    }
                    return toReturn;
                }
            }
        }
        
        public void DeleteByTicketId(int incidentTicketId)
        {
            using (var connection = new SqlConnection(this._connectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[TicketAssociation_DeleteByTicketId]";
                    command.Parameters.Add(new SqlParameter("@ticketId", ReplaceDbNulls(incidentTicketId)));
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
