namespace Dratavo.HelpDesk.Service.Ticket.Database.Interface
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    
    /// <summary>
    /// DataProvider that maps data table dbo.TagGroup to entity TagGroupData. Automatically generated.
    /// </summary>
    [GeneratedCode("NG Code Generator", "1.0")]
    public sealed class TagGroupDataProvider : ITagGroupDataProvider
    {
        /// <summary>
        /// Connectionstring used when opening a new SqlConnection.
        /// </summary>
        private readonly string _connectionString;
        /// <summary>
        /// Constructor for TagGroupDataProvider.
        /// </summary>
        /// <param name="connectionString">Connectionstring to use when connecting to the database.</param>
        /// <exception cref="ArgumentNullException">Thrown when connectionString parameter is null</exception>
        public TagGroupDataProvider(string connectionString)
        {
            if (connectionString == null)
            {
                throw new ArgumentNullException("connectionString");
            }
            this._connectionString = connectionString;
        }
        /// <summary>
        /// Update a row in TagGroup. Only columns that should not be ignored will be updated with the values in value.
        /// </summary>
        /// <param name="value">Contains the new values when updating.</param>
        /// <param name="ignoreColumns">Columns that should be ignored when updating the data.</param>
        /// <exception cref="ArgumentNullException">Thrown when value is null.</exception>
        public void Update(TagGroupData value, TagGroupDataColumns ignoreColumns)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            using (SqlConnection connection = new SqlConnection(this._connectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "GEN_TagGroup_Update";
   					command.Parameters.Add(new SqlParameter("@TagGroupId", ReplaceDbNulls(value.TagGroupId)) { SqlDbType = SqlDbType.Int });
   					command.Parameters.Add(new SqlParameter("@Title", ReplaceDbNulls(value.Title)) { SqlDbType = SqlDbType.NVarChar });
					command.Parameters.Add(new SqlParameter("@TitleHasValue", (ignoreColumns & TagGroupDataColumns.Title) == TagGroupDataColumns.Title ? 0 : 1));
                    command.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Insert a new row in TagGroup.
        /// </summary>
        /// <param name="value">TagGroupData containing the data.</param>
        /// <exception cref="ArgumentNullException">Thrown when value is null.</exception>
        public void Insert(TagGroupData value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            using (SqlConnection connection = new SqlConnection(this._connectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_TagGroup_Insert]";
   					command.Parameters.Add(new SqlParameter("@Title", ReplaceDbNulls(value.Title)) { SqlDbType = SqlDbType.NVarChar });
					var tagGroupIdParameter = new SqlParameter("@TagGroupId", SqlDbType.Int) { Size = int.MaxValue };
                    tagGroupIdParameter.Direction = ParameterDirection.Output;
					command.Parameters.Add(tagGroupIdParameter);
                    command.ExecuteNonQuery();
 					value.TagGroupId = (int)ReplaceDbNulls(tagGroupIdParameter.Value);
                }
            }
        }
        /// <summary>
        /// Delete a row in TagGroup.
        /// </summary>
        /// <param name="tagGroupId">Value for column TagGroupId.</param>
        public void Delete(int? tagGroupId)
        {
            using (SqlConnection connection = new SqlConnection(this._connectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_TagGroup_Delete]";
   					command.Parameters.Add(new SqlParameter("@tagGroupId", ReplaceDbNulls(tagGroupId)));
                    command.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Retrieve all rows from table TagGroup
        /// </summary>
        /// <returns>ICollection with TagGroupData</returns>
        public System.Collections.Generic.ICollection<TagGroupData> GetAll()
        {
            using (SqlConnection connection = new SqlConnection(this._connectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_TagGroup_GetAll]";
                    List<TagGroupData> toReturn = new List<TagGroupData>();
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            toReturn.Add(ParseEntity(reader));
                        }
                    }
                    return toReturn;
                }
            }
        }
        /// <summary>
        /// Retrieve specific rows from table TagGroup
        /// </summary>
        /// <param name="filter">Filter to apply on the query.</param>
        /// <returns>ICollection with TagGroupData</returns>
        /// <exception cref="ArgumentNullException">Thrown when filter is null.</exception>

        public System.Collections.Generic.ICollection<TagGroupData> GetSpecific(params int[] filter)
        {
            if (filter == null) throw new ArgumentNullException("filter");
            var dataTable = new DataTable();
            dataTable.Columns.Add(new DataColumn("filter", typeof(int)) { AllowDBNull = false });
            foreach (var entity in filter.Distinct())
            {
                var dataRow = dataTable.NewRow();
                dataRow["filter"] = entity;
                dataTable.Rows.Add(dataRow);
            }
            using (SqlConnection connection = new SqlConnection(this._connectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_TagGroup_GetFiltered]";
   					command.Parameters.Add(new SqlParameter("@Filter", dataTable) { SqlDbType = SqlDbType.Structured });
                    List<TagGroupData> toReturn = new List<TagGroupData>();
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            toReturn.Add(ParseEntity(reader));
                        }
                    }
                    return toReturn;
                }
            }
        }
        private TagGroupData ParseEntity(System.Data.SqlClient.SqlDataReader reader)
        {
            return new TagGroupData()
                       {
                           TagGroupId = (int)reader.GetValue(reader.GetOrdinal("TagGroupId"))
                           , Title = (string)reader.GetValue(reader.GetOrdinal("Title"))
                       };
        }
        private DataTable Int32ListToDataTable(IEnumerable<int> identifiers)
        {
            var dataTable = new DataTable();
            dataTable.Columns.Add(new DataColumn("Id", typeof(int)) { AllowDBNull = false });
            foreach (var identifier in identifiers)
            {
                DataRow dataRow = dataTable.NewRow();
                dataRow["Id"] = identifier;
                dataTable.Rows.Add(dataRow);
            }
            return dataTable;
        }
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
        public TagGroupData GetByTitle(string title, bool? forUpdate)
        {
            using (SqlConnection connection = new SqlConnection(this._connectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_TagGroup_GetByTitle]";
   					command.Parameters.Add(new SqlParameter("@title", ReplaceDbNulls(title)) { SqlDbType = SqlDbType.NVarChar });

   					command.Parameters.Add(new SqlParameter("@forUpdate", ReplaceDbNulls(forUpdate)) { SqlDbType = SqlDbType.Bit });
                    using (var reader = command.ExecuteReader())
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

    }
}
