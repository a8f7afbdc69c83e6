using System.CodeDom.Compiler;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Dratavo.HelpDesk.Service.Activity.Database.Interface
{
    [GeneratedCode("NG Code Generator", "1.0")]
    public sealed class ActivityDataProvider : IActivityDataProvider
    {
        private readonly string _connectionString;

        public ActivityDataProvider(string connectionString)
        {
            if (connectionString == null) throw new
              ArgumentNullException("connectionString");
            _connectionString = connectionString;
        }

        public void Update(ActivityData value, ActivityDataColumns ignoreColumns)
        {
            if (value == null)
                 throw new ArgumentNullException("value");
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "GEN_Activity_Update";
                    cmd.Parameters.Add(new SqlParameter("@ActivityId", ReplaceDbNulls(value.ActivityId)) { SqlDbType = SqlDbType.Int }); cmd.Parameters.Add(new SqlParameter("@ActivityType", ReplaceDbNulls(value.ActivityType)) { SqlDbType = SqlDbType.NVarChar });cmd.Parameters.Add(new SqlParameter("@ActivityTypeHasValue", (ignoreColumns & ActivityDataColumns.ActivityType) == ActivityDataColumns.ActivityType ? 0 : 1));
cmd.Parameters.Add(new SqlParameter("@CreationUser", ReplaceDbNulls(value.CreationUser)) { SqlDbType = SqlDbType.NVarChar });cmd.Parameters.Add(new SqlParameter("@CreationUserHasValue", (ignoreColumns & ActivityDataColumns.CreationUser) == ActivityDataColumns.CreationUser ? 0 : 1));
cmd.Parameters.Add(new SqlParameter("@CreationUserId", ReplaceDbNulls(value.CreationUserId)) { SqlDbType = SqlDbType.Int });cmd.Parameters.Add(new SqlParameter("@CreationUserIdHasValue", (ignoreColumns & ActivityDataColumns.CreationUserId) == ActivityDataColumns.CreationUserId ? 0 : 1));
cmd.Parameters.Add(new SqlParameter("@CreationDate", ReplaceDbNulls(value.CreationDate)) { SqlDbType = SqlDbType.DateTime2 });cmd.Parameters.Add(new SqlParameter("@CreationDateHasValue", (ignoreColumns & ActivityDataColumns.CreationDate) == ActivityDataColumns.CreationDate ? 0 : 1));
cmd.Parameters.Add(new SqlParameter("@ParentActivityId", ReplaceDbNulls(value.ParentActivityId)) { SqlDbType = SqlDbType.Int });cmd.Parameters.Add(new SqlParameter("@ParentActivityIdHasValue", (ignoreColumns & ActivityDataColumns.ParentActivityId) == ActivityDataColumns.ParentActivityId ? 0 : 1));
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public void Insert(ActivityData value)
        {
            if (value == null)
                 throw new ArgumentNullException("value");
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "[dbo].[GEN_Activity_Insert]";
                    cmd.Parameters.Add(new SqlParameter("@ActivityType", ReplaceDbNulls(value.ActivityType)) { SqlDbType = SqlDbType.NVarChar });
cmd.Parameters.Add(new SqlParameter("@CreationUser", ReplaceDbNulls(value.CreationUser)) { SqlDbType = SqlDbType.NVarChar });
cmd.Parameters.Add(new SqlParameter("@CreationUserId", ReplaceDbNulls(value.CreationUserId)) { SqlDbType = SqlDbType.Int });
cmd.Parameters.Add(new SqlParameter("@CreationDate", ReplaceDbNulls(value.CreationDate)) { SqlDbType = SqlDbType.DateTime2 });
cmd.Parameters.Add(new SqlParameter("@ParentActivityId", ReplaceDbNulls(value.ParentActivityId)) { SqlDbType = SqlDbType.Int });
                    SqlParameter outParam;
                    outParam = new SqlParameter("@ActivityId", SqlDbType.Int){Size=int.MaxValue};
                    outParam.Direction = ParameterDirection.Output;
                    cmd.Parameters.Add(outParam);
                    cmd.ExecuteNonQuery();
value.ActivityId = (int)ReplaceDbNulls(outParam.Value);
                }
            }
        }

        public void Delete(int? activityId)
        {
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "[dbo].[GEN_Activity_Delete]";
                    cmd.Parameters.Add(new SqlParameter("@activityId", ReplaceDbNulls(activityId)));
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public ICollection<ActivityData> GetAll()
        {
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "[dbo].[GEN_Activity_GetAll]";
                    List<ActivityData> result = new List<ActivityData>();
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            result.Add(ParseEntity(reader));
                        }
                    }
                    return result;
                }
            }
        }

        public ActivityData Get(int? activityId)
        {
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "[dbo].[GEN_Activity_Get]";
                    cmd.Parameters.Add(new SqlParameter("@activityId", ReplaceDbNulls(activityId)));
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                return ParseEntity(reader);
                            }
                        }
                }
            }
            return null;
        }

        public ICollection<ActivityData> GetSpecific(params int[] filter)
        {
            if (filter == null)
                throw new ArgumentNullException("filter");
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add(new DataColumn("filter", typeof(int)) { AllowDBNull = false });
            foreach (var value in filter.Distinct())
            {
                DataRow row = dataTable.NewRow();
                row["filter"] = value;
                dataTable.Rows.Add(row);
            }
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "[dbo].[GEN_Activity_GetFiltered]";
                    cmd.Parameters.Add(new SqlParameter("@Filter", dataTable) { SqlDbType = SqlDbType.Structured });
                    List<ActivityData> result = new List<ActivityData>();
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            result.Add(ParseEntity(reader));
                        }
                    }
                    return result;
                }
            }
        }

        public ICollection<ActivityData> GetByCreationUserId(int? creationUserId)
        {
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "[dbo].[GEN_Activity_GetByIndex_CreationUserId]";
                    cmd.Parameters.Add(new SqlParameter("@creationUserId", ReplaceDbNulls(creationUserId)));
                    List<ActivityData> result = new List<ActivityData>();
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            result.Add( ParseEntity(reader));
                        }
                    }
                    return result;
                }
            }
        }

        public ICollection<ActivityData> GetByParentActivityId(int? parentActivityId)
        {
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "[dbo].[GEN_Activity_GetByIndex_ParentActivityId]";
                    cmd.Parameters.Add(new SqlParameter("@parentActivityId", ReplaceDbNulls(parentActivityId)));
                    List<ActivityData> result = new List<ActivityData>();
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            result.Add( ParseEntity(reader));
                        }
                    }
                    return result;
                }
            }
        }

        public void Delete(IEnumerable<int> entities)
        {
            if (entities == null)
                throw new ArgumentNullException("entities");
            DataTable table = Int32ListToDataTable(entities);
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "[dbo].[GEN_Activity_BulkDelete]";
                    cmd.Parameters.Add(new SqlParameter("@Records", table) { SqlDbType = SqlDbType.Structured });
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public void Update(IEnumerable<ActivityData> entities)
        {
            if (entities == null)
                throw new ArgumentNullException("entities");
            DataTable table = ActivityDataListToDataTable(entities);
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "[dbo].[GEN_Activity_BulkModify]";
                    cmd.Parameters.Add(new SqlParameter("@Records", table) { SqlDbType = SqlDbType.Structured });
                    cmd.ExecuteNonQuery();
                }
            }
        }
    
        private ActivityData ParseEntity(SqlDataReader reader)
        {
            ActivityData result = new ActivityData();
            result.CreationDate = DateTime.SpecifyKind((DateTime) reader.GetValue(reader.GetOrdinal("CreationDate")), DateTimeKind.Utc);
            result.ActivityId = (Int32) reader.GetValue(reader.GetOrdinal("ActivityId"));
            Object value = reader.GetValue(reader.GetOrdinal("CreationUserId"));
            if(value != DBNull.Value){ result.CreationUserId = (Int32?) value; }
            value = reader.GetValue(reader.GetOrdinal("ParentActivityId"));
            if(value != DBNull.Value){ result.ParentActivityId = (Int32?) value; }
            result.ActivityType = (String) reader.GetValue(reader.GetOrdinal("ActivityType"));
            value = reader.GetValue(reader.GetOrdinal("CreationUser"));
            if(value != DBNull.Value){ result.CreationUser = (String) value; }
            return result;
        }

        private DataTable Int32ListToDataTable(IEnumerable<int> identifiers)
        {
            DataTable table = new DataTable();
            table.Columns.Add(new DataColumn("Id", typeof(int)) { AllowDBNull = false });
            foreach (var identifier in identifiers)
            {
                DataRow row = table.NewRow();
                row["Id"] = identifier;
                table.Rows.Add(row);
            }
            return table;
        }

        private DataTable ActivityDataListToDataTable(IEnumerable<ActivityData> entities)
        {
            DataTable table = new DataTable();
            table.Columns.Add(new DataColumn("CreationDate", typeof(DateTime)) { AllowDBNull = false });
            table.Columns.Add(new DataColumn("ActivityId", typeof(int)) { AllowDBNull = false });
            table.Columns.Add(new DataColumn("CreationUserId", typeof(int)) { AllowDBNull = true });
            table.Columns.Add(new DataColumn("ParentActivityId", typeof(int)) { AllowDBNull = true });
            table.Columns.Add(new DataColumn("ActivityType", typeof(string)) { AllowDBNull = false });
            table.Columns.Add(new DataColumn("CreationUser", typeof(string)) { AllowDBNull = true });
            foreach (var entity in entities)
            {
                DataRow row = table.NewRow();
                row["CreationDate"]=ReplaceDbNulls(entity.CreationDate);
                row["ActivityId"]=ReplaceDbNulls(entity.ActivityId);
                row["CreationUserId"]=ReplaceDbNulls(entity.CreationUserId);
                row["ParentActivityId"]=ReplaceDbNulls(entity.ParentActivityId);
                row["ActivityType"]=ReplaceDbNulls(entity.ActivityType);
                row["CreationUser"]=ReplaceDbNulls(entity.CreationUser);
                table.Rows.Add(row);
            }
            return table;
        }

        private static object ReplaceDbNulls(object value)
        {
            if (value is DateTime)
            {
                if ((DateTime)value == DateTime.MinValue)
                    return DBNull.Value;
            }
            if (value == null)
                return DBNull.Value;
            if (value == DBNull.Value)
                return null;
            return value;
        }
        
        public ICollection<ActivityData> GetByParentActivityIds(params int[] filter)
        {
            if (filter == null)
                throw new ArgumentNullException("filter");
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add(new DataColumn("filter", typeof(int)) { AllowDBNull = false });
            foreach (var value in filter)
            {
                DataRow row = dataTable.NewRow();
                row["filter"] = value;
                dataTable.Rows.Add(row);
            }
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    
                    cmd.CommandText = "[dbo].[Activity_GetFiltered_ParentActivityId]";
                    
                    cmd.Parameters.Add(new SqlParameter("@Filter", dataTable) { SqlDbType = SqlDbType.Structured });
                    List<ActivityData> result = new List<ActivityData>();
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            result.Add(ParseEntity(reader));
                        }
                    }
                    return result;
                }
            }
        }
    }
}
