using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using Dratavo.HelpDesk.Framework.Core;

namespace Dratavo.HelpDesk.Service.Activity.Database.Interface
{
    [System.CodeDom.Compiler.GeneratedCode("NG Code Generator", "1.0")]
    public sealed class TicketActivityDataProvider
        : ITicketActivityDataProvider
        , IActivityTypeDataProvider
    {
        readonly string _connectionString;

        public TicketActivityDataProvider(string connectionString)
        {
            if (connectionString == null)
            {
                throw new ArgumentNullException("connectionString");
            }

            _connectionString = connectionString;
        }

        public void Update(TicketActivityData value, TicketActivityDataColumns ignoreColumns)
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
                    command.CommandText = "GEN_TicketActivity_Update";

                    command.Parameters.Add(new SqlParameter("@UpdateDate", ReplaceDbNulls(value.UpdateDate)) { SqlDbType = SqlDbType.DateTime2 });
                    command.Parameters.Add(new SqlParameter("@UpdateDateHasValue", (ignoreColumns & TicketActivityDataColumns.UpdateDate) == TicketActivityDataColumns.UpdateDate ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@ActivityId", ReplaceDbNulls(value.ActivityId)) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@TicketId", ReplaceDbNulls(value.TicketId)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@TicketIdHasValue", (ignoreColumns & TicketActivityDataColumns.TicketId) == TicketActivityDataColumns.TicketId ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@Status", ReplaceDbNulls(value.Status)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@StatusHasValue", (ignoreColumns & TicketActivityDataColumns.Status) == TicketActivityDataColumns.Status ? 0 : 1));

                    // execute the command
                    command.ExecuteNonQuery();
                }
            }
        }

        public void Insert(TicketActivityData value)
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
                    command.CommandText = "[dbo].[GEN_TicketActivity_Insert]";

                    command.Parameters.Add(new SqlParameter("@UpdateDate", ReplaceDbNulls(value.UpdateDate)) { SqlDbType = SqlDbType.DateTime2 });
                    command.Parameters.Add(new SqlParameter("@ActivityId", ReplaceDbNulls(value.ActivityId)) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@TicketId", ReplaceDbNulls(value.TicketId)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@Status", ReplaceDbNulls(value.Status)) { SqlDbType = SqlDbType.NVarChar });

                    // execute the command
                    command.ExecuteNonQuery();
                }
            }
        }

        public void Delete(int? activityId)
        {
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_TicketActivity_Delete]";

                    command.Parameters.Add(new SqlParameter("@activityId", ReplaceDbNulls(activityId)));

                    // execute the command
                    command.ExecuteNonQuery();
                }
            }
        }

        public ICollection<TicketActivityData> GetSpecific(params int[] filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException("filter");
            }

            DataTable filterDataTable = new DataTable();
            filterDataTable.Columns.Add(new DataColumn("filter", typeof(int)) { AllowDBNull = false });

            foreach (int id in filter.Distinct())
            {
                DataRow row = filterDataTable.NewRow();
                row["filter"] = id;
                filterDataTable.Rows.Add(row);
            }

            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_TicketActivity_GetFiltered]";

                    command.Parameters.Add(new SqlParameter("@Filter", filterDataTable) { SqlDbType = SqlDbType.Structured });

                    List<TicketActivityData> entities = new List<TicketActivityData>();

                    using (SqlDataReader dataReader = command.ExecuteReader())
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

        public void Delete(IEnumerable<int> entities)
        {
            if (entities == null)
            {
                throw new ArgumentNullException("entities");
            }

            // convert the specified int32 identifiers to a datatable
            DataTable identifiers = Int32ListToDataTable(entities);

            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_TicketActivity_BulkDelete]";

                    command.Parameters.Add(new SqlParameter("@Records", identifiers) { SqlDbType = SqlDbType.Structured });

                    // execute the command
                    command.ExecuteNonQuery();
                }
            }
        }

        TicketActivityData ParseEntity(SqlDataReader reader)
        {
            TicketActivityData entity = new TicketActivityData();

            object value = reader.GetValue(reader.GetOrdinal("UpdateDate"));

            if (value != DBNull.Value)
            {
                entity.UpdateDate = DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc);
            }

            entity.ActivityId = (int)reader.GetValue(reader.GetOrdinal("ActivityId"));
            entity.TicketId = (string)reader.GetValue(reader.GetOrdinal("TicketId"));

            value = reader.GetValue(reader.GetOrdinal("Status"));

            if (value != DBNull.Value)
            {
                entity.Status = (string)value;
            }

            return entity;
        }

        DataTable Int32ListToDataTable(IEnumerable<int> identifiers)
        {
            DataTable identifierDataTable = new DataTable();
            identifierDataTable.Columns.Add(new DataColumn("Id", typeof(int)) { AllowDBNull = false });

            foreach (int identifier in identifiers)
            {
                DataRow row = identifierDataTable.NewRow();
                row["Id"] = identifier;
                identifierDataTable.Rows.Add(row);
            }

            return identifierDataTable;
        }

        static object ReplaceDbNulls(object value)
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

        #region IActivityTypeDataProvider

        public bool CanUpdate
        {
            get { return false; }
        }

        public bool CanDelete
        {
            get { return true; }
        }

        public void Insert(IActivityTypeData value)
        {
            TicketActivityData data = (TicketActivityData)value;
            try
            {
                Insert(data);
            }
            catch (SqlException exception)
            {
                if (exception.Number == 2601)
                {
                    throw new UniqueConstraintException(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "TicketActivity insert failed for ticket {0}.",
                            data.TicketId),
                        exception);
                }

                throw;
            }
        }

        public void Update(IActivityTypeData value)
        {
            Update(
                (TicketActivityData)value,
                TicketActivityDataColumns.ActivityId | TicketActivityDataColumns.TicketId);
        }

        IActivityTypeData IActivityTypeDataProvider.Get(int? activityId, bool forUpdate)
        {
            return Get(activityId, forUpdate);
        }

        ICollection<IActivityTypeData> IActivityTypeDataProvider.GetSpecific(params int[] filter)
        {
            ICollection<TicketActivityData> specific = GetSpecific(filter);

            ICollection<IActivityTypeData> convert = null;

            if (specific != null)
            {
                convert = new List<IActivityTypeData>(specific.Count);

                foreach (TicketActivityData value in specific)
                {
                    convert.Add(value);
                }
            }

            return convert;
        }
        #endregion

        #region ITicketActivityDataProvider

        public TicketActivityData Get(int? activityId, bool forUpdate)
        {
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[TicketActivity_Get]";

                    command.Parameters.Add(new SqlParameter("@activityId", ReplaceDbNulls(activityId)));
                    command.Parameters.Add(new SqlParameter("@ForUpdate", forUpdate));

                    using (SqlDataReader dataReader = command.ExecuteReader())
                    {
                        if (dataReader.Read())
                        {
                            return ParseEntity(dataReader);
                        }
                    }
                }
            }

            return null;
        }

        public ICollection<TicketActivityData> GetByTicketId(string ticketId, bool forUpdate)
        {
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[TicketActivity_GetByIndex_TicketId]";

                    command.Parameters.Add(new SqlParameter("@ticketId", ReplaceDbNulls(ticketId)));
                    command.Parameters.Add(new SqlParameter("@ForUpdate", forUpdate));

                    List<TicketActivityData> entities = new List<TicketActivityData>();

                    using (SqlDataReader dataReader = command.ExecuteReader())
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
        #endregion
    }
}
