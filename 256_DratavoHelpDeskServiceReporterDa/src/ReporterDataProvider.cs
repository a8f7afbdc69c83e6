using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Dratavo.HelpDesk.Service.Reporter.Database.Interface
{
    [System.CodeDom.Compiler.GeneratedCode("NG Code Generator", "1.0")]
    public sealed class ReporterDataProvider : IReporterDataProvider
    {
        private readonly string _connectionString;
        
        public ReporterDataProvider(string connectionString)
		{
            if (connectionString == null)
			{
				throw new ArgumentNullException("connectionString");
			}

			_connectionString = connectionString;
		}
        
        public void Update(ReporterData value, ReporterDataColumns ignoreColumns)
		{
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}

			using(SqlConnection connection = new SqlConnection(_connectionString))
			{
				connection.Open();
				
				using(SqlCommand command = connection.CreateCommand())
				{
					command.CommandType = CommandType.StoredProcedure;
					command.CommandText = "GEN_Reporter_Update";
					command.Parameters.Add(new SqlParameter("@ReporterId", ReplaceDbNulls(value.ReporterId)) {SqlDbType = SqlDbType.Int});
					command.Parameters.Add(new SqlParameter("@FirstName", ReplaceDbNulls(value.FirstName)) {SqlDbType = SqlDbType.NVarChar});
					command.Parameters.Add(new SqlParameter("@FirstNameHasValue", FlagHasValue(ignoreColumns, ReporterDataColumns.FirstName)));
					command.Parameters.Add(new SqlParameter("@LastName", ReplaceDbNulls(value.LastName)) {SqlDbType = SqlDbType.NVarChar});
					command.Parameters.Add(new SqlParameter("@LastNameHasValue", FlagHasValue(ignoreColumns, ReporterDataColumns.LastName)));
					command.Parameters.Add(new SqlParameter("@Email", ReplaceDbNulls(value.Email)) {SqlDbType = SqlDbType.NVarChar});
					command.Parameters.Add(new SqlParameter("@EmailHasValue", FlagHasValue(ignoreColumns, ReporterDataColumns.Email)));
					command.Parameters.Add(new SqlParameter("@PhoneNumber", ReplaceDbNulls(value.PhoneNumber)) {SqlDbType = SqlDbType.NVarChar});
					command.Parameters.Add(new SqlParameter("@PhoneNumberHasValue", FlagHasValue(ignoreColumns, ReporterDataColumns.PhoneNumber)));
					command.Parameters.Add(new SqlParameter("@MCUserName", ReplaceDbNulls(value.MCUserName)) {SqlDbType = SqlDbType.NVarChar});
					command.Parameters.Add(new SqlParameter("@MCUserNameHasValue", FlagHasValue(ignoreColumns, ReporterDataColumns.MCUserName)));
					command.Parameters.Add(new SqlParameter("@MCLdapConnectionName", ReplaceDbNulls(value.MCLdapConnectionName)) {SqlDbType = SqlDbType.NVarChar});
					command.Parameters.Add(new SqlParameter("@MCLdapConnectionNameHasValue", FlagHasValue(ignoreColumns, ReporterDataColumns.MCLdapConnectionName)));
					command.Parameters.Add(new SqlParameter("@MCSid", ReplaceDbNulls(value.MCSid)) {SqlDbType = SqlDbType.NVarChar});
					command.Parameters.Add(new SqlParameter("@MCSidHasValue", FlagHasValue(ignoreColumns, ReporterDataColumns.MCSid)));
					command.Parameters.Add(new SqlParameter("@MCDomain", ReplaceDbNulls(value.MCDomain)) {SqlDbType = SqlDbType.NVarChar});
					command.Parameters.Add(new SqlParameter("@MCDomainHasValue", FlagHasValue(ignoreColumns, ReporterDataColumns.MCDomain)));
					command.Parameters.Add(new SqlParameter("@MCKind", ReplaceDbNulls(value.MCKind)) {SqlDbType = SqlDbType.NVarChar});
					command.Parameters.Add(new SqlParameter("@MCKindHasValue", FlagHasValue(ignoreColumns, ReporterDataColumns.MCKind)));
					command.ExecuteNonQuery();
				}
			}
        }

		    public void Insert(ReporterData value)
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

            using(SqlConnection connection = new SqlConnection(_connectionString))
			{
				connection.Open();
				
				using(SqlCommand command = connection.CreateCommand())
				{
					command.CommandType = CommandType.StoredProcedure;
					command.CommandText = "[dbo].[GEN_Reporter_Insert]";
					command.Parameters.Add(new SqlParameter("@FirstName", ReplaceDbNulls(value.FirstName)) {SqlDbType = SqlDbType.NVarChar});
					command.Parameters.Add(new SqlParameter("@LastName", ReplaceDbNulls(value.LastName)) {SqlDbType = SqlDbType.NVarChar});
					command.Parameters.Add(new SqlParameter("@Email", ReplaceDbNulls(value.Email)) {SqlDbType = SqlDbType.NVarChar});
					command.Parameters.Add(new SqlParameter("@PhoneNumber", ReplaceDbNulls(value.PhoneNumber)) {SqlDbType = SqlDbType.NVarChar});
					command.Parameters.Add(new SqlParameter("@MCUserName", ReplaceDbNulls(value.MCUserName)) {SqlDbType = SqlDbType.NVarChar});
					command.Parameters.Add(new SqlParameter("@MCLdapConnectionName", ReplaceDbNulls(value.MCLdapConnectionName)) {SqlDbType = SqlDbType.NVarChar});
					command.Parameters.Add(new SqlParameter("@MCSid", ReplaceDbNulls(value.MCSid)) {SqlDbType = SqlDbType.NVarChar});
					command.Parameters.Add(new SqlParameter("@MCDomain", ReplaceDbNulls(value.MCDomain)) {SqlDbType = SqlDbType.NVarChar});
					command.Parameters.Add(new SqlParameter("@MCKind", ReplaceDbNulls(value.MCKind)) {SqlDbType = SqlDbType.NVarChar});
					SqlParameter outputParameter;
					command.Parameters.Add(outputParameter = new SqlParameter("@ReporterId", SqlDbType.Int){Size=int.MaxValue});
					outputParameter.Direction = ParameterDirection.Output;
					
					command.ExecuteNonQuery();
					value.ReporterId = (int)ReplaceDbNulls(outputParameter.Value);
				}
			}
        }
        
        public ICollection<ReporterData> GetAll()
        {
			 using(SqlConnection connection = new SqlConnection(_connectionString))
			{
				connection.Open();
				
				using(SqlCommand command = connection.CreateCommand())
				{
					command.CommandType = CommandType.StoredProcedure;
					command.CommandText = "[dbo].[GEN_Reporter_GetAll]";

					List<ReporterData> rvalue = new List<ReporterData>();
					using(SqlDataReader reader = command.ExecuteReader())
					{
						while(reader.Read())
						{
							rvalue.Add(ParseEntity(reader));
						}
					}
					return rvalue;
				}
			}
        }
        
        public ReporterData Get(int? reporterId)
        {
			 using(SqlConnection connection = new SqlConnection(_connectionString))
			{
				connection.Open();
				
				using(SqlCommand command = connection.CreateCommand())
				{
					command.CommandType = CommandType.StoredProcedure;
					command.CommandText = "[dbo].[GEN_Reporter_Get]";
					command.Parameters.Add(new SqlParameter("@reporterId", ReplaceDbNulls(reporterId)));
					using(SqlDataReader reader = command.ExecuteReader())
					{
						if(reader.Read())
						{
							return ParseEntity(reader);
						}
					}
				}
			}
            return null;
        }
        
        public ICollection<ReporterData> GetSpecific(params int[] filter)
        {
            if(filter == null)
			{
				throw new ArgumentNullException("filter");
			}

			DataTable dataTable = new DataTable();
			dataTable.Columns.Add(new DataColumn("filter", typeof(int)) {AllowDBNull = false});
			foreach(int value in filter.Distinct())
			{
				DataRow row = dataTable.NewRow();
				row["filter"] = value;
				dataTable.Rows.Add(row);
			}

			using(SqlConnection connection = new SqlConnection(_connectionString))
			{
				connection.Open();
				
				using(SqlCommand command = connection.CreateCommand())
				{
					command.CommandType = CommandType.StoredProcedure;
					command.CommandText = "[dbo].[GEN_Reporter_GetFiltered]";
					
					command.Parameters.Add(new SqlParameter("@Filter", dataTable){ SqlDbType = SqlDbType.Structured});

					List<ReporterData> rvalue = new List<ReporterData>();
					using(SqlDataReader reader = command.ExecuteReader())
					{
						while(reader.Read())
						{
							rvalue.Add(ParseEntity(reader));
						}
					}
					return rvalue;
				}
			}
        }
        
        private ReporterData ParseEntity(SqlDataReader reader)
		{
			ReporterData record = new ReporterData();
            record.ReporterId = (int)reader.GetValue(reader.GetOrdinal("ReporterId"));
    
			record.FirstName = (string)reader.GetValue(reader.GetOrdinal("FirstName"));
    
			record.LastName = (string)reader.GetValue(reader.GetOrdinal("LastName"));
    
			record.Email = (string)reader.GetValue(reader.GetOrdinal("Email"));
    
			record.PhoneNumber = (string)reader.GetValue(reader.GetOrdinal("PhoneNumber"));
    
			object tempValue = reader.GetValue(reader.GetOrdinal("MCUserName"));
			if(tempValue != DBNull.Value)
			{
				record.MCUserName = (string)tempValue;
			}
    
			tempValue = reader.GetValue(reader.GetOrdinal("MCLdapConnectionName"));
			if(tempValue != DBNull.Value)
			{
				record.MCLdapConnectionName = (string)tempValue;
			}
    
			tempValue = reader.GetValue(reader.GetOrdinal("MCSid"));
			if(tempValue != DBNull.Value)
			{
				record.MCSid = (string)tempValue;
			}
    
			tempValue = reader.GetValue(reader.GetOrdinal("MCDomain"));
			if(tempValue != DBNull.Value)
			{
				record.MCDomain = (string)tempValue;
			}
    
			tempValue = reader.GetValue(reader.GetOrdinal("MCKind"));
			if(tempValue != DBNull.Value)
			{
				record.MCKind = (string)tempValue;
			}
    
			return record;
		}
        
        private DataTable Int32ListToDataTable(IEnumerable<int> identifiers)
        {
            DataTable rvalue = new DataTable();
            rvalue.Columns.Add(new DataColumn("Id", typeof(int)) {AllowDBNull = false});
            foreach(int identifier in identifiers)
            {
                DataRow row = rvalue.NewRow();
                row["Id"] = identifier;
                rvalue.Rows.Add(row);
            }
            return rvalue;
        }
        
        private static object FlagHasValue(ReporterDataColumns ignoreColumns, ReporterDataColumns column)
        {
            return (ignoreColumns & column) == column ? 0 : 1;
        }
        
        private static object ReplaceDbNulls(object value)
        {
            if(value is DateTime && (DateTime)value == DateTime.MinValue)
            {
                 return DBNull.Value;
            }
            if (value == null)
            {
                 return DBNull.Value;
            }
            if(value == DBNull.Value)
            {
                 return null;
            }

            return value;
        }
        
        private static object ReplaceDbEmpty(object value)
		{
			if(value == null)
			{
				return String.Empty;
			}
			if(value == DBNull.Value)
			{
				return String.Empty;
			}
			return value;
        }
        
        public void Insert(IEnumerable<ReporterData> entities)
        {
            if(entities == null)
            {
                throw new ArgumentNullException("entities");
            }
            DataTable dataTable = ReporterDataListToDataTable(entities);
            List<int> ids = new List<int>();
            using(SqlConnection connection = new SqlConnection(_connectionString))
			{
				connection.Open();
					
				using(SqlCommand command = connection.CreateCommand())
				{
					command.CommandType = CommandType.StoredProcedure;
					command.CommandText = "[dbo].[Reporter_BulkInsert]";
					command.Parameters.Add(new SqlParameter("@Records", dataTable){ SqlDbType = SqlDbType.Structured});
						
					using(SqlDataReader reader = command.ExecuteReader())
					{
						while(reader.Read())
						{
							ids.Add((int)reader.GetValue(reader.GetOrdinal("id")));
						}
					}
				}
			}
            SetReporterDataIds(entities.ToArray(), ids.ToArray());
        }
        
        public void Update(IEnumerable<ReporterData> entities)
        {
            if(entities == null)
            {
                throw new ArgumentNullException("entities");
            }
            DataTable dataTable = ReporterDataListToDataTable(entities);
            using(SqlConnection connection = new SqlConnection(_connectionString))
			{
				connection.Open();
						
				using(SqlCommand command = connection.CreateCommand())
				{
					command.CommandType = CommandType.StoredProcedure;
					command.CommandText = "[dbo].[Reporter_BulkModify]";
					command.Parameters.Add(new SqlParameter("@Records", dataTable) {SqlDbType = SqlDbType.Structured});
					
					command.ExecuteNonQuery();
				}
			}
        }
        
        private void SetReporterDataIds(ReporterData[] entities, int[] ids)
        {
            int count = Math.Min(entities.Length, ids.Length);
            for(int i = 0; i < count; i++)
            {
                entities[i].ReporterId = ids[i];
            }
        }
        
        private DataTable ReporterDataListToDataTable(IEnumerable<ReporterData> entities)
        {
            DataTable rvalue = new DataTable();
			DataRow tempDataRow;
            rvalue.Columns.Add(new DataColumn("ReporterId", typeof(int)) {AllowDBNull = false});
            rvalue.Columns.Add(new DataColumn("FirstName", typeof(string)) {AllowDBNull = false});
            rvalue.Columns.Add(new DataColumn("LastName", typeof(string)) {AllowDBNull = false});
            rvalue.Columns.Add(new DataColumn("Email", typeof(string)) {AllowDBNull = false});
            rvalue.Columns.Add(new DataColumn("PhoneNumber", typeof(string)) {AllowDBNull = false});
            rvalue.Columns.Add(new DataColumn("MCUserName", typeof(string)) {AllowDBNull = true});
            rvalue.Columns.Add(new DataColumn("MCLdapConnectionName", typeof(string)) {AllowDBNull = true});
            rvalue.Columns.Add(new DataColumn("MCSid", typeof(string)) {AllowDBNull = true});
            rvalue.Columns.Add(new DataColumn("MCDomain", typeof(string)) {AllowDBNull = true});
            rvalue.Columns.Add(new DataColumn("MCKind", typeof(string)) {AllowDBNull = true});
            foreach(ReporterData entry in entities)
            {
                tempDataRow = rvalue.NewRow();
                tempDataRow["ReporterId"] = ReplaceDbNulls(entry.ReporterId);
                tempDataRow["FirstName"] = ReplaceDbEmpty(entry.FirstName);
                tempDataRow["LastName"] = ReplaceDbEmpty(entry.LastName);
                tempDataRow["Email"] = ReplaceDbEmpty(entry.Email);
                tempDataRow["PhoneNumber"] = ReplaceDbEmpty(entry.PhoneNumber);
                tempDataRow["MCUserName"] = ReplaceDbNulls(entry.MCUserName);
                tempDataRow["MCLdapConnectionName"] = ReplaceDbNulls(entry.MCLdapConnectionName);
                tempDataRow["MCSid"] = ReplaceDbNulls(entry.MCSid);
                tempDataRow["MCDomain"] = ReplaceDbNulls(entry.MCDomain);
                tempDataRow["MCKind"] = ReplaceDbNulls(entry.MCKind);
                rvalue.Rows.Add(tempDataRow);
            }
            return rvalue;
        }
    }
}
