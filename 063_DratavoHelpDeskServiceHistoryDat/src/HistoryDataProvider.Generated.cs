namespace Dratavo.HelpDesk.Service.History.Database.Interface
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;

    /// <summary>
    /// Defines the <see cref="HistoryDataProvider" />.
    /// </summary>
    [GeneratedCode("NG Code Generator", "1.0")]
    public sealed class HistoryDataProvider : IHistoryDataProvider
    {
        /// <summary>
        /// Defines the _connectionString.
        /// </summary>
        private readonly string _connectionString;

        /// <summary>
        /// Initializes a new instance of the <see cref="HistoryDataProvider"/> class.
        /// </summary>
        /// <param name="connectionString">The connectionString<see cref="string"/>.</param>
        public HistoryDataProvider(string connectionString)
        {
            if (connectionString == null)
            {
                throw new ArgumentNullException("connectionString");
            }

            _connectionString = connectionString;
        }

        /// <summary>
        /// The Update.
        /// </summary>
        /// <param name="value">The value<see cref="HistoryData"/>.</param>
        /// <param name="ignoreColumns">The ignoreColumns<see cref="HistoryDataColumns"/>.</param>
        public void Update(HistoryData value, HistoryDataColumns ignoreColumns)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            using (var open0 = new SqlConnection(_connectionString))
            {
                open0.Open();
                using (var command1 = open0.CreateCommand())
                {
                    command1.CommandType = CommandType.StoredProcedure;
                    command1.CommandText = "GEN_History_Update";
                    command1.Parameters.Add(new SqlParameter("@CreationDate", ReplaceDbNulls(value.CreationDate)) { SqlDbType = SqlDbType.DateTime2 });
                    command1.Parameters.Add(new SqlParameter(
                        "@CreationDateHasValue",
                        ((ignoreColumns & HistoryDataColumns.CreationDate) == HistoryDataColumns.CreationDate) ? 0 : 1));
                    command1.Parameters.Add(new SqlParameter("@Id", ReplaceDbNulls(value.Id)) { SqlDbType = SqlDbType.Int });
                    command1.Parameters.Add(new SqlParameter("@CreationUserId", ReplaceDbNulls(value.CreationUserId)) { SqlDbType = SqlDbType.Int });
                    command1.Parameters.Add(new SqlParameter(
                        "@CreationUserIdHasValue",
                        ((ignoreColumns & HistoryDataColumns.CreationUserId) == HistoryDataColumns.CreationUserId) ? 0 : 1));
                    command1.Parameters.Add(new SqlParameter("@ElementId", ReplaceDbNulls(value.ElementId)) { SqlDbType = SqlDbType.NVarChar });
                    command1.Parameters.Add(new SqlParameter(
                        "@ElementIdHasValue",
                        ((ignoreColumns & HistoryDataColumns.ElementId) == HistoryDataColumns.ElementId) ? 0 : 1));
                    command1.Parameters.Add(new SqlParameter("@ParentId", ReplaceDbNulls(value.ParentId)) { SqlDbType = SqlDbType.NVarChar });
                    command1.Parameters.Add(new SqlParameter(
                        "@ParentIdHasValue",
                        ((ignoreColumns & HistoryDataColumns.ParentId) == HistoryDataColumns.ParentId) ? 0 : 1));
                    command1.Parameters.Add(new SqlParameter("@ElementType", ReplaceDbNulls(value.ElementType)) { SqlDbType = SqlDbType.NVarChar });
                    command1.Parameters.Add(new SqlParameter(
                        "@ElementTypeHasValue",
                        ((ignoreColumns & HistoryDataColumns.ElementType) == HistoryDataColumns.ElementType) ? 0 : 1));
                    command1.Parameters.Add(new SqlParameter("@ElementAttribute", ReplaceDbNulls(value.ElementAttribute)) { SqlDbType = SqlDbType.NVarChar });
                    command1.Parameters.Add(new SqlParameter(
                        "@ElementAttributeHasValue",
                        ((ignoreColumns & HistoryDataColumns.ElementAttribute) == HistoryDataColumns.ElementAttribute) ? 0 : 1));
                    command1.Parameters.Add(new SqlParameter("@ElementSource", ReplaceDbNulls(value.ElementSource)) { SqlDbType = SqlDbType.NVarChar });
                    command1.Parameters.Add(new SqlParameter(
                        "@ElementSourceHasValue",
                        ((ignoreColumns & HistoryDataColumns.ElementSource) == HistoryDataColumns.ElementSource) ? 0 : 1));
                    command1.Parameters.Add(new SqlParameter("@Operation", ReplaceDbNulls(value.Operation)) { SqlDbType = SqlDbType.NVarChar });
                    command1.Parameters.Add(new SqlParameter(
                        "@OperationHasValue",
                        ((ignoreColumns & HistoryDataColumns.Operation) == HistoryDataColumns.Operation) ? 0 : 1));
                    command1.Parameters.Add(new SqlParameter("@NewValue", ReplaceDbNulls(value.NewValue)) { SqlDbType = SqlDbType.NVarChar });
                    command1.Parameters.Add(new SqlParameter(
                        "@NewValueHasValue",
                        ((ignoreColumns & HistoryDataColumns.NewValue) == HistoryDataColumns.NewValue) ? 0 : 1));
                    command1.Parameters.Add(new SqlParameter("@OldValue", ReplaceDbNulls(value.OldValue)) { SqlDbType = SqlDbType.NVarChar });
                    command1.Parameters.Add(new SqlParameter(
                        "@OldValueHasValue",
                        ((ignoreColumns & HistoryDataColumns.OldValue) == HistoryDataColumns.OldValue) ? 0 : 1));
                    command1.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// The Insert.
        /// </summary>
        /// <param name="value">The value<see cref="HistoryData"/>.</param>
        public void Insert(HistoryData value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            using (var open0 = new SqlConnection(_connectionString))
            {
                open0.Open();
                using (var command1 = open0.CreateCommand())
                {
                    command1.CommandType = CommandType.StoredProcedure;
                    command1.CommandText = "[dbo].[GEN_History_Insert]";
                    command1.Parameters.Add(new SqlParameter("@CreationDate", ReplaceDbNulls(value.CreationDate)) { SqlDbType = SqlDbType.DateTime2 });
                    command1.Parameters.Add(new SqlParameter("@CreationUserId", ReplaceDbNulls(value.CreationUserId)) { SqlDbType = SqlDbType.Int });
                    command1.Parameters.Add(new SqlParameter("@ElementId", ReplaceDbNulls(value.ElementId)) { SqlDbType = SqlDbType.NVarChar });
                    command1.Parameters.Add(new SqlParameter("@ParentId", ReplaceDbNulls(value.ParentId)) { SqlDbType = SqlDbType.NVarChar });
                    command1.Parameters.Add(new SqlParameter("@ElementType", ReplaceDbNulls(value.ElementType)) { SqlDbType = SqlDbType.NVarChar });
                    command1.Parameters.Add(new SqlParameter("@ElementAttribute", ReplaceDbNulls(value.ElementAttribute)) { SqlDbType = SqlDbType.NVarChar });
                    command1.Parameters.Add(new SqlParameter("@ElementSource", ReplaceDbNulls(value.ElementSource)) { SqlDbType = SqlDbType.NVarChar });
                    command1.Parameters.Add(new SqlParameter("@Operation", ReplaceDbNulls(value.Operation)) { SqlDbType = SqlDbType.NVarChar });
                    command1.Parameters.Add(new SqlParameter("@NewValue", ReplaceDbNulls(value.NewValue)) { SqlDbType = SqlDbType.NVarChar });
                    command1.Parameters.Add(new SqlParameter("@OldValue", ReplaceDbNulls(value.OldValue)) { SqlDbType = SqlDbType.NVarChar });
                    var idParam1 = new SqlParameter("@Id", SqlDbType.Int)
                        {
                            Size = Int32.MaxValue,
                            Direction = ParameterDirection.Output,
                        };
                    command1.Parameters.Add(idParam1);
                    command1.ExecuteNonQuery();
                    value.Id = (int)ReplaceDbNulls(idParam1.Value);
                }
            }
        }

        /// <summary>
        /// The GetAll.
        /// </summary>
        /// <returns>The <see cref="ICollection{HistoryData}"/>.</returns>
        public ICollection<HistoryData> GetAll()
        {
            using (var open0 = new SqlConnection(_connectionString))
            {
                open0.Open();
                using (var command1 = open0.CreateCommand())
                {
                    command1.CommandType = CommandType.StoredProcedure;
                    command1.CommandText = "[dbo].[GEN_History_GetAll]";
                    var result1 = new List<HistoryData>();
                    using (var reader2 = command1.ExecuteReader())
                    {
                        while (reader2.Read())
                        {
                            result1.Add(this.ParseEntity(reader2));
                        }
                    }

                    return result1;
                }
            }
        }

        /// <summary>
        /// The Get.
        /// </summary>
        /// <param name="id">The id<see cref="int?"/>.</param>
        /// <returns>The <see cref="HistoryData"/>.</returns>
        public HistoryData Get(int? id)
        {
            using (var open0 = new SqlConnection(_connectionString))
            {
                open0.Open();
                using (var command1 = open0.CreateCommand())
                {
                    command1.CommandType = CommandType.StoredProcedure;
                    command1.CommandText = "[dbo].[GEN_History_Get]";
                    command1.Parameters.Add(new SqlParameter("@id", ReplaceDbNulls(id)));
                    using (var reader2 = command1.ExecuteReader())
                    {
                        if (reader2.Read())
                        {
                            return this.ParseEntity(reader2);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The GetSpecific.
        /// </summary>
        /// <param name="filter">The filter<see cref="int[]"/>.</param>
        /// <returns>The <see cref="ICollection{HistoryData}"/>.</returns>
        public ICollection<HistoryData> GetSpecific(params int[] filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException("filter");
            }

            var filterTable0 = new DataTable();
            filterTable0.Columns.Add(new DataColumn("filter", typeof(int)) { AllowDBNull = false });
            foreach (var entity0 in filter.Distinct())
            {
                var row1 = filterTable0.NewRow();
                row1["filter"] = entity0;
                filterTable0.Rows.Add(row1);
            }

            using (var open0 = new SqlConnection(_connectionString))
            {
                open0.Open();
                using (var command1 = open0.CreateCommand())
                {
                    command1.CommandType = CommandType.StoredProcedure;
                    command1.CommandText = "[dbo].[GEN_History_GetFiltered]";
                    command1.Parameters.Add(new SqlParameter("@Filter", filterTable0) { SqlDbType = SqlDbType.Structured });
                    var result1 = new List<HistoryData>();
                    using (var reader2 = command1.ExecuteReader())
                    {
                        while (reader2.Read())
                        {
                            result1.Add(this.ParseEntity(reader2));
                        }
                    }

                    return result1;
                }
            }
        }

        /// <summary>
        /// The Update.
        /// </summary>
        /// <param name="entities">The entities<see cref="IEnumerable{HistoryData}"/>.</param>
        public void Update(IEnumerable<HistoryData> entities)
        {
            if (entities == null)
            {
                throw new ArgumentNullException("entities");
            }

            var historyDataTable0 = this.HistoryDataListToDataTable(entities);
            using (var open0 = new SqlConnection(_connectionString))
            {
                open0.Open();
                using (var command1 = open0.CreateCommand())
                {
                    command1.CommandType = CommandType.StoredProcedure;
                    command1.CommandText = "[dbo].[GEN_History_BulkModify]";
                    command1.Parameters.Add(new SqlParameter("@Records", historyDataTable0) { SqlDbType = SqlDbType.Structured });
                    command1.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// The ParseEntity.
        /// </summary>
        /// <param name="reader">The reader<see cref="SqlDataReader"/>.</param>
        /// <returns>The <see cref="HistoryData"/>.</returns>
        private HistoryData ParseEntity(SqlDataReader reader)
        {
            var instance0 = new HistoryData();
            instance0.CreationDate = DateTime.SpecifyKind((DateTime)reader.GetValue(reader.GetOrdinal("CreationDate")), DateTimeKind.Utc);
            instance0.Id = (int)reader.GetValue(reader.GetOrdinal("Id"));
            instance0.CreationUserId = (int)reader.GetValue(reader.GetOrdinal("CreationUserId"));
            instance0.ElementId = (string)reader.GetValue(reader.GetOrdinal("ElementId"));
            var valueCheck0 = reader.GetValue(reader.GetOrdinal("ParentId"));
            if (!ReferenceEquals(valueCheck0, DBNull.Value))
            {
                instance0.ParentId = (string)valueCheck0;
            }

            valueCheck0 = reader.GetValue(reader.GetOrdinal("ElementType"));
            if (!ReferenceEquals(valueCheck0, DBNull.Value))
            {
                instance0.ElementType = (string)valueCheck0;
            }

            valueCheck0 = reader.GetValue(reader.GetOrdinal("ElementAttribute"));
            if (!ReferenceEquals(valueCheck0, DBNull.Value))
            {
                instance0.ElementAttribute = (string)valueCheck0;
            }

            valueCheck0 = reader.GetValue(reader.GetOrdinal("ElementSource"));
            if (!ReferenceEquals(valueCheck0, DBNull.Value))
            {
                instance0.ElementSource = (string)valueCheck0;
            }

            instance0.Operation = (string)reader.GetValue(reader.GetOrdinal("Operation"));
            valueCheck0 = reader.GetValue(reader.GetOrdinal("NewValue"));
            if (!ReferenceEquals(valueCheck0, DBNull.Value))
            {
                instance0.NewValue = (string)valueCheck0;
            }

            valueCheck0 = reader.GetValue(reader.GetOrdinal("OldValue"));
            if (!ReferenceEquals(valueCheck0, DBNull.Value))
            {
                instance0.OldValue = (string)valueCheck0;
            }

            return instance0;
        }

        /// <summary>
        /// The Int32ListToDataTable.
        /// </summary>
        /// <param name="identifiers">The identifiers<see cref="IEnumerable{int}"/>.</param>
        /// <returns>The <see cref="DataTable"/>.</returns>
        private DataTable Int32ListToDataTable(IEnumerable<int> identifiers)
        {
            var table0 = new DataTable();
            table0.Columns.Add(new DataColumn("Id", typeof(int)) { AllowDBNull = false });
            foreach (var entity0 in identifiers)
            {
                var row1 = table0.NewRow();
                row1["Id"] = entity0;
                table0.Rows.Add(row1);
            }

            return table0;
        }

        /// <summary>
        /// The HistoryDataListToDataTable.
        /// </summary>
        /// <param name="entities">The entities<see cref="IEnumerable{HistoryData}"/>.</param>
        /// <returns>The <see cref="DataTable"/>.</returns>
        private DataTable HistoryDataListToDataTable(IEnumerable<HistoryData> entities)
        {
            var table0 = new DataTable();
            table0.Columns.Add(new DataColumn("CreationDate", typeof(DateTime)) { AllowDBNull = false });
            table0.Columns.Add(new DataColumn("Id", typeof(int)) { AllowDBNull = false });
            table0.Columns.Add(new DataColumn("CreationUserId", typeof(int)) { AllowDBNull = false });
            table0.Columns.Add(new DataColumn("ElementId", typeof(string)) { AllowDBNull = false });
            table0.Columns.Add(new DataColumn("ParentId", typeof(string)) { AllowDBNull = true });
            table0.Columns.Add(new DataColumn("ElementType", typeof(string)) { AllowDBNull = true });
            table0.Columns.Add(new DataColumn("ElementAttribute", typeof(string)) { AllowDBNull = true });
            table0.Columns.Add(new DataColumn("ElementSource", typeof(string)) { AllowDBNull = true });
            table0.Columns.Add(new DataColumn("Operation", typeof(string)) { AllowDBNull = false });
            table0.Columns.Add(new DataColumn("NewValue", typeof(string)) { AllowDBNull = true });
            table0.Columns.Add(new DataColumn("OldValue", typeof(string)) { AllowDBNull = true });
            foreach (var entity0 in entities)
            {
                var row1 = table0.NewRow();
                row1["CreationDate"] = ReplaceDbNulls(entity0.CreationDate);
                row1["Id"] = ReplaceDbNulls(entity0.Id);
                row1["CreationUserId"] = ReplaceDbNulls(entity0.CreationUserId);
                row1["ElementId"] = ReplaceDbNulls(entity0.ElementId);
                row1["ParentId"] = ReplaceDbNulls(entity0.ParentId);
                row1["ElementType"] = ReplaceDbNulls(entity0.ElementType);
                row1["ElementAttribute"] = ReplaceDbNulls(entity0.ElementAttribute);
                row1["ElementSource"] = ReplaceDbNulls(entity0.ElementSource);
                row1["Operation"] = ReplaceDbNulls(entity0.Operation);
                row1["NewValue"] = ReplaceDbNulls(entity0.NewValue);
                row1["OldValue"] = ReplaceDbNulls(entity0.OldValue);
                table0.Rows.Add(row1);
            }

            return table0;
        }

        /// <summary>
        /// The ReplaceDbNulls.
        /// </summary>
        /// <param name="value">The value<see cref="object"/>.</param>
        /// <returns>The <see cref="object"/>.</returns>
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

            if (ReferenceEquals(value, DBNull.Value))
            {
                return null;
            }

            return value;
        }
    }
}
