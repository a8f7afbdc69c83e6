using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Dratavo.HelpDesk.Service.RemoteControl.Database.Interface
{
    [System.CodeDom.Compiler.GeneratedCode("NG Code Generator", "1.0")]
    public sealed class RcCertificatesDataProvider : IRcCertificatesDataProvider
    {
        private readonly string _connectionString;
        public RcCertificatesDataProvider(string connectionString)
        {
            if (connectionString == null) { throw new System.ArgumentNullException("connectionString"); }
            _connectionString = connectionString;
        }

        /// <summary>
        /// Update a RcCertificatesData using select columns.
        /// </summary>
        /// <param name="value">Specifies the RcCertificatesData instance to update. The RcCertificateId property is used to locate the record to update.</param>
        /// <param name="ignoreColumns">Specifies the columns that the procedure should ignore when updating the record.</param>
        /// <remarks>Wraps the call to the GEN_RcCertificates_Update store procedure on the underlying database.</remarks>
        public void Update(RcCertificatesData value, RcCertificatesDataColumns ignoreColumns)
        {
            if (value == null) { throw new System.ArgumentNullException("value"); }

            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = "GEN_RcCertificates_Update";

                    command.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RcCertificateId", ReplaceDbNulls(value.RcCertificateId)) { SqlDbType = System.Data.SqlDbType.Int });

                    command.Parameters.Add(new System.Data.SqlClient.SqlParameter("@MobiControlConnectionId", ReplaceDbNulls(value.MobiControlConnectionId)) { SqlDbType = System.Data.SqlDbType.Int });
                    command.Parameters.Add(new System.Data.SqlClient.SqlParameter("@MobiControlConnectionIdHasValue", (RcCertificatesDataColumns.MobiControlConnectionId == (ignoreColumns & RcCertificatesDataColumns.MobiControlConnectionId)) ? 0 : 1));

                    command.Parameters.Add(new System.Data.SqlClient.SqlParameter("@CertificateData", ReplaceDbNulls(value.CertificateData)) { SqlDbType = System.Data.SqlDbType.NVarChar });
                    command.Parameters.Add(new System.Data.SqlClient.SqlParameter("@CertificateDataHasValue", (RcCertificatesDataColumns.CertificateData == (ignoreColumns & RcCertificatesDataColumns.CertificateData)) ? 0 : 1));

                    command.Parameters.Add(new System.Data.SqlClient.SqlParameter("@KeyData", ReplaceDbNulls(value.KeyData)) { SqlDbType = System.Data.SqlDbType.NVarChar });
                    command.Parameters.Add(new System.Data.SqlClient.SqlParameter("@KeyDataHasValue", (RcCertificatesDataColumns.KeyData == (ignoreColumns & RcCertificatesDataColumns.KeyData)) ? 0 : 1));

                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Insert a RcCertificatesData record and sets the assigned identity on it.
        /// </summary>
        /// <param name="value">Specifies the RcCertificatesData instance to insert.</param>
        /// <remarks>Wraps the call to the [dbo].[GEN_RcCertificates_Insert] store procedure on the underlying database.</remarks>
        public void Insert(RcCertificatesData value)
        {
            if (value == null) { throw new System.ArgumentNullException("value"); }
            
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                
                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = @"[dbo].[GEN_RcCertificates_Insert]";
                    command.Parameters.Add(new SqlParameter("@MobiControlConnectionId", ReplaceDbNulls(value.MobiControlConnectionId)) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@CertificateData", ReplaceDbNulls(value.CertificateData)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@KeyData", ReplaceDbNulls(value.KeyData)) { SqlDbType = SqlDbType.NVarChar });
                    
                    SqlParameter returnValue = new SqlParameter("@RcCertificateId", SqlDbType.Int) { Size = int.MaxValue };
                    returnValue.Direction = ParameterDirection.Output;
                    command.Parameters.Add(returnValue);
                    
                    command.ExecuteNonQuery();
                    value.RcCertificateId = (int)ReplaceDbNulls(returnValue.Value);
                }
            }
        }

        /// <summary>
        /// Delete a RcCertificatesData record
        /// </summary>
        /// <param name="rcCertificateId">Specifies the RcCertificateId of the record to delete.</param>
        /// <remarks>Wraps the call to the [dbo].[GEN_RcCertificates_Delete] store procedure on the underlying database.</remarks>
        public void Delete(int? rcCertificateId)
        {
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                
                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = @"[dbo].[GEN_RcCertificates_Delete]";
                    command.Parameters.Add(new SqlParameter("@rcCertificateId", ReplaceDbNulls(rcCertificateId)));
                    
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns all RcCertificates_GetAll records.
        /// </summary>
        /// <remarks>Wraps the call to the [dbo].[GEN_RcCertificates_GetAll] store procedure on the underlying database.</remarks>
        public ICollection<RcCertificatesData> GetAll()
        {
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = @"[dbo].[GEN_RcCertificates_GetAll]";
                    
                    var results = new List<RcCertificatesData>();
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        OrdinalColumnMapping mapping = GetColumnMapping(reader);
                        while (reader.Read())
                        {
                            results.Add(ParseEntity(reader, mapping));
                        }
                    }

                    return results;
                }
            }
        }

        /// <summary>
        /// Returns all RcCertificates_GetByIndex_MobiControlConnectionId records.
        /// </summary>
        /// <remarks>Wraps the call to the [dbo].[GEN_RcCertificates_GetByIndex_MobiControlConnectionId] store procedure on the underlying database.</remarks>
        public ICollection<RcCertificatesData> GetByMobiControlConnectionId(int? mobiControlConnectionId)
        {
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = @"[dbo].[GEN_RcCertificates_GetByIndex_MobiControlConnectionId]";
                    command.Parameters.Add(new SqlParameter("@mobiControlConnectionId", ReplaceDbNulls(mobiControlConnectionId)));
                    
                    var results = new List<RcCertificatesData>();
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        OrdinalColumnMapping mapping = GetColumnMapping(reader);
                        while (reader.Read())
                        {
                            results.Add(ParseEntity(reader, mapping));
                        }
                    }

                    return results;
                }
            }
        }

        private RcCertificatesData ParseEntity(System.Data.SqlClient.SqlDataReader reader, OrdinalColumnMapping mapping)
        {
            RcCertificatesData value = new RcCertificatesData();
            value.RcCertificateId = (int)reader.GetValue(mapping.RcCertificateId);
            value.MobiControlConnectionId = (int)reader.GetValue(mapping.MobiControlConnectionId);
            value.CertificateData = (string)reader.GetValue(mapping.CertificateData);
            value.KeyData = (string)reader.GetValue(mapping.KeyData);
            return value;
        }

        private System.Data.DataTable Int32ListToDataTable(IEnumerable<int> identifiers)
        {
            System.Data.DataTable dataTable = new System.Data.DataTable();
            dataTable.Columns.Add(new System.Data.DataColumn("Id", typeof(int)) { AllowDBNull = false });

            foreach (int identifier in identifiers)
            {
                System.Data.DataRow dataRow = dataTable.NewRow();
                dataRow["Id"] = identifier;
                dataTable.Rows.Add(dataRow);
            }
            return dataTable;
        }

        private static object ReplaceDbNulls(object value)
        {
            // DateTime.MinValue is outside the SQL datetime range, so it is sent as DBNull.
            if ((value is DateTime) && ((DateTime)value) == DateTime.MinValue)
            {
                return DBNull.Value;
            }
            if (value == null) { return DBNull.Value; }
            if (value == DBNull.Value) { return null; }
            return value;
        }

        private static OrdinalColumnMapping GetColumnMapping(SqlDataReader reader)
        {
            OrdinalColumnMapping mapping = new OrdinalColumnMapping();
            mapping.RcCertificateId = reader.GetOrdinal("RcCertificateId");
            mapping.MobiControlConnectionId = reader.GetOrdinal("MobiControlConnectionId");
            mapping.CertificateData = reader.GetOrdinal("CertificateData");
            mapping.KeyData = reader.GetOrdinal("KeyData");
            return mapping;
        }

        internal class OrdinalColumnMapping
        {
            public int RcCertificateId;
            public int MobiControlConnectionId;
            public int CertificateData;
            public int KeyData;
        }
    }
}
