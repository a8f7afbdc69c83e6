namespace Dratavo.HelpDesk.Service.Activity.Database.Interface
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    /// <content>
    /// Class to support creating, reading, updating and deleting DeviceCaptureActivity data objects 
    /// from the DeviceCaptureActivity database table.
    /// </content>
    [GeneratedCode("NG Code Generator", "1.0")]
    public sealed class DeviceCaptureActivityDataProvider : IDeviceCaptureActivityDataProvider, IActivityTypeDataProvider
    {
        private readonly string _connectionString;
        
        /// <summary>
        /// The max. length of the <see cref="DeviceCaptureActivityData.DeviceId" /> property.
        /// </summary>
        public const int DeviceIdMaxLength = 80;

        /// <summary>
        /// The max. length of the <see cref="DeviceCaptureActivityData.DeviceName" /> property.
        /// </summary>
        public const int DeviceNameMaxLength = 1000;

        /// <summary>
        /// The max. length of the <see cref="DeviceCaptureActivityData.McConnectionName" /> property.
        /// </summary>
        public const int McConnectionNameMaxLength = 100;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceCaptureActivityDataProvider" /> class.
        /// </summary>
        /// <param name="connectionString">The SQL connection string.</param>
        public DeviceCaptureActivityDataProvider(string connectionString)
        {
            if (connectionString == null)
            {
                throw new ArgumentNullException("connectionString");
            }

            _connectionString = connectionString;
        }

        /// <summary>
        /// Set values of columns for the row in the database table.
        /// </summary>
        /// <param name="value">The <see cref="DeviceCaptureActivityData"/> instance to extract data from.</param>
        /// <param name="ignoreColumns">Columns in the database to ignore.</param>
        public void Update(DeviceCaptureActivityData value, DeviceCaptureActivityDataColumns ignoreColumns)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "GEN_DeviceCaptureActivity_Update";
                    command.Parameters.Add(new SqlParameter("@ActivityId", ReplaceDbNulls(value.ActivityId)) { SqlDbType = SqlDbType.Int } );
                    command.Parameters.Add(new SqlParameter("@DeviceId", ReplaceDbNulls(value.DeviceId)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@DeviceIdHasValue", ((ignoreColumns & DeviceCaptureActivityDataColumns.DeviceId) == DeviceCaptureActivityDataColumns.DeviceId) ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@DeviceName", ReplaceDbNulls(value.DeviceName)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@DeviceNameHasValue", ((ignoreColumns & DeviceCaptureActivityDataColumns.DeviceName) == DeviceCaptureActivityDataColumns.DeviceName) ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@McConnectionId", ReplaceDbNulls(value.McConnectionId)) { SqlDbType = SqlDbType.Int } );
                    command.Parameters.Add(new SqlParameter("@McConnectionIdHasValue", ((ignoreColumns & DeviceCaptureActivityDataColumns.McConnectionId) == DeviceCaptureActivityDataColumns.McConnectionId) ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@McConnectionName", ReplaceDbNulls(value.McConnectionName)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@McConnectionNameHasValue", ((ignoreColumns & DeviceCaptureActivityDataColumns.McConnectionName) == DeviceCaptureActivityDataColumns.McConnectionName) ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@Status", ReplaceDbNulls(value.Status)) { SqlDbType = SqlDbType.Int } );
                    command.Parameters.Add(new SqlParameter("@StatusHasValue", ((ignoreColumns & DeviceCaptureActivityDataColumns.Status) == DeviceCaptureActivityDataColumns.Status) ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@CaptureType", ReplaceDbNulls(value.CaptureType)) { SqlDbType = SqlDbType.Int } );
                    command.Parameters.Add(new SqlParameter("@CaptureTypeHasValue", ((ignoreColumns & DeviceCaptureActivityDataColumns.CaptureType) == DeviceCaptureActivityDataColumns.CaptureType) ? 0 : 1));
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Set values of columns for the row in the database table.
        /// </summary>
        /// <param name="value">The <see cref="DeviceCaptureActivityData"/> instance to extract data from.</param>
        /// <param name="ignoreColumns">Columns in the database to ignore.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public async Task<int> UpdateAsync(DeviceCaptureActivityData value, DeviceCaptureActivityDataColumns ignoreColumns, CancellationToken cancellationToken)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            using (var connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync(cancellationToken);
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "GEN_DeviceCaptureActivity_Update";
                    command.Parameters.Add(new SqlParameter("@ActivityId", ReplaceDbNulls(value.ActivityId)) { SqlDbType = SqlDbType.Int } );
                    command.Parameters.Add(new SqlParameter("@DeviceId", ReplaceDbNulls(value.DeviceId)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@DeviceIdHasValue", ((ignoreColumns & DeviceCaptureActivityDataColumns.DeviceId) == DeviceCaptureActivityDataColumns.DeviceId) ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@DeviceName", ReplaceDbNulls(value.DeviceName)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@DeviceNameHasValue", ((ignoreColumns & DeviceCaptureActivityDataColumns.DeviceName) == DeviceCaptureActivityDataColumns.DeviceName) ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@McConnectionId", ReplaceDbNulls(value.McConnectionId)) { SqlDbType = SqlDbType.Int } );
                    command.Parameters.Add(new SqlParameter("@McConnectionIdHasValue", ((ignoreColumns & DeviceCaptureActivityDataColumns.McConnectionId) == DeviceCaptureActivityDataColumns.McConnectionId) ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@McConnectionName", ReplaceDbNulls(value.McConnectionName)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@McConnectionNameHasValue", ((ignoreColumns & DeviceCaptureActivityDataColumns.McConnectionName) == DeviceCaptureActivityDataColumns.McConnectionName) ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@Status", ReplaceDbNulls(value.Status)) { SqlDbType = SqlDbType.Int } );
                    command.Parameters.Add(new SqlParameter("@StatusHasValue", ((ignoreColumns & DeviceCaptureActivityDataColumns.Status) == DeviceCaptureActivityDataColumns.Status) ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@CaptureType", ReplaceDbNulls(value.CaptureType)) { SqlDbType = SqlDbType.Int } );
                    command.Parameters.Add(new SqlParameter("@CaptureTypeHasValue", ((ignoreColumns & DeviceCaptureActivityDataColumns.CaptureType) == DeviceCaptureActivityDataColumns.CaptureType) ? 0 : 1));
                    return await command.ExecuteNonQueryAsync(cancellationToken);
                }
            }
        }

        /// <summary>
        /// Insert row in database.
        /// </summary>
        /// <param name="value">An <see cref="DeviceCaptureActivityData"/> instance that provides the information to be inserted.</param>
        public void Insert(DeviceCaptureActivityData value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_DeviceCaptureActivity_Insert]";
                    command.Parameters.Add(new SqlParameter("@ActivityId", ReplaceDbNulls(value.ActivityId)) { SqlDbType = SqlDbType.Int } );
                    command.Parameters.Add(new SqlParameter("@DeviceId", ReplaceDbNulls(value.DeviceId)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@DeviceName", ReplaceDbNulls(value.DeviceName)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@McConnectionId", ReplaceDbNulls(value.McConnectionId)) { SqlDbType = SqlDbType.Int } );
                    command.Parameters.Add(new SqlParameter("@McConnectionName", ReplaceDbNulls(value.McConnectionName)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@Status", ReplaceDbNulls(value.Status)) { SqlDbType = SqlDbType.Int } );
                    command.Parameters.Add(new SqlParameter("@CaptureType", ReplaceDbNulls(value.CaptureType)) { SqlDbType = SqlDbType.Int } );
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Insert row in database.
        /// </summary>
        /// <param name="value">An <see cref="DeviceCaptureActivityData"/> instance that provides the information to be inserted.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public async Task<int> InsertAsync(DeviceCaptureActivityData value, CancellationToken cancellationToken)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            using (var connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync(cancellationToken);
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_DeviceCaptureActivity_Insert]";
                    command.Parameters.Add(new SqlParameter("@ActivityId", ReplaceDbNulls(value.ActivityId)) { SqlDbType = SqlDbType.Int } );
                    command.Parameters.Add(new SqlParameter("@DeviceId", ReplaceDbNulls(value.DeviceId)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@DeviceName", ReplaceDbNulls(value.DeviceName)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@McConnectionId", ReplaceDbNulls(value.McConnectionId)) { SqlDbType = SqlDbType.Int } );
                    command.Parameters.Add(new SqlParameter("@McConnectionName", ReplaceDbNulls(value.McConnectionName)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@Status", ReplaceDbNulls(value.Status)) { SqlDbType = SqlDbType.Int } );
                    command.Parameters.Add(new SqlParameter("@CaptureType", ReplaceDbNulls(value.CaptureType)) { SqlDbType = SqlDbType.Int } );
                    return await command.ExecuteNonQueryAsync(cancellationToken);
                }
            }
        }

        /// <summary>
        /// Delete row in database by its primary key.
        /// </summary>
        /// <param name="activityId">ActivityId of the database row.</param>
        public void Delete(int? activityId)
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_DeviceCaptureActivity_Delete]";
                    command.Parameters.Add(new SqlParameter("@activityId", ReplaceDbNulls(activityId)));
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Delete row in database by its primary key.
        /// </summary>
        /// <param name="activityId">ActivityId of the database row.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public async Task<int> DeleteAsync(int? activityId, CancellationToken cancellationToken)
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync(cancellationToken);
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_DeviceCaptureActivity_Delete]";
                    command.Parameters.Add(new SqlParameter("@activityId", ReplaceDbNulls(activityId)));
                    return await command.ExecuteNonQueryAsync(cancellationToken);
                }
            }
        }

        /// <summary>
        /// Selects a all rows in the database as a collection.
        /// </summary>
        /// <returns>A <see cref="ICollection{DeviceCaptureActivityData}"/> instance for the corresponding rows.</returns>
        /// <exception cref="SqlException">If there was an SQL related error.</exception>
        public ICollection<DeviceCaptureActivityData> GetAll()
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_DeviceCaptureActivity_GetAll]";
                    var result = new List<DeviceCaptureActivityData>();
                    using (var reader = command.ExecuteReader())
                    {
                        var mapping = GetColumnMapping(reader);
                        while (reader.Read())
                        {
                            result.Add(this.ParseEntity(reader, mapping));
                        }
                    }
                    
                    return result;
                }
            }
        }

        /// <summary>
        /// Selects a all rows in the database as a collection.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A <see cref="ICollection{DeviceCaptureActivityData}"/> instance for the corresponding rows.</returns>
        /// <exception cref="SqlException">If there was an SQL related error.</exception>
        public async Task<IEnumerable<DeviceCaptureActivityData>> GetAllAsync(CancellationToken cancellationToken)
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync(cancellationToken);
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_DeviceCaptureActivity_GetAll]";
                    var result = new List<DeviceCaptureActivityData>();
                    using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                    {
                        var mapping = GetColumnMapping(reader);
                        while (await reader.ReadAsync(cancellationToken))
                        {
                            result.Add(this.ParseEntity(reader, mapping));
                        }
                    }
                    
                    return result;
                }
            }
        }

        /// <summary>
        /// Selects a single row from the database.
        /// </summary>
        /// <param name="activityId">ActivityId of the database row.</param>
        /// <returns>A <see cref="DeviceCaptureActivityData"/> instance for the row, or <see langword="null" />.</returns>
        /// <exception cref="SqlException">If there was an SQL related error.</exception>
        public DeviceCaptureActivityData Get(int? activityId)
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_DeviceCaptureActivity_Get]";
                    command.Parameters.Add(new SqlParameter("@activityId", ReplaceDbNulls(activityId)));
                    using (var reader = command.ExecuteReader())
                    {
                        var columnMapping = GetColumnMapping(reader);
                        if (reader.Read())
                        {
                            return this.ParseEntity(reader, columnMapping);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Selects a single row from the database.
        /// </summary>
        /// <param name="activityId">ActivityId of the database row.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A <see cref="DeviceCaptureActivityData"/> instance for the row, or <see langword="null" />.</returns>
        /// <exception cref="SqlException">If there was an SQL related error.</exception>
        public async Task<DeviceCaptureActivityData> GetAsync(int? activityId, CancellationToken cancellationToken)
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync(cancellationToken);
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_DeviceCaptureActivity_Get]";
                    command.Parameters.Add(new SqlParameter("@activityId", ReplaceDbNulls(activityId)));
                    using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                    {
                        var columnMapping = GetColumnMapping(reader);
                        if (await reader.ReadAsync(cancellationToken))
                        {
                            return this.ParseEntity(reader, columnMapping);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Selects rows from the <see cref="DeviceCaptureActivity"/> database table as a collection.
        /// </summary>
        /// <param name="filter">The ActivityId for the rows to filter for.</param>
        /// <returns>A <see cref="ICollection{DeviceCaptureActivityData}"/> instance storing the query results.</returns>
        /// <exception cref="SqlException">If there was an SQL related error.</exception>
        public ICollection<DeviceCaptureActivityData> GetSpecific(params int[] filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException("filter");
            }

            var dataTable = new DataTable();
            dataTable.Columns.Add(new DataColumn("filter", typeof(int)) { AllowDBNull = false });
            foreach (var index in filter.Distinct())
            {
                var row = dataTable.NewRow();
                row["filter"] = index;
                dataTable.Rows.Add(row);
            }
            
            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_DeviceCaptureActivity_GetFiltered]";
                    command.Parameters.Add(new SqlParameter("@Filter", dataTable) { SqlDbType = SqlDbType.Structured });
                    var result = new List<DeviceCaptureActivityData>();
                    using (var reader = command.ExecuteReader())
                    {
                        var mapping = GetColumnMapping(reader);
                        while (reader.Read())
                        {
                            result.Add(this.ParseEntity(reader, mapping));
                        }
                    }
                    
                    return result;
                }
            }
        }

        /// <summary>
        /// Selects rows from the <see cref="DeviceCaptureActivity"/> database table as a collection.
        /// </summary>
        /// <param name="filter">The ActivityId for the rows to filter for.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A <see cref="ICollection{DeviceCaptureActivityData}"/> instance storing the query results.</returns>
        /// <exception cref="SqlException">If there was an SQL related error.</exception>
        public async Task<IEnumerable<DeviceCaptureActivityData>> GetSpecificAsync(CancellationToken cancellationToken, params int[] filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException("filter");
            }

            var dataTable = new DataTable();
            dataTable.Columns.Add(new DataColumn("cancellationToken", typeof(int)) { AllowDBNull = false });
            foreach (var index in filter.Distinct())
            {
                var row = dataTable.NewRow();
                row["cancellationToken"] = index;
                dataTable.Rows.Add(row);
            }
            
            using (var connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync(cancellationToken);
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_DeviceCaptureActivity_GetFiltered]";
                    command.Parameters.Add(new SqlParameter("@Filter", dataTable) { SqlDbType = SqlDbType.Structured });
                    var result = new List<DeviceCaptureActivityData>();
                    using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                    {
                        var mapping = GetColumnMapping(reader);
                        while (await reader.ReadAsync(cancellationToken))
                        {
                            result.Add(this.ParseEntity(reader, mapping));
                        }
                    }
                    
                    return result;
                }
            }
        }

        /// <summary>
        /// Selects rows from the <see cref="DeviceCaptureActivity"/> database table as a collection.
        /// </summary>
        /// <param name="filter">The Activity_ActivityId for the rows to filter for.</param>
        /// <returns>A <see cref="ICollection{DeviceCaptureActivityData}"/> instance storing the query results.</returns>
        /// <exception cref="SqlException">If there was an SQL related error.</exception>
        public ICollection<DeviceCaptureActivityData> GetByFK_DeviceCaptureActivity_Activity(params int[] filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException("filter");
            }

            var dataTable = new DataTable();
            dataTable.Columns.Add(new DataColumn("filter", typeof(int)) { AllowDBNull = false });
            foreach (var index in filter.Distinct())
            {
                var row = dataTable.NewRow();
                row["filter"] = index;
                dataTable.Rows.Add(row);
            }
            
            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_DeviceCaptureActivity_GetByFK_FK_DeviceCaptureActivity_Activity]";
                    command.Parameters.Add(new SqlParameter("@Filter", dataTable) { SqlDbType = SqlDbType.Structured });
                    var result = new List<DeviceCaptureActivityData>();
                    using (var reader = command.ExecuteReader())
                    {
                        var mapping = GetColumnMapping(reader);
                        while (reader.Read())
                        {
                            result.Add(this.ParseEntity(reader, mapping));
                        }
                    }
                    
                    return result;
                }
            }
        }

        /// <summary>
        /// Deletes rows in database.
        /// </summary>
        /// <param name="entities">A collection of <see cref="int"/> instances.</param>
        public void Delete(IEnumerable<int> entities)
        {
            if (entities == null)
            {
                throw new ArgumentNullException("entities");
            }

            var dataTable = this.Int32ListToDataTable(entities);
            
            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_DeviceCaptureActivity_BulkDelete]";
                    command.Parameters.Add(new SqlParameter("@Filter", dataTable) { SqlDbType = SqlDbType.Structured });
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Updates row in database.
        /// </summary>
        /// <param name="entities">A collection of <see cref="DeviceCaptureActivityData"/> instances.</param>
        public void Update(IEnumerable<DeviceCaptureActivityData> entities)
        {
            if (entities == null)
            {
                throw new ArgumentNullException("entities");
            }

            var dataTable = this.DeviceCaptureActivityDataListToDataTable(entities);
            
            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_DeviceCaptureActivity_BulkModify]";
                    command.Parameters.Add(new SqlParameter("@Records", dataTable) { SqlDbType = SqlDbType.Structured });
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Deletes rows in database.
        /// </summary>
        /// <param name="entities">A collection of <see cref="int"/> instances.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public async Task<int> DeleteAsync(IEnumerable<int> entities, CancellationToken cancellationToken)
        {
            if (entities == null)
            {
                throw new ArgumentNullException("entities");
            }

            var dataTable = this.Int32ListToDataTable(entities);
            
            using (var connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync(cancellationToken);
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_DeviceCaptureActivity_BulkDelete]";
                    command.Parameters.Add(new SqlParameter("@Filter", dataTable) { SqlDbType = SqlDbType.Structured });
                    return await command.ExecuteNonQueryAsync(cancellationToken);
                }
            }
        }

        /// <summary>
        /// Updates row in database.
        /// </summary>
        /// <param name="entities">A collection of <see cref="DeviceCaptureActivityData"/> instances.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public async Task<int> UpdateAsync(IEnumerable<DeviceCaptureActivityData> entities, CancellationToken cancellationToken)
        {
            if (entities == null)
            {
                throw new ArgumentNullException("entities");
            }

            var dataTable = this.DeviceCaptureActivityDataListToDataTable(entities);
            
            using (var connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync(cancellationToken);
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_DeviceCaptureActivity_BulkModify]";
                    command.Parameters.Add(new SqlParameter("@Records", dataTable) { SqlDbType = SqlDbType.Structured });
                    return await command.ExecuteNonQueryAsync(cancellationToken);
                }
            }
        }
        
        private DeviceCaptureActivityData ParseEntity(SqlDataReader reader, OrdinalColumnMapping mapping)
        {
            var entity = new DeviceCaptureActivityData();
            entity.ActivityId = (int)reader.GetValue(mapping.ActivityId);
            entity.DeviceId = (string)reader.GetValue(mapping.DeviceId);
            var columnValue = reader.GetValue(mapping.DeviceName);
            if (columnValue != (object)DBNull.Value)
            {
                entity.DeviceName = (string)columnValue;
            }

            columnValue = reader.GetValue(mapping.McConnectionId);
            if (columnValue != (object)DBNull.Value)
            {
                entity.McConnectionId = (int?)columnValue;
            }

            columnValue = reader.GetValue(mapping.McConnectionName);
            if (columnValue != (object)DBNull.Value)
            {
                entity.McConnectionName = (string)columnValue;
            }

            entity.Status = (int)reader.GetValue(mapping.Status);
            entity.CaptureType = (int)reader.GetValue(mapping.CaptureType);
            return entity;
        }

        private DataTable Int32ListToDataTable(IEnumerable<int> identifiers)
        {
            var dataTable = new DataTable();
            dataTable.Columns.Add(new DataColumn("Id", typeof(int)) { AllowDBNull = false });
            foreach (var identifier in identifiers)
            {
                var row = dataTable.NewRow();
                row["Id"] = identifier;
                dataTable.Rows.Add(row);
            }

            return dataTable;
        }

        private DataTable DeviceCaptureActivityDataListToDataTable(IEnumerable<DeviceCaptureActivityData> entities)
        {
            var dataTable = new DataTable();
            dataTable.Columns.Add(new DataColumn("ActivityId", typeof(int)) { AllowDBNull = false });
            dataTable.Columns.Add(new DataColumn("DeviceId", typeof(string)) { AllowDBNull = false, MaxLength = DeviceIdMaxLength });
            dataTable.Columns.Add(new DataColumn("DeviceName", typeof(string)) { AllowDBNull = true, MaxLength = DeviceNameMaxLength });
            dataTable.Columns.Add(new DataColumn("McConnectionId", typeof(int)) { AllowDBNull = true });
            dataTable.Columns.Add(new DataColumn("McConnectionName", typeof(string)) { AllowDBNull = true, MaxLength = McConnectionNameMaxLength });
            dataTable.Columns.Add(new DataColumn("Status", typeof(int)) { AllowDBNull = false });
            dataTable.Columns.Add(new DataColumn("CaptureType", typeof(int)) { AllowDBNull = false });
            foreach (var entity in entities)
            {
                var row = dataTable.NewRow();
                row["ActivityId"] = ReplaceDbNulls(entity.ActivityId);
                row["DeviceId"] = ReplaceDbNulls(entity.DeviceId);
                row["DeviceName"] = ReplaceDbNulls(entity.DeviceName);
                row["McConnectionId"] = ReplaceDbNulls(entity.McConnectionId);
                row["McConnectionName"] = ReplaceDbNulls(entity.McConnectionName);
                row["Status"] = ReplaceDbNulls(entity.Status);
                row["CaptureType"] = ReplaceDbNulls(entity.CaptureType);
                dataTable.Rows.Add(row);
            }

            return dataTable;
        }
        private static object ReplaceDbNulls(object value)
        {
            if ((value is DateTime) && ((DateTime)value == DateTime.MinValue))
            {
                return DBNull.Value;
            }

            if (value == null)
            {
                return DBNull.Value;
            }

            return (value == (object)DBNull.Value) ? null : value;
        }

        private static OrdinalColumnMapping GetColumnMapping(SqlDataReader reader)
        {
            return new OrdinalColumnMapping
            {
                ActivityId = reader.GetOrdinal("ActivityId"),
                DeviceId = reader.GetOrdinal("DeviceId"),
                DeviceName = reader.GetOrdinal("DeviceName"),
                McConnectionId = reader.GetOrdinal("McConnectionId"),
                McConnectionName = reader.GetOrdinal("McConnectionName"),
                Status = reader.GetOrdinal("Status"),
                CaptureType = reader.GetOrdinal("CaptureType"),
            };
        }

        internal class OrdinalColumnMapping
        {
            public int ActivityId;
            public int DeviceId;
            public int DeviceName;
            public int McConnectionId;
            public int McConnectionName;
            public int Status;
            public int CaptureType;
        }

        /// <summary>
        /// A value indicating whether updating of records is allowed.
        /// </summary>
        public bool CanUpdate => true;

        /// <summary>
        /// A value indicating whether deletion of records is allowed.
        /// </summary>
        public bool CanDelete => true;

        /// <summary>
        /// Insert row in the database.
        /// </summary>
        /// <param name="value">An instance that provides the information to be inserted.</param>
        public void Insert(IActivityTypeData value)
        {
            this.Insert((DeviceCaptureActivityData)value);
        }

        /// <summary>
        /// Updates the value in the database.
        /// </summary>
        /// <param name="value">An instance that provides the information to be inserted.</param>
        /// <param name="excludedActivityDataColumns">A value specifying which columns in the database to skip.</param>
        public void Update(IActivityTypeData value, DeviceCaptureActivityDataColumns excludedActivityDataColumns)
        {
            this.Update((DeviceCaptureActivityData)value, excludedActivityDataColumns);
        }

        /// <summary>
        /// Updates the value in the database.
        /// </summary>
        /// <param name="value">An instance that provides the information to be inserted.</param>
        public void Update(IActivityTypeData value)
        {
            this.Update((DeviceCaptureActivityData)value, DeviceCaptureActivityDataColumns.ActivityId);
        }

        /// <summary>
        /// Return an activity type object.
        /// </summary>
        /// <param name="activityId">The primary key, used for selecting the row from the database.</param>
        /// <param name="forUpdate">Specifies whether the is for updating or just reading. </param>
        /// <returns>An activity type item instance for the primary key, or <see langword="null" /> if no entity was found. </returns>
        IActivityTypeData IActivityTypeDataProvider.Get(int? activityId, bool forUpdate)
        {
            return this.Get(activityId);
        }

        /// <summary>
        /// Gets multiple activity specific values.
        /// </summary>
        /// <param name="filter">The activity id's for the types to return.</param>
        /// <returns>Returns an collection with multiple objects</returns>
        ICollection<IActivityTypeData> IActivityTypeDataProvider.GetSpecific(params int[] filter)
        {
            var specificResult = this.GetSpecific(filter);
            ICollection<IActivityTypeData> result = null;
            if (specificResult != null)
            {
                result = new List<IActivityTypeData>(specificResult.Count);
                foreach (var device in specificResult)
                {
                    result.Add(device);
                }
            }
            
            return result;
        }
    }
}
