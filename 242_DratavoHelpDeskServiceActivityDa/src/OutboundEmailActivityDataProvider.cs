/*
 * Reads and writes outbound email activity rows through stored procedures, one procedure per
 * operation. Each public method builds its own SqlConnection from the stored connection string,
 * runs one command, and disposes everything before it returns, so no state but that string is
 * shared between calls. Rows are turned into entities by ParseEntity, and scalar arguments pass
 * through ReplaceDbNulls first. The IActivityTypeData members cast their argument or result and
 * forward to the typed methods.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Dratavo.HelpDesk.Service.Activity.Database.Interface
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("NG Code Generator", "1.0")]
    public sealed class OutboundEmailActivityDataProvider : IOutboundEmailActivityDataProvider
    {
        private readonly string _connectionString;

        public OutboundEmailActivityDataProvider(string connectionString)
        {
            // Only null is rejected here. An empty or malformed string only fails once a method
            // creates or opens a connection.
            if (connectionString == null)
                throw new ArgumentNullException("connectionString");

            _connectionString = connectionString;
        }

        public void Update(OutboundEmailActivityData value, OutboundEmailActivityDataColumns ignoreColumns)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = @"GEN_OutboundEmailActivity_Update";
                    command.Parameters.Add(new SqlParameter("@ActivityId", value: ReplaceDbNulls(value.ActivityId)) { SqlDbType = global::System.Data.SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@Body", value: ReplaceDbNulls(value.Body)) { SqlDbType = global::System.Data.SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@BodyHasValue", value: (ignoreColumns & OutboundEmailActivityDataColumns.Body) == OutboundEmailActivityDataColumns.Body ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@Status", value: ReplaceDbNulls(value.Status)) { SqlDbType = global::System.Data.SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@StatusHasValue", value: (ignoreColumns & OutboundEmailActivityDataColumns.Status) == OutboundEmailActivityDataColumns.Status ? 0 : 1));
                    command.ExecuteNonQuery();
                    
                }
            }
        }

        /// <summary>
        /// All three fields are sent as they are. A null Body or Status reaches the procedure as
        /// DBNull through ReplaceDbNulls.
        /// </summary>
        public void Insert(OutboundEmailActivityData value)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_OutboundEmailActivity_Insert]";
                    command.Parameters.Add(new SqlParameter("@ActivityId", value: ReplaceDbNulls(value.ActivityId)) { SqlDbType = global::System.Data.SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@Body", value: ReplaceDbNulls(value.Body)) { SqlDbType = global::System.Data.SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@Status", value: ReplaceDbNulls(value.Status)) { SqlDbType = global::System.Data.SqlDbType.NVarChar });
                    command.ExecuteNonQuery();
                    
                }
            }
        }

        /// <summary>
        /// A null activityId is not rejected; it is sent as DBNull.
        /// </summary>
        public void Delete(int? activityId)
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_OutboundEmailActivity_Delete]";
                    command.Parameters.Add(new SqlParameter("@activityId", value: ReplaceDbNulls(activityId)));
                    command.ExecuteNonQuery();
                    
                }
            }
        }

        /// <summary>
        /// Only the first row of the result is read, and null is returned when there is none.
        /// Returning from inside the using blocks still disposes the reader, command and
        /// connection.
        /// </summary>
        public OutboundEmailActivityData Get(int? activityId)
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_OutboundEmailActivity_Get]";
                    command.Parameters.Add(new SqlParameter("@activityId", value: ReplaceDbNulls(activityId)));

                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                            return ParseEntity(reader);
                        
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Ids go to the procedure as a one-column, non-null int table in a single structured
        /// parameter. Duplicates are dropped first, so filter {5, 5, 7} yields rows 5 and 7. The
        /// returned list keeps reader order and is empty, not null, when no row matches.
        /// </summary>
        public ICollection<OutboundEmailActivityData> GetSpecific(params int[] filter)
        {
            if (filter == null)
                throw new ArgumentNullException("filter");

            var table = new DataTable();
            table.Columns.Add(new DataColumn("filter", typeof(int)) { AllowDBNull = false });

            foreach (var key in filter.Distinct())
            {
                var dataRow = table.NewRow();
                dataRow["filter"] = key;
                table.Rows.Add(dataRow);
            }

            using (var sqlConnection = new SqlConnection(_connectionString))
            {
                sqlConnection.Open();
                using (var sqlCommand = sqlConnection.CreateCommand())
                {
                    sqlCommand.CommandType = System.Data.CommandType.StoredProcedure;
                    sqlCommand.CommandText = "[dbo].[GEN_OutboundEmailActivity_GetFiltered]";
                    // Structured sends the DataTable as a table-valued parameter, so its column
                    // layout has to line up with the table type the procedure declares.
                    sqlCommand.Parameters.Add(new SqlParameter("@Filter", table) { SqlDbType = System.Data.SqlDbType.Structured });

                    var result = new List<OutboundEmailActivityData>();
                    using(var reader = sqlCommand.ExecuteReader())
                        while (reader.Read())
                        {
                            result.Add(ParseEntity(reader));
                        }

                    return result;
                }
            }
        }

        /// <summary>
        /// Unlike GetSpecific, duplicates are kept here: {5, 5} sends two rows of 5 in one call.
        /// </summary>
        public void Delete(IEnumerable<int> entities)
        {
            if (entities == null)
                throw new ArgumentNullException("entities");

            var table = Int32ListToDataTable(entities);

            using (var sqlConnection = new SqlConnection(_connectionString))
            {
                sqlConnection.Open();
                using (var sqlCommand = sqlConnection.CreateCommand())
                {
                    sqlCommand.CommandType = System.Data.CommandType.StoredProcedure;
                    sqlCommand.CommandText = "[dbo].[GEN_OutboundEmailActivity_BulkDelete]";
                    sqlCommand.Parameters.Add(new SqlParameter("@Records", table) { SqlDbType = System.Data.SqlDbType.Structured });
                    sqlCommand.ExecuteNonQuery();
                    
                }
            }
        }

        /// <summary>
        /// Columns are looked up by name, so their order in the result set does not matter. Body
        /// and Status stay null on DBNull, but ActivityId is cast straight to int, so a NULL there
        /// throws InvalidCastException.
        /// </summary>
        private OutboundEmailActivityData ParseEntity(SqlDataReader reader)
        {
            OutboundEmailActivityData entity = new OutboundEmailActivityData();
            entity.ActivityId = (int)reader.GetValue(reader.GetOrdinal("ActivityId"));
            var fieldValue = reader.GetValue(reader.GetOrdinal("Body"));
            if (fieldValue != DBNull.Value)
                entity.Body = (string)fieldValue;
            fieldValue = reader.GetValue(reader.GetOrdinal("Status"));
            if (fieldValue != DBNull.Value)
                entity.Status = (string)fieldValue;
            return entity;
        }

        /// <summary>
        /// Walks the enumerable once and adds one row per element, in enumeration order, under the
        /// column name Id.
        /// </summary>
        private DataTable Int32ListToDataTable(IEnumerable<int> identifiers)
        {
            DataTable table = new DataTable();
            table.Columns.Add(new DataColumn("Id", typeof(int)) { AllowDBNull = false });

            foreach (int identifier in identifiers)
            {
                var dataRow = table.NewRow();
                dataRow["Id"] = identifier;
                table.Rows.Add(dataRow);
            }

            return table;
        }

        /// <summary>
        /// Null and DateTime.MinValue both become DBNull. For example, an int? with no value boxes
        /// to null and is sent as DBNull. A DBNull input becomes null, and any other value passes
        /// through unchanged.
        /// </summary>
        private static object ReplaceDbNulls(object value)
        {
            if ((value is DateTime) && ((DateTime)value == DateTime.MinValue))
                return DBNull.Value;
            else if (value == null)
                return DBNull.Value;
            else if (value == DBNull.Value)
                return null;
            else
                return value;
        }


        public bool CanUpdate
        {
            get { return true; }
        }

        public bool CanDelete
        {
            get { return true; }
        }

        /// <summary>
        /// The cast throws InvalidCastException for any other IActivityTypeData type. A null value
        /// passes the cast and is then rejected by Insert with ArgumentNullException.
        /// </summary>
        public void Insert(IActivityTypeData value)
        {
            Insert((OutboundEmailActivityData) value);
        }

        public void Update(IActivityTypeData value)
        {
            Update((OutboundEmailActivityData) value, OutboundEmailActivityDataColumns.ActivityId);
        }

        IActivityTypeData IActivityTypeDataProvider.Get(int? activityId, bool forUpdate)
        {
            return Get(activityId);
        }

        /// <summary>
        /// The items are copied into a new List&lt;IActivityTypeData&gt; because
        /// ICollection&lt;T&gt; is invariant. A collection of OutboundEmailActivityData therefore
        /// cannot be returned directly as a collection of IActivityTypeData.
        /// </summary>
        ICollection<IActivityTypeData> IActivityTypeDataProvider.GetSpecific(params int[] filter)
        {
            var result = GetSpecific(filter);

            ICollection<IActivityTypeData> castResult = null;

            if (result != null)
            {
                castResult = new List<IActivityTypeData>(result.Count);
                foreach (var item in result)
                    castResult.Add(item);
            }

            return castResult;
        }
    }
}
