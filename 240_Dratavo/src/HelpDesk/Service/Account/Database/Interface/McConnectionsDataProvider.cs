namespace Dratavo.HelpDesk.Service.Account.Database.Interface
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Threading.Tasks;

    using Microsoft.SqlServer.Server;

    /// <summary>
    /// This class contains the methods to perform CRUD operations for the McConnections table.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("NG Code Generator", "1.0")]
    public sealed class McConnectionsDataProvider : IMcConnectionsDataProvider
    {
        /// <summary>
        /// The connection string to the database
        /// </summary>
        private readonly string _connectionString;

        // CONSTRUCTORS ==========================================

        public McConnectionsDataProvider(string connectionString)
        {
            if(connectionString == null) throw new ArgumentNullException("connectionString");

            _connectionString = connectionString;
        }

        #region Update Methods

        /// <summary>
        /// Updates a row in the McConnections table.
        /// </summary>
        public void Update(McConnectionsData value, McConnectionsDataColumns ignoreColumns)
        {
            if(value == null) throw new ArgumentNullException("value");

            using(SqlConnection connection = new SqlConnection(_connectionString))
			{
                connection.Open();

	            using(SqlCommand command = connection.CreateCommand())
	            {
	                command.CommandType = CommandType.StoredProcedure;
	                command.CommandText = "GEN_McConnections_Update";
					
					command.Parameters.Add(new SqlParameter("@Id", ReplaceDbNulls(value.Id)) { SqlDbType = SqlDbType.Int});
					command.Parameters.Add(new SqlParameter("@ConnectionName", ReplaceDbNulls(value.ConnectionName)) { SqlDbType = SqlDbType.NVarChar});
					command.Parameters.Add(new SqlParameter("@ConnectionNameHasValue", ((ignoreColumns & McConnectionsDataColumns.ConnectionName)==McConnectionsDataColumns.ConnectionName?0:1)));
					command.Parameters.Add(new SqlParameter("@AccessUrl", ReplaceDbNulls(value.AccessUrl)) { SqlDbType = SqlDbType.NVarChar});
					command.Parameters.Add(new SqlParameter("@AccessUrlHasValue", ((ignoreColumns & McConnectionsDataColumns.AccessUrl)==McConnectionsDataColumns.AccessUrl?0:1)));
					command.Parameters.Add(new SqlParameter("@ClientId", ReplaceDbNulls(value.ClientId)) { SqlDbType = SqlDbType.NVarChar});
					command.Parameters.Add(new SqlParameter("@ClientIdHasValue", ((ignoreColumns & McConnectionsDataColumns.ClientId)==McConnectionsDataColumns.ClientId?0:1)));
					command.Parameters.Add(new SqlParameter("@ClientSecret", ReplaceDbNulls(value.ClientSecret)) { SqlDbType = SqlDbType.NVarChar});
					command.Parameters.Add(new SqlParameter("@ClientSecretHasValue", ((ignoreColumns & McConnectionsDataColumns.ClientSecret)==McConnectionsDataColumns.ClientSecret?0:1)));
					command.Parameters.Add(new SqlParameter("@GrantType", ReplaceDbNulls(value.GrantType)) { SqlDbType = SqlDbType.NVarChar});
					command.Parameters.Add(new SqlParameter("@GrantTypeHasValue", ((ignoreColumns & McConnectionsDataColumns.GrantType)==McConnectionsDataColumns.GrantType?0:1)));
					command.Parameters.Add(new SqlParameter("@Issuer", ReplaceDbNulls(value.Issuer)) { SqlDbType = SqlDbType.NVarChar});
					command.Parameters.Add(new SqlParameter("@IssuerHasValue", ((ignoreColumns & McConnectionsDataColumns.Issuer)==McConnectionsDataColumns.Issuer?0:1)));
					command.Parameters.Add(new SqlParameter("@Aliases", ReplaceDbNulls(value.Aliases)) { SqlDbType = SqlDbType.NVarChar});
					command.Parameters.Add(new SqlParameter("@AliasesHasValue", ((ignoreColumns & McConnectionsDataColumns.Aliases)==McConnectionsDataColumns.Aliases?0:1)));
		
	                
	                command.ExecuteNonQuery();
				}
			}
        }

        /// <summary>
        /// Updates a row in the McConnections table. 
        /// </summary>
        public async Task<int> UpdateAsync(McConnectionsData value, McConnectionsDataColumns ignoreColumns)
        {
			int __retVal = 1;

            if(value == null) throw new ArgumentNullException("value");

            using(SqlConnection connection = new SqlConnection(_connectionString))
			{
                await connection.OpenAsync();

	            using(SqlCommand command = connection.CreateCommand())
	            {
	                command.CommandType = CommandType.StoredProcedure;
	                command.CommandText = "GEN_McConnections_Update";
					
					command.Parameters.Add(new SqlParameter("@Id", ReplaceDbNulls(value.Id)) { SqlDbType = SqlDbType.Int});
					command.Parameters.Add(new SqlParameter("@ConnectionName", ReplaceDbNulls(value.ConnectionName)) { SqlDbType = SqlDbType.NVarChar});
					command.Parameters.Add(new SqlParameter("@ConnectionNameHasValue", ((ignoreColumns & McConnectionsDataColumns.ConnectionName)==McConnectionsDataColumns.ConnectionName?0:1)));
					command.Parameters.Add(new SqlParameter("@AccessUrl", ReplaceDbNulls(value.AccessUrl)) { SqlDbType = SqlDbType.NVarChar});
					command.Parameters.Add(new SqlParameter("@AccessUrlHasValue", ((ignoreColumns & McConnectionsDataColumns.AccessUrl)==McConnectionsDataColumns.AccessUrl?0:1)));
					command.Parameters.Add(new SqlParameter("@ClientId", ReplaceDbNulls(value.ClientId)) { SqlDbType = SqlDbType.NVarChar});
					command.Parameters.Add(new SqlParameter("@ClientIdHasValue", ((ignoreColumns & McConnectionsDataColumns.ClientId)==McConnectionsDataColumns.ClientId?0:1)));
					command.Parameters.Add(new SqlParameter("@ClientSecret", ReplaceDbNulls(value.ClientSecret)) { SqlDbType = SqlDbType.NVarChar});
					command.Parameters.Add(new SqlParameter("@ClientSecretHasValue", ((ignoreColumns & McConnectionsDataColumns.ClientSecret)==McConnectionsDataColumns.ClientSecret?0:1)));
					command.Parameters.Add(new SqlParameter("@GrantType", ReplaceDbNulls(value.GrantType)) { SqlDbType = SqlDbType.NVarChar});
					command.Parameters.Add(new SqlParameter("@GrantTypeHasValue", ((ignoreColumns & McConnectionsDataColumns.GrantType)==McConnectionsDataColumns.GrantType?0:1)));
					command.Parameters.Add(new SqlParameter("@Issuer", ReplaceDbNulls(value.Issuer)) { SqlDbType = SqlDbType.NVarChar});
					command.Parameters.Add(new SqlParameter("@IssuerHasValue", ((ignoreColumns & McConnectionsDataColumns.Issuer)==McConnectionsDataColumns.Issuer?0:1)));
					command.Parameters.Add(new SqlParameter("@Aliases", ReplaceDbNulls(value.Aliases)) { SqlDbType = SqlDbType.NVarChar});
					command.Parameters.Add(new SqlParameter("@AliasesHasValue", ((ignoreColumns & McConnectionsDataColumns.Aliases)==McConnectionsDataColumns.Aliases?0:1)));
		
	                __retVal = await command.ExecuteNonQueryAsync();
				}
			}
        
            return __retVal;
        
        }
        #endregion

        #region Insert Methods

        /// <summary>
        /// Inserts a row in the McConnections table.
        /// </summary>
        public void  Insert(McConnectionsData value)
        {
            if(value == null) throw new ArgumentNullException("value");

            using(SqlConnection connection = new SqlConnection(_connectionString))
			{
                connection.Open();

	            using (SqlCommand command = connection.CreateCommand())
	            {
	            
	                command.CommandType = CommandType.StoredProcedure;
	                command.CommandText = "[dbo].[GEN_McConnections_Insert]";
					
					command.Parameters.Add(new SqlParameter("@ConnectionName", ReplaceDbNulls(value.ConnectionName)) { SqlDbType = SqlDbType.NVarChar});
					command.Parameters.Add(new SqlParameter("@AccessUrl", ReplaceDbNulls(value.AccessUrl)) { SqlDbType = SqlDbType.NVarChar});
					command.Parameters.Add(new SqlParameter("@ClientId", ReplaceDbNulls(value.ClientId)) { SqlDbType = SqlDbType.NVarChar});
					command.Parameters.Add(new SqlParameter("@ClientSecret", ReplaceDbNulls(value.ClientSecret)) { SqlDbType = SqlDbType.NVarChar});
					command.Parameters.Add(new SqlParameter("@GrantType", ReplaceDbNulls(value.GrantType)) { SqlDbType = SqlDbType.NVarChar});
					command.Parameters.Add(new SqlParameter("@Issuer", ReplaceDbNulls(value.Issuer)) { SqlDbType = SqlDbType.NVarChar});
					command.Parameters.Add(new SqlParameter("@Aliases", ReplaceDbNulls(value.Aliases)) { SqlDbType = SqlDbType.NVarChar});

					SqlParameter IdOutput = new SqlParameter("@Id", SqlDbType.Int) { Size = Int32.MaxValue };
					IdOutput.Direction = ParameterDirection.Output;
					command.Parameters.Add(IdOutput);

					command.ExecuteNonQuery();

					value.Id = (int)ReplaceDbNulls(IdOutput.Value);
	            }
			}
        }
  
        /// <summary>
        /// Inserts a row in the McConnections table. 
        /// </summary>
        public async Task<int> InsertAsync(McConnectionsData value)
        {         
            if(value == null) throw new ArgumentNullException("value");

			int __retVal = 1;

            using(SqlConnection connection = new SqlConnection(_connectionString))
			{
                await connection.OpenAsync();

	            using (SqlCommand command = connection.CreateCommand())
	            {
	            
	                command.CommandType = CommandType.StoredProcedure;
	                command.CommandText = "[dbo].[GEN_McConnections_Insert]";
					
					command.Parameters.Add(new SqlParameter("@ConnectionName", ReplaceDbNulls(value.ConnectionName)) { SqlDbType = SqlDbType.NVarChar});
					command.Parameters.Add(new SqlParameter("@AccessUrl", ReplaceDbNulls(value.AccessUrl)) { SqlDbType = SqlDbType.NVarChar});
					command.Parameters.Add(new SqlParameter("@ClientId", ReplaceDbNulls(value.ClientId)) { SqlDbType = SqlDbType.NVarChar});
					command.Parameters.Add(new SqlParameter("@ClientSecret", ReplaceDbNulls(value.ClientSecret)) { SqlDbType = SqlDbType.NVarChar});
					command.Parameters.Add(new SqlParameter("@GrantType", ReplaceDbNulls(value.GrantType)) { SqlDbType = SqlDbType.NVarChar});
					command.Parameters.Add(new SqlParameter("@Issuer", ReplaceDbNulls(value.Issuer)) { SqlDbType = SqlDbType.NVarChar});
					command.Parameters.Add(new SqlParameter("@Aliases", ReplaceDbNulls(value.Aliases)) { SqlDbType = SqlDbType.NVarChar});

					SqlParameter IdOutput = new SqlParameter("@Id", SqlDbType.Int) { Size = Int32.MaxValue };
					IdOutput.Direction = ParameterDirection.Output;
					command.Parameters.Add(IdOutput);

					__retVal = await command.ExecuteNonQueryAsync();

					value.Id = (int)ReplaceDbNulls(IdOutput.Value);
					
	            }
			}
			
			return __retVal;
        
        }
        #endregion

        #region Delete Methods

        /// <summary>
        /// Deletes a row from the McConnections table.
        /// </summary>
        public void Delete(int? id)
        {
            using(SqlConnection connection = new SqlConnection(_connectionString))
			{
                connection.Open();

	            using (SqlCommand command = connection.CreateCommand())
	            {
	            
	                command.CommandType = CommandType.StoredProcedure;
	                command.CommandText = "[dbo].[GEN_McConnections_Delete]";
					
					command.Parameters.Add(new SqlParameter("@id", ReplaceDbNulls(id)));

					command.ExecuteNonQuery();
 
	            }
			}
        }

        /// <summary>
        /// Deletes a row from the McConnections table. 
        /// </summary>
        public async Task<int> DeleteAsync(int? id)
        {
			int __retVal = 1;

            using(SqlConnection connection = new SqlConnection(_connectionString))
			{
                await connection.OpenAsync();

	            using (SqlCommand command = connection.CreateCommand())
	            {
	            
	                command.CommandType = CommandType.StoredProcedure;
	                command.CommandText = "[dbo].[GEN_McConnections_Delete]";
					
					command.Parameters.Add(new SqlParameter("@id", ReplaceDbNulls(id)));

					__retVal = await command.ExecuteNonQueryAsync(); 

	            }
			}
			
			return __retVal;
        
        }
        #endregion

        #region Get Methods

        /// <summary>
        /// Gets all rows from the McConnections table.
        /// </summary>
        public ICollection<McConnectionsData> GetAll()
        {
            using(SqlConnection connection = new SqlConnection(_connectionString))
			{
                connection.Open();

	            using (SqlCommand command = connection.CreateCommand())
	            {
	
	                command.CommandType = CommandType.StoredProcedure;
	                command.CommandText = "[dbo].[GEN_McConnections_GetAll]";
					
					List<McConnectionsData> __retVal = new List<McConnectionsData>();

					using (SqlDataReader reader = command.ExecuteReader())
					{	
						OrdinalColumnMapping mapping = GetColumnMapping(reader);
						while (reader.Read())
						{
							__retVal.Add(ParseEntity(reader, mapping));
						}

					}
					return __retVal;					
	            }
			}
        }

        /// <summary>
        /// Gets all rows from the McConnections table.
        /// </summary>
        public async Task<IEnumerable<McConnectionsData>> GetAllAsync()
        {
            using (SqlConnection connection = new SqlConnection(_connectionString))
			{
                await connection.OpenAsync();

	            using (SqlCommand command = connection.CreateCommand())
	            {
	
	                command.CommandType = CommandType.StoredProcedure;
	                command.CommandText = "[dbo].[GEN_McConnections_GetAll]";
					
					List<McConnectionsData> __retVal = new List<McConnectionsData>();

					using (SqlDataReader reader = await command.ExecuteReaderAsync())
					{	
						OrdinalColumnMapping mapping = GetColumnMapping(reader);
						while (await reader.ReadAsync())
						{
							__retVal.Add(ParseEntity(reader, mapping));
						}

					}
					return __retVal;

	            }
			}
        }

        /// <summary>
        /// Gets a row from the McConnections table.
        /// </summary>
        public McConnectionsData Get(int? id)
        {
            using(SqlConnection connection = new SqlConnection(_connectionString))
			{
                connection.Open();

	            using (SqlCommand command = connection.CreateCommand())
	            {
	
	                command.CommandType = CommandType.StoredProcedure;
	                command.CommandText = "[dbo].[GEN_McConnections_Get]";
					
					command.Parameters.Add(new SqlParameter("@id", ReplaceDbNulls(id)));

					using (SqlDataReader reader = command.ExecuteReader())
					{	
						OrdinalColumnMapping mapping = GetColumnMapping(reader);
						
						if (reader.Read())
						{
							return ParseEntity(reader, mapping);
						}
					}
					return null;
	            }
			}
        }

        /// <summary>
        /// Gets a row from the McConnections table.
        /// </summary>
        public async Task<McConnectionsData> GetAsync(int? id)
        {
            using (SqlConnection connection = new SqlConnection(_connectionString))
			{
                await connection.OpenAsync();

	            using (SqlCommand command = connection.CreateCommand())
	            {

	                command.CommandType = CommandType.StoredProcedure;
	                command.CommandText = "[dbo].[GEN_McConnections_Get]";
					
					command.Parameters.Add(new SqlParameter("@id", ReplaceDbNulls(id)));

					using (SqlDataReader reader = await command.ExecuteReaderAsync())
					{	
						OrdinalColumnMapping mapping = GetColumnMapping(reader);
						if (await reader.ReadAsync())
						{
							return ParseEntity(reader, mapping);
						}

					}

				    return null;
				}
			}
        }
		
		/// <summary>
		/// Gets rows from the McConnections table by the index 'ConnectionName'.
		/// </summary>
		public ICollection<McConnectionsData> GetByConnectionName(string connectionName)
		{
			using(SqlConnection connection = new SqlConnection(_connectionString))
			{
                connection.Open();

	            using (SqlCommand command = connection.CreateCommand())
	            {
	
	                command.CommandType = CommandType.StoredProcedure;
	                command.CommandText = "[dbo].[GEN_McConnections_GetByIndex_ConnectionName]";
					
					command.Parameters.Add(new SqlParameter("@connectionName", ReplaceDbNulls(connectionName)));
					
					List<McConnectionsData> __retVal = new List<McConnectionsData>();
					
					using (SqlDataReader reader = command.ExecuteReader())
					{	
						OrdinalColumnMapping mapping = GetColumnMapping(reader);
						while (reader.Read())
						{
							__retVal.Add(ParseEntity(reader, mapping));
						}
					}
					return __retVal;
	            }
			}
		}

		/// <summary>
		/// Gets rows from the McConnections table by the index 'ConnectionName'.
		/// </summary>
		public async Task<IEnumerable<McConnectionsData>> GetByConnectionNameAsync(string connectionName)
		{
			using (SqlConnection connection = new SqlConnection(_connectionString))
			{
                await connection.OpenAsync();

	            using (SqlCommand command = connection.CreateCommand())
	            {
	                command.CommandType = CommandType.StoredProcedure;
	                command.CommandText = "[dbo].[GEN_McConnections_GetByIndex_ConnectionName]";
					
					command.Parameters.Add(new SqlParameter("@connectionName", ReplaceDbNulls(connectionName)));
					
					List<McConnectionsData> __retVal = new List<McConnectionsData>();
					
					using (SqlDataReader reader = await command.ExecuteReaderAsync())
					{	
						OrdinalColumnMapping mapping = GetColumnMapping(reader);
						while (await reader.ReadAsync())
						{
							__retVal.Add(ParseEntity(reader, mapping));
						}
					}
					return __retVal;
	            }
			}
		}
        #endregion


        #region Parse Entity Methods

        private McConnectionsData ParseEntity(SqlDataReader reader, OrdinalColumnMapping mapping)
        {
            McConnectionsData __retObject = new McConnectionsData();
   			__retObject.Id = (int)reader.GetValue(mapping.Id);
			__retObject.ConnectionName = (string)reader.GetValue(mapping.ConnectionName);
			__retObject.AccessUrl = (string)reader.GetValue(mapping.AccessUrl);
			__retObject.ClientId = (string)reader.GetValue(mapping.ClientId);
			__retObject.ClientSecret = (string)reader.GetValue(mapping.ClientSecret);
			__retObject.GrantType = (string)reader.GetValue(mapping.GrantType);
			object __Issuer = (object)reader.GetValue(mapping.Issuer);
			if(__Issuer != DBNull.Value) { __retObject.Issuer = (string)__Issuer; }
			object __Aliases = (object)reader.GetValue(mapping.Aliases);
			if(__Aliases != DBNull.Value) { __retObject.Aliases = (string)__Aliases; }
       
            return __retObject;
        }

        #endregion

        #region Other Methods

        /// <summary>
        /// Converts a collection of id's to a table that can be used as a query parameter.
        /// </summary>
        private DataTable Int32ListToDataTable(IEnumerable<int> identifiers)
        {
            //Create the in-memory table.
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add(new DataColumn("Id", typeof(int)) { AllowDBNull = false });

            //Populate the table.
            foreach (int id in identifiers)
            {
                DataRow dataRow = dataTable.NewRow();
                dataRow["Id"] = id;
                dataTable.Rows.Add(dataRow);
            }

            return dataTable;
        }

        /// <summary>
        /// Some DbNull checking and conversion
        /// </summary>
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

        #region GetColumnMapping

        private static OrdinalColumnMapping GetColumnMapping(SqlDataReader reader)
        {
            OrdinalColumnMapping map = new OrdinalColumnMapping();
			map.Id = reader.GetOrdinal("Id");
			map.ConnectionName = reader.GetOrdinal("ConnectionName");
			map.AccessUrl = reader.GetOrdinal("AccessUrl");
			map.ClientId = reader.GetOrdinal("ClientId");
			map.ClientSecret = reader.GetOrdinal("ClientSecret");
			map.GrantType = reader.GetOrdinal("GrantType");
			map.Issuer = reader.GetOrdinal("Issuer");
			map.Aliases = reader.GetOrdinal("Aliases");
            return map;
        }

		internal class OrdinalColumnMapping
		{
			public int Id;
			public int ConnectionName;
			public int AccessUrl;
			public int ClientId;
			public int ClientSecret;
			public int GrantType;
			public int Issuer;
			public int Aliases;
		}
		#endregion
    }
}
