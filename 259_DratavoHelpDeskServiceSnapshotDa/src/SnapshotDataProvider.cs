using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Dratavo.HelpDesk.Service.Snapshot.Database.Interface
{
    [GeneratedCode("NG Code Generator", "1.0")]
    public sealed class SnapshotDataProvider: ISnapshotDataProvider
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the 'DRATAVO.HelpDesk.Service.Snapshot.Database.Interface.SnapshotDataProvider' class.
        /// </summary>
        /// <param name="connectionString">The connection string to databse that will be used for commands.</param>
        public SnapshotDataProvider(string connectionString)
        {
            if (connectionString == null)
            {
                throw new ArgumentNullException("connectionString");
            }
            _connectionString = connectionString;
        }

        /// <summary>
        /// Connection string to databse that will be used for commands.
        /// </summary>
        private readonly string _connectionString;

        #endregion

        #region Custom code

        public IDictionary<string, string> GetData(params int[] filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException("filter");
            }

            var tempTablefilter = new DataTable();
            tempTablefilter.Columns.Add(new DataColumn("filter", typeof(int)) { AllowDBNull = false });

            foreach (var entry in filter.Distinct())
            {
                var newRow = tempTablefilter.NewRow();
                newRow["filter"] = entry;
                tempTablefilter.Rows.Add(newRow);
            }

            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_TicketTag_GetByFK_FK_TicketTag_ToTicket]";
                    command.Parameters.Add(new SqlParameter("@Filter", tempTablefilter) { SqlDbType = SqlDbType.Structured });

                    var results = new Dictionary<string, string>();
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var entity = ParseEntity(reader);
                            results.Add(entity.Key, entity.Value);
                        }
                    }

                    return results;
                }
            }
        }


        private KeyValuePair<string, string> ParseEntity(SqlDataReader reader)
        {
            return new KeyValuePair<string, string>((string)reader.GetValue(reader.GetOrdinal("Data")), (string)reader.GetValue(reader.GetOrdinal("TagId")));
        }
        #endregion

        #region GetAll

        /// <summary>
        /// Returns all SnapshotData object from the database.
        /// </summary>
        /// <returns>All SnapshotData object from the database.</returns>
        public ICollection<SnapshotData> GetAll()
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_Snapshot_GetAll]";

                    var entities = new List<SnapshotData>();
                    using (var reader = command.ExecuteReader())
                    {
                        var mapping = GetColumnMapping(reader);

                        while (reader.Read())
                        {
                            entities.Add(ParseEntity(reader, mapping));
                        }
                    }
                    return entities;
                }
            }
        }
        #endregion

        #region Get

        /// <summary>
        /// Returns a SnapshotData for the specified .
        /// </summary>
        /// <returns>A SnapshotData for the specified .</returns>
        public SnapshotData Get(int? snapshotId)
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_Snapshot_Get]";
                    command.Parameters.Add(new SqlParameter("@snapshotId", ReplaceDbNulls(snapshotId)));

                    using (var reader = command.ExecuteReader())
                    {
                        var mapping = GetColumnMapping(reader);

                        if (reader.Read())
                        {
                            return ParseEntity(reader, mapping);
                        }
                    }
                }
            }

            return null;
        }
        #endregion

        #region GetByDeviceId

        /// <summary>
        /// Returns all SnapshotData object from the database based on a index.
        /// </summary>
        /// <returns>All SnapshotData object from the database.</returns>
        public ICollection<SnapshotData> GetByDeviceId(string deviceId)
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_Snapshot_GetByIndex_DeviceId]";
                    command.Parameters.Add(new SqlParameter("@deviceId", ReplaceDbNulls(deviceId)));

                    var entities = new List<SnapshotData>();
                    using (var reader = command.ExecuteReader())
                    {
                        var mapping = GetColumnMapping(reader);

                        while (reader.Read())
                        {
                            entities.Add(ParseEntity(reader, mapping));
                        }
                    }
                    return entities;
                }
            }
        }
        #endregion

        #region FindByDeviceId

        /// <summary>
        /// Returns all SnapshotData object identifiers from the database based on a index.
        /// </summary>
        /// <returns>All SnapshotData object identifiers from the database.</returns>
        public ICollection<int> FindByDeviceId(string deviceId)
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_Snapshot_FindBy_DeviceId]";
                    command.Parameters.Add(new SqlParameter("@deviceId", ReplaceDbNulls(deviceId)));

                    var entries = new List<int>();
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            entries.Add(reader.GetInt32(0));
                        }
                    }

                    return entries;
                }
            }
        }
        #endregion

        #region Insert

        /// <summary>
        /// Inserts the specified SnapshotData into the database.
        /// </summary>
        /// <param name="value">The SnapshotData to insert.</param>
        public void Insert(SnapshotData value)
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
                    command.CommandText = "[dbo].[GEN_Snapshot_Insert]";
                    command.Parameters.Add(new SqlParameter("@DeviceId", ReplaceDbNulls(value.DeviceId)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@Kind", ReplaceDbNulls(value.Kind)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@Family", ReplaceDbNulls(value.Family)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@McDeviceId", ReplaceDbNulls(value.McDeviceId)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@McConnectionId", ReplaceDbNulls(value.McConnectionId)) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@SnapshotDate", ReplaceDbNulls(value.SnapshotDate)) { SqlDbType = SqlDbType.DateTime2 });
                    command.Parameters.Add(new SqlParameter("@IsSaved", ReplaceDbNulls(value.IsSaved)) { SqlDbType = SqlDbType.Bit });

                    var mapping = new SqlParameter("@SnapshotId", SqlDbType.Int) { Size = Int32.MaxValue, Direction = ParameterDirection.Output };
                    command.Parameters.Add(mapping);
                    command.ExecuteNonQuery();

                    value.SnapshotId = (int)ReplaceDbNulls(mapping.Value);
                }
            }
        }
        #endregion

        #region Update

        /// <summary>
        /// Updates the specified SnapshotData within the database. The ignoreColumns parameter specifies non-key columns that should be ignored on update.
        /// </summary>
        /// <param name="value">The SnapshotData to update.</param>
        /// <param name="ignoreColumns">Non-key columns to ignore on update.</param>
        public void Update(SnapshotData value, SnapshotDataColumns ignoreColumns)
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
                    command.CommandText = "GEN_Snapshot_Update";
                    command.Parameters.Add(new SqlParameter("@SnapshotId", ReplaceDbNulls(value.SnapshotId)) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@DeviceId", ReplaceDbNulls(value.DeviceId)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@DeviceIdHasValue", (ignoreColumns & SnapshotDataColumns.DeviceId) == SnapshotDataColumns.DeviceId ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@Kind", ReplaceDbNulls(value.Kind)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@KindHasValue", (ignoreColumns & SnapshotDataColumns.Kind) == SnapshotDataColumns.Kind ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@Family", ReplaceDbNulls(value.Family)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@FamilyHasValue", (ignoreColumns & SnapshotDataColumns.Family) == SnapshotDataColumns.Family ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@McDeviceId", ReplaceDbNulls(value.McDeviceId)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@McDeviceIdHasValue", (ignoreColumns & SnapshotDataColumns.McDeviceId) == SnapshotDataColumns.McDeviceId ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@McConnectionId", ReplaceDbNulls(value.McConnectionId)) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@McConnectionIdHasValue", (ignoreColumns & SnapshotDataColumns.McConnectionId) == SnapshotDataColumns.McConnectionId ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@SnapshotDate", ReplaceDbNulls(value.SnapshotDate)) { SqlDbType = SqlDbType.DateTime2 });
                    command.Parameters.Add(new SqlParameter("@SnapshotDateHasValue", (ignoreColumns & SnapshotDataColumns.SnapshotDate) == SnapshotDataColumns.SnapshotDate ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@IsSaved", ReplaceDbNulls(value.IsSaved)) { SqlDbType = SqlDbType.Bit });
                    command.Parameters.Add(new SqlParameter("@IsSavedHasValue", (ignoreColumns & SnapshotDataColumns.IsSaved) == SnapshotDataColumns.IsSaved ? 0 : 1));
                    command.ExecuteNonQuery();
                }
            }
        }
        #endregion

        #region Delete

        /// <summary>
        /// Deletes a SnapshotData from the database.
        /// </summary>
        public void Delete(int? snapshotId)
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_Snapshot_Delete]";
                    command.Parameters.Add(new SqlParameter("@snapshotId", ReplaceDbNulls(snapshotId)));
                    command.ExecuteNonQuery();
                }
            }
        }
        #endregion

        #region ParseEntity

        /// <summary>
        /// Parses the current SqlDataReader record as a SnapshotData object.
        /// </summary>
        /// <returns>SnapshotData object.</returns>
        private SnapshotData ParseEntity(SqlDataReader reader, OrdinalColumnMapping mapping)
        {
            var entity = new SnapshotData();

            entity.SnapshotId = (int)reader.GetValue(mapping.SnapshotId);

            entity.DeviceId = (string)reader.GetValue(mapping.DeviceId);

            object value = reader.GetValue(mapping.Kind);
            if (value != DBNull.Value)
            {
                entity.Kind = (string)value;
            }

            value = reader.GetValue(mapping.Family);
            if (value != DBNull.Value)
            {
                entity.Family = (string)value;
            }

            value = reader.GetValue(mapping.McDeviceId);
            if (value != DBNull.Value)
            {
                entity.McDeviceId = (string)value;
            }

            value = reader.GetValue(mapping.McConnectionId);
            if (value != DBNull.Value)
            {
                entity.McConnectionId = (int?)value;
            }

            value = reader.GetValue(mapping.SnapshotDate);
            if (value != DBNull.Value)
            {
                entity.SnapshotDate = DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc);
            }

            value = reader.GetValue(mapping.IsSaved);
            if (value != DBNull.Value)
            {
                entity.IsSaved = (bool?)value;
            }

            return entity;
        }

        /// <summary>
        /// Converts an IEnumerable{int} to a DataTable containing all the keys.
        /// </summary>
        /// <param name="identifiers">The collection that holds all the keys.</param>
        /// <returns>A DataTable containing the IDs.</returns>
        private DataTable Int32ListToDataTable(IEnumerable<int> identifiers)
        {
            var result = new DataTable();
            result.Columns.Add(new DataColumn("Id", typeof(int)) { AllowDBNull = false });

            foreach (var identifier in identifiers)
            {
                var newRow = result.NewRow();
                newRow["Id"] = identifier;
                result.Rows.Add(newRow);
            }

            return result;
        }

        /// <summary>
        /// Replaces each null value and DateTime.MinValue with DBNull.Value.
        /// If the value is DBNull.Value, null is returned.
        /// </summary>
        /// <param name="value">The value that will be tested.</param>
        /// <returns>The provided value.</returns>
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

        internal class OrdinalColumnMapping
        {
            public int SnapshotId;
            public int DeviceId;
            public int Kind;
            public int Family;
            public int McDeviceId;
            public int McConnectionId;
            public int SnapshotDate;
            public int IsSaved;
        }

        private static OrdinalColumnMapping GetColumnMapping(SqlDataReader reader)
        {
            var mapping = new OrdinalColumnMapping();
            mapping.SnapshotId = reader.GetOrdinal("SnapshotId");
            mapping.DeviceId = reader.GetOrdinal("DeviceId");
            mapping.Kind = reader.GetOrdinal("Kind");
            mapping.Family = reader.GetOrdinal("Family");
            mapping.McDeviceId = reader.GetOrdinal("McDeviceId");
            mapping.McConnectionId = reader.GetOrdinal("McConnectionId");
            mapping.SnapshotDate = reader.GetOrdinal("SnapshotDate");
            mapping.IsSaved = reader.GetOrdinal("IsSaved");
            return mapping;
        }
        #endregion
    }
}
