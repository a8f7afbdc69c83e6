/*
 * Stores and loads remote control activity rows through one stored procedure per operation,
 * including a lookup by device id. Each call opens its own connection from the stored connection
 * string and disposes it before returning; nothing else is shared between calls. Scalar arguments
 * go through ReplaceDbNulls, and result rows are turned into entities by ParseEntity, which marks
 * termination dates as UTC. The IActivityTypeData members forward to the typed ones, casting
 * between the general and the concrete type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Dratavo.HelpDesk.Service.Activity.Database.Interface
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("NG Code Generator", "1.0")]
    public sealed class RemoteControlActivityDataProvider : IRemoteControlActivityDataProvider
    {
        private readonly string _connectionString;

        public RemoteControlActivityDataProvider(string connectionString)
        {
            if (connectionString == null)
                throw new ArgumentNullException("connectionString");

            _connectionString = connectionString;
        }

        public void Update(RemoteControlActivityData value, RemoteControlActivityDataColumns ignoreColumns)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = @"GEN_RemoteControlActivity_Update";
                    // DateTime2 is declared explicitly, so the value is sent with that SQL type
                    // rather than the plain DateTime type.
                    command.Parameters.Add(new SqlParameter("@TerminationDate", value: ReplaceDbNulls(value.TerminationDate)) { SqlDbType = global::System.Data.SqlDbType.DateTime2 });
                    command.Parameters.Add(new SqlParameter("@TerminationDateHasValue", value: (ignoreColumns & RemoteControlActivityDataColumns.TerminationDate) == RemoteControlActivityDataColumns.TerminationDate ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@ActivityId", value: ReplaceDbNulls(value.ActivityId)) { SqlDbType = global::System.Data.SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@DeviceId", value: ReplaceDbNulls(value.DeviceId)) { SqlDbType = global::System.Data.SqlDbType.NVarChar});
                    command.Parameters.Add(new SqlParameter("@DeviceIdHasValue", value: (ignoreColumns & RemoteControlActivityDataColumns.DeviceId) == RemoteControlActivityDataColumns.DeviceId ? 0 : 1));
                    command.ExecuteNonQuery();
                    
                }
            }
        }

        /// <summary>
        /// A TerminationDate that is null or equal to DateTime.MinValue is sent as DBNull;
        /// ReplaceDbNulls treats both the same way.
        /// </summary>
        public void Insert(RemoteControlActivityData value)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_RemoteControlActivity_Insert]";
                    command.Parameters.Add(new SqlParameter("@ActivityId", value: ReplaceDbNulls(value.ActivityId)) { SqlDbType = global::System.Data.SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@DeviceId", value: ReplaceDbNulls(value.DeviceId)) { SqlDbType = global::System.Data.SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@TerminationDate", value: ReplaceDbNulls(value.TerminationDate)) { SqlDbType = global::System.Data.SqlDbType.DateTime2 });
                    command.ExecuteNonQuery();
                    
                }
            }
        }

        public void Delete(int? activityId)
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_RemoteControlActivity_Delete]";
                    command.Parameters.Add(new SqlParameter("@activityId", value: ReplaceDbNulls(activityId)));
                    command.ExecuteNonQuery();
                    
                }
            }
        }

        /// <summary>
        /// Returns the first row only, or null when the procedure returns no rows.
        /// </summary>
        public RemoteControlActivityData Get(int? activityId)
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_RemoteControlActivity_Get]";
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
        /// Duplicate ids are removed before the structured parameter is built: {3, 3, 9} sends rows
        /// 3 and 9. The list comes back empty rather than null when nothing matches.
        /// </summary>
        public ICollection<RemoteControlActivityData> GetSpecific(params int[] filter)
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
                    sqlCommand.CommandText = "[dbo].[GEN_RemoteControlActivity_GetFiltered]";
                    sqlCommand.Parameters.Add(new SqlParameter("@Filter", table) { SqlDbType = System.Data.SqlDbType.Structured });

                    var result = new List<RemoteControlActivityData>();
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
		/// A null deviceId is sent as DBNull instead of being rejected. Every row the procedure
		/// returns becomes one entity, and the list is empty when there is none.
		/// </summary>
		public ICollection<RemoteControlActivityData> GetByDeviceId(string deviceId)
		{
			using (var connection = new SqlConnection(_connectionString))
			{
				connection.Open();
				using (var command = connection.CreateCommand())
				{
					command.CommandType = System.Data.CommandType.StoredProcedure;
					command.CommandText = "[dbo].[GEN_RemoteControlActivity_GetByIndex_DeviceId]";
					command.Parameters.Add(new SqlParameter("@deviceId", value: ReplaceDbNulls(deviceId)));

					var result = new List<RemoteControlActivityData>();
					using (var reader = command.ExecuteReader())
						while (reader.Read())
						{
							result.Add(ParseEntity(reader));
						}

					return result;
				}
			}
		}

        /// <summary>
        /// The ids are sent together in one structured parameter with a column named Id. Duplicates
        /// are not removed, unlike in GetSpecific.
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
					sqlCommand.CommandText = "[dbo].[GEN_RemoteControlActivity_BulkDelete]";
					sqlCommand.Parameters.Add(new SqlParameter("@Records", table) { SqlDbType = System.Data.SqlDbType.Structured });
					sqlCommand.ExecuteNonQuery();
                    
				}
			}
		}

        /// <summary>
        /// Columns are read by name. DeviceId and ActivityId are cast without a DBNull check, so a
        /// NULL in either throws InvalidCastException; only TerminationDate may be NULL.
        /// </summary>
        private RemoteControlActivityData ParseEntity(SqlDataReader reader)
        {
            RemoteControlActivityData entity = new RemoteControlActivityData();
            var fieldValue = reader.GetValue(reader.GetOrdinal("TerminationDate"));
            if(fieldValue != DBNull.Value)
                entity.TerminationDate = DateTime.SpecifyKind((DateTime)fieldValue, DateTimeKind.Utc);
            entity.ActivityId = (int)reader.GetValue(reader.GetOrdinal("ActivityId"));
            entity.DeviceId = (string) reader.GetValue(reader.GetOrdinal("DeviceId"));
            return entity;
        }

        /// <summary>
        /// Builds one row per element in enumeration order, keeping duplicates, and walks the
        /// sequence once.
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
        /// A DateTime? that has a value boxes to a plain DateTime, so the MinValue check applies to
        /// TerminationDate. Null and MinValue both become DBNull, and DBNull becomes null.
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
        /// The cast throws InvalidCastException when the value is another activity type. A null
        /// value reaches Insert and raises ArgumentNullException there.
        /// </summary>
        public void Insert(IActivityTypeData value)
        {
            Insert((RemoteControlActivityData) value);
        }

        public void Update(IActivityTypeData value)
        {
            Update((RemoteControlActivityData) value, RemoteControlActivityDataColumns.ActivityId|RemoteControlActivityDataColumns.DeviceId);
        }

        IActivityTypeData IActivityTypeDataProvider.Get(int? activityId, bool forUpdate)
        {
            return Get(activityId);
        }

        /// <summary>
        /// Because ICollection&lt;T&gt; is invariant, the typed results are copied one by one into
        /// a new List&lt;IActivityTypeData&gt;, sized to the result count.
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
