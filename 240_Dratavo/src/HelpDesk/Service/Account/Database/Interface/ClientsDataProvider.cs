using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;


namespace Dratavo.HelpDesk.Service.Account.Database.Interface {
    /// <summary>
    /// ClientsDataProvider contains the connection to database table [Clients].
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NG Code Generator", "1.0")]
    public sealed class ClientsDataProvider : IClientsDataProvider {
        
        private readonly string _connectionString;
        
        /// <summary>
        /// Maximum length of database column DomainName.
        /// </summary>
        public const int DomainNameMaxLength = 1024;
        
        /// <summary>
        /// Maximum length of database column GrantType.
        /// </summary>
        public const int GrantTypeMaxLength = 32;
        
        public ClientsDataProvider(string connectionString) {
            if ((connectionString == null)) {
                throw new ArgumentNullException("connectionString");
            }
            _connectionString = connectionString;
        }
        
        /// <summary>
        /// Update method updates ClientsData entity.
        /// </summary>
        public void Update(ClientsData value, ClientsDataColumns ignoreColumns) {
            if ((value == null)) {
                throw new ArgumentNullException("value");
            }
            using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(_connectionString)) {
                connection.Open();
                using (System.Data.SqlClient.SqlCommand command = connection.CreateCommand()) {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = "GEN_Clients_Update";
                    command.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Id", ReplaceDbNulls(value.Id)) {
                                SqlDbType = System.Data.SqlDbType.Int});
                    command.Parameters.Add(new System.Data.SqlClient.SqlParameter("@DomainName", ReplaceDbNulls(value.DomainName)) {
                                SqlDbType = System.Data.SqlDbType.NVarChar});
                    command.Parameters.Add(new System.Data.SqlClient.SqlParameter("@DomainNameHasValue", ((ignoreColumns 
                                    & ClientsDataColumns.DomainName) 
                                    == ClientsDataColumns.DomainName) 
                                ? 0 
                                : 1));
                    command.Parameters.Add(new System.Data.SqlClient.SqlParameter("@GrantType", ReplaceDbNulls(value.GrantType)) {
                                SqlDbType = System.Data.SqlDbType.NVarChar});
                    command.Parameters.Add(new System.Data.SqlClient.SqlParameter("@GrantTypeHasValue", ((ignoreColumns 
                                    & ClientsDataColumns.GrantType) 
                                    == ClientsDataColumns.GrantType) 
                                ? 0 
                                : 1));
                    command.ExecuteNonQuery();
                }
            }
        }
        
        /// <summary>
        /// UpdateAsync method updates ClientsData entity asynchronously.
        /// </summary>
        public async Task<int> UpdateAsync(ClientsData value, ClientsDataColumns ignoreColumns) {
            int result = 1;
            if ((value == null)) {
                throw new ArgumentNullException("value");
            }
            using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(_connectionString)) {
                await connection.OpenAsync();
                using (System.Data.SqlClient.SqlCommand command = connection.CreateCommand()) {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = "GEN_Clients_Update";
                    command.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Id", ReplaceDbNulls(value.Id)) {
                                SqlDbType = System.Data.SqlDbType.Int});
                    command.Parameters.Add(new System.Data.SqlClient.SqlParameter("@DomainName", ReplaceDbNulls(value.DomainName)) {
                                SqlDbType = System.Data.SqlDbType.NVarChar});
                    command.Parameters.Add(new System.Data.SqlClient.SqlParameter("@DomainNameHasValue", ((ignoreColumns 
                                    & ClientsDataColumns.DomainName) 
                                    == ClientsDataColumns.DomainName) 
                                ? 0 
                                : 1));
                    command.Parameters.Add(new System.Data.SqlClient.SqlParameter("@GrantType", ReplaceDbNulls(value.GrantType)) {
                                SqlDbType = System.Data.SqlDbType.NVarChar});
                    command.Parameters.Add(new System.Data.SqlClient.SqlParameter("@GrantTypeHasValue", ((ignoreColumns 
                                    & ClientsDataColumns.GrantType) 
                                    == ClientsDataColumns.GrantType) 
                                ? 0 
                                : 1));
                    result = await command.ExecuteNonQueryAsync();
                }
            }
            return result;
        }
        
        /// <summary>
        /// Insert method inserts given ClientsData entity.
        /// </summary>
        public void Insert(ClientsData value) {
            if ((value == null)) {
                throw new ArgumentNullException("value");
            }
            using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(_connectionString)) {
                connection.Open();
                using (System.Data.SqlClient.SqlCommand command = connection.CreateCommand()) {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_Clients_Insert]";
                    command.Parameters.Add(new System.Data.SqlClient.SqlParameter("@DomainName", ReplaceDbNulls(value.DomainName)) {
                                SqlDbType = System.Data.SqlDbType.NVarChar});
                    command.Parameters.Add(new System.Data.SqlClient.SqlParameter("@GrantType", ReplaceDbNulls(value.GrantType)) {
                                SqlDbType = System.Data.SqlDbType.NVarChar});
                    System.Data.SqlClient.SqlParameter IdOutput = new System.Data.SqlClient.SqlParameter("@Id", System.Data.SqlDbType.Int) {
                            Size = int.MaxValue};
                    IdOutput.Direction = System.Data.ParameterDirection.Output;
                    command.Parameters.Add(IdOutput);
                    command.ExecuteNonQuery();
                    value.Id = ((int)(ReplaceDbNulls(IdOutput.Value)));
                }
            }
        }
        
        /// <summary>
        /// InsertAsync method inserts given ClientsData entity asynchronously.
        /// </summary>
        public async Task<int> InsertAsync(ClientsData value) {
            if ((value == null)) {
                throw new ArgumentNullException("value");
            }
            int result = 1;
            using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(_connectionString)) {
                await connection.OpenAsync();
                using (System.Data.SqlClient.SqlCommand command = connection.CreateCommand()) {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_Clients_Insert]";
                    command.Parameters.Add(new System.Data.SqlClient.SqlParameter("@DomainName", ReplaceDbNulls(value.DomainName)) {
                                SqlDbType = System.Data.SqlDbType.NVarChar});
                    command.Parameters.Add(new System.Data.SqlClient.SqlParameter("@GrantType", ReplaceDbNulls(value.GrantType)) {
                                SqlDbType = System.Data.SqlDbType.NVarChar});
                    System.Data.SqlClient.SqlParameter IdOutput = new System.Data.SqlClient.SqlParameter("@Id", System.Data.SqlDbType.Int) {
                            Size = int.MaxValue};
                    IdOutput.Direction = System.Data.ParameterDirection.Output;
                    command.Parameters.Add(IdOutput);
                    result = await command.ExecuteNonQueryAsync();
                    value.Id = ((int)(ReplaceDbNulls(IdOutput.Value)));
                }
            }
            return result;
        }
        
        /// <summary>
        /// Delete method deletes Clients entity with given id from the database.
        /// </summary>
        public void Delete(int? id) {
            using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(_connectionString)) {
                connection.Open();
                using (System.Data.SqlClient.SqlCommand command = connection.CreateCommand()) {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_Clients_Delete]";
                    command.Parameters.Add(new System.Data.SqlClient.SqlParameter("@id", ReplaceDbNulls(id)));
                    command.ExecuteNonQuery();
                }
            }
        }
        
        /// <summary>
        /// DeleteAsync method delete Clients entity with given id from the database asynchronously.
        /// </summary>
        public async Task<int> DeleteAsync(int? id) {
            int result = 1;
            using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(_connectionString)) {
                await connection.OpenAsync();
                using (System.Data.SqlClient.SqlCommand command = connection.CreateCommand()) {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_Clients_Delete]";
                    command.Parameters.Add(new System.Data.SqlClient.SqlParameter("@id", ReplaceDbNulls(id)));
                    result = await command.ExecuteNonQueryAsync();
                }
            }
            return result;
        }
        
        /// <summary>
        /// GetAll method selects all Clients entity from database.
        /// </summary>
        public ICollection<ClientsData> GetAll() {
            using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(_connectionString)) {
                connection.Open();
                using (System.Data.SqlClient.SqlCommand command = connection.CreateCommand()) {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_Clients_GetAll]";
                    List<ClientsData> result = new List<ClientsData>();
                    using (System.Data.SqlClient.SqlDataReader reader = command.ExecuteReader()) {
                        OrdinalColumnMapping mapping = GetColumnMapping(reader);
                        while (reader.Read()) {
                            result.Add(ParseEntity(reader, mapping));
                        }
                    }
                    return result;
                }
            }
        }
        
        /// <summary>
        /// GetAllAsync method selects all Clients entity from database asynchronously.
        /// </summary>
        public async Task<IEnumerable<ClientsData>> GetAllAsync() {
            using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(_connectionString)) {
                await connection.OpenAsync();
                using (System.Data.SqlClient.SqlCommand command = connection.CreateCommand()) {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_Clients_GetAll]";
                    List<ClientsData> result = new List<ClientsData>();
                    using (System.Data.SqlClient.SqlDataReader reader = await command.ExecuteReaderAsync()) {
                        OrdinalColumnMapping mapping = GetColumnMapping(reader);
                        while (await reader.ReadAsync()) {
                            result.Add(ParseEntity(reader, mapping));
                        }
                    }
                    return result;
                }
            }
        }
        
        /// <summary>
        /// Get method selects Clients entity with given id from database.
        /// </summary>
        public ClientsData Get(int? id) {
            using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(_connectionString)) {
                connection.Open();
                using (System.Data.SqlClient.SqlCommand command = connection.CreateCommand()) {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_Clients_Get]";
                    command.Parameters.Add(new System.Data.SqlClient.SqlParameter("@id", ReplaceDbNulls(id)));
                    using (System.Data.SqlClient.SqlDataReader reader = command.ExecuteReader()) {
                        OrdinalColumnMapping mapping = GetColumnMapping(reader);
                        if (reader.Read()) {
                            return ParseEntity(reader, mapping);
                        }
                    }
                }
            }
            return null;
        }
        
        /// <summary>
        /// GetAsync method selects Clients entity with given id from database asynchronously.
        /// </summary>
        public async Task<ClientsData> GetAsync(int? id) {
            using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(_connectionString)) {
                await connection.OpenAsync();
                using (System.Data.SqlClient.SqlCommand command = connection.CreateCommand()) {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_Clients_Get]";
                    command.Parameters.Add(new System.Data.SqlClient.SqlParameter("@id", ReplaceDbNulls(id)));
                    using (System.Data.SqlClient.SqlDataReader reader = await command.ExecuteReaderAsync()) {
                        OrdinalColumnMapping mapping = GetColumnMapping(reader);
                        if (await reader.ReadAsync()) {
                            return ParseEntity(reader, mapping);
                        }
                    }
                }
            }
            return null;
        }
        
        /// <summary>
        /// GetSpecific method selects Clients entity with given filter.
        /// </summary>
        public ICollection<ClientsData> GetSpecific(params int[] filter) {
            if ((filter == null)) {
                throw new ArgumentNullException("filter");
            }
            DataTable filterDataTable = new DataTable();
            filterDataTable.Columns.Add(new DataColumn("filter", typeof(int)) {
                        AllowDBNull = false});
            foreach (int id in filter.Distinct()) {
                DataRow row = filterDataTable.NewRow();
                row["filter"] = id;
                filterDataTable.Rows.Add(row);
            }
            using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(_connectionString)) {
                connection.Open();
                using (System.Data.SqlClient.SqlCommand command = connection.CreateCommand()) {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_Clients_GetFiltered]";
                    command.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Filter", filterDataTable) {
                                SqlDbType = System.Data.SqlDbType.Structured});
                    List<ClientsData> result = new List<ClientsData>();
                    using (System.Data.SqlClient.SqlDataReader reader = command.ExecuteReader()) {
                        OrdinalColumnMapping mapping = GetColumnMapping(reader);
                        while (reader.Read()) {
                            result.Add(ParseEntity(reader, mapping));
                        }
                    }
                    return result;
                }
            }
        }
        
        /// <summary>
        /// GetSpecificAsync method selects Clients entity with given filter.
        /// </summary>
        public async Task<IEnumerable<ClientsData>> GetSpecificAsync(params int[] filter) {
            if ((filter == null)) {
                throw new ArgumentNullException("filter");
            }
            DataTable filterDataTable = new DataTable();
            filterDataTable.Columns.Add(new DataColumn("filter", typeof(int)) {
                        AllowDBNull = false});
            foreach (int id in filter.Distinct()) {
                DataRow row = filterDataTable.NewRow();
                row["filter"] = id;
                filterDataTable.Rows.Add(row);
            }
            using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(_connectionString)) {
                await connection.OpenAsync();
                using (System.Data.SqlClient.SqlCommand command = connection.CreateCommand()) {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_Clients_GetFiltered]";
                    command.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Filter", filterDataTable) {
                                SqlDbType = System.Data.SqlDbType.Structured});
                    List<ClientsData> result = new List<ClientsData>();
                    using (System.Data.SqlClient.SqlDataReader reader = await command.ExecuteReaderAsync()) {
                        OrdinalColumnMapping mapping = GetColumnMapping(reader);
                        while (await reader.ReadAsync()) {
                            result.Add(ParseEntity(reader, mapping));
                        }
                    }
                    return result;
                }
            }
        }
        
        /// <summary>
        /// Internal method, not accessible from outside.
        /// </summary>
        private ClientsData ParseEntity(System.Data.SqlClient.SqlDataReader reader, OrdinalColumnMapping mapping) {
            return new ClientsData() {
                    Id = ((int)(reader.GetValue(mapping.Id))), 
                    DomainName = ((string)(reader.GetValue(mapping.DomainName))), 
                    GrantType = ((string)(reader.GetValue(mapping.GrantType)))};
        }
        
        /// <summary>
        /// Internal method, not accessible from outside.
        /// </summary>
        private DataTable Int32ListToDataTable(IEnumerable<int> identifiers) {
            DataTable result = new DataTable();
            result.Columns.Add(new DataColumn("Id", typeof(int)) {
                        AllowDBNull = false});
            foreach (int id in identifiers) {
                DataRow row = result.NewRow();
                row["Id"] = id;
                result.Rows.Add(row);
            }
            return result;
        }
        
        /// <summary>
        /// Internal method, not accessible from outside.
        /// </summary>
        private DataTable ClientsDataListToDataTable(IEnumerable<ClientsData> entities) {
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add(new DataColumn("Id", typeof(int)) {
                        AllowDBNull = false});
            dataTable.Columns.Add(new DataColumn("DomainName", typeof(string)) {
                        AllowDBNull = false, 
                        MaxLength = DomainNameMaxLength});
            dataTable.Columns.Add(new DataColumn("GrantType", typeof(string)) {
                        AllowDBNull = false, 
                        MaxLength = GrantTypeMaxLength});
            foreach (ClientsData entity in entities) {
                DataRow row = dataTable.NewRow();
                row["Id"] = ReplaceDbNulls(entity.Id);
                row["DomainName"] = ReplaceDbNulls(entity.DomainName);
                row["GrantType"] = ReplaceDbNulls(entity.GrantType);
                dataTable.Rows.Add(row);
            }
            return dataTable;
        }
        
        /// <summary>
        /// Internal method, not accessible from outside.
        /// </summary>
        private static object ReplaceDbNulls(object value) {
            if ((((value is DateTime) 
                        && ((DateTime)(value) == DateTime.MinValue)) 
                        || (value == null))) {
                return System.DBNull.Value;
            }
            if ((value == System.DBNull.Value)) {
                return null;
            }
            return value;
        }
        
        /// <summary>
        /// Internal method, not accessible from outside.
        /// </summary>
        private static OrdinalColumnMapping GetColumnMapping(System.Data.SqlClient.SqlDataReader reader) {
            return new OrdinalColumnMapping() {
                    Id = reader.GetOrdinal("Id"), 
                    DomainName = reader.GetOrdinal("DomainName"), 
                    GrantType = reader.GetOrdinal("GrantType")};
        }
        
        internal class OrdinalColumnMapping {
            
            public int Id;
            
            public int DomainName;
            
            public int GrantType;
        }
    }
}
