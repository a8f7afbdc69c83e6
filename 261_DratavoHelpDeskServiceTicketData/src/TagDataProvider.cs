namespace Dratavo.HelpDesk.Service.Ticket.Database.Interface
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    
    /// <summary>
    /// DataProvider that maps data table dbo.[Tag] to entity TagData. Automatically generated.
    /// </summary>
    [GeneratedCode("NG Code Generator", "1.0")]
    public sealed class TagDataProvider : ITagDataProvider
    {
        public TagData GetByTitle(string title, bool? forUpdate)
        {
            using (SqlConnection connection = new SqlConnection(this._connectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_Tag_GetByTitle]";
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

        /// <summary>
        /// Connectionstring used when opening a new SqlConnection.
        /// </summary>
        private readonly string _connectionString;
        /// <summary>
        /// Constructor for TagDataProvider.
        /// </summary>
        /// <param name="connectionString">Connectionstring to use when connecting to the database.</param>
        /// <exception cref="ArgumentNullException">Thrown when connectionString parameter is null</exception>
        public TagDataProvider(string connectionString)
        {
            if (connectionString == null)
            {
                throw new ArgumentNullException("connectionString");
            }
            this._connectionString = connectionString;
        }
        /// <summary>
        /// Update a row in [Tag]. Only columns that should not be ignored will be updated with the values in value.
        /// </summary>
        /// <param name="value">Contains the new values when updating.</param>
        /// <param name="ignoreColumns">Columns that should be ignored when updating the data.</param>
        /// <exception cref="ArgumentNullException">Thrown when value is null.</exception>
        public void Update(TagData value, TagDataColumns ignoreColumns)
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
                    command.CommandText = "GEN_Tag_Update";
   					command.Parameters.Add(new SqlParameter("@TagId", ReplaceDbNulls(value.TagId)) { SqlDbType = SqlDbType.Int });
   					command.Parameters.Add(new SqlParameter("@TagGroupId", ReplaceDbNulls(value.TagGroupId)) { SqlDbType = SqlDbType.Int });
					command.Parameters.Add(new SqlParameter("@TagGroupIdHasValue", (ignoreColumns & TagDataColumns.TagGroupId) == TagDataColumns.TagGroupId ? 0 : 1));
   					command.Parameters.Add(new SqlParameter("@Title", ReplaceDbNulls(value.Title)) { SqlDbType = SqlDbType.NVarChar });
					command.Parameters.Add(new SqlParameter("@TitleHasValue", (ignoreColumns & TagDataColumns.Title) == TagDataColumns.Title ? 0 : 1));
                    command.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Insert a new row in [Tag].
        /// </summary>
        /// <param name="value">TagData containing the data.</param>
        /// <exception cref="ArgumentNullException">Thrown when value is null.</exception>
        public void Insert(TagData value)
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
                    command.CommandText = "[dbo].[GEN_Tag_Insert]";
   					command.Parameters.Add(new SqlParameter("@TagGroupId", ReplaceDbNulls(value.TagGroupId)) { SqlDbType = SqlDbType.Int });
   					command.Parameters.Add(new SqlParameter("@Title", ReplaceDbNulls(value.Title)) { SqlDbType = SqlDbType.NVarChar });
					var tagIdParameter = new SqlParameter("@TagId", SqlDbType.Int) { Size = int.MaxValue };
                    tagIdParameter.Direction = ParameterDirection.Output;
					command.Parameters.Add(tagIdParameter);
                    command.ExecuteNonQuery();
 					value.TagId = (int)ReplaceDbNulls(tagIdParameter.Value);
                }
            }
        }
        /// <summary>
        /// Delete a row in [Tag].
        /// </summary>
        /// <param name="tagId">Value for column TagId.</param>
        public void Delete(int? tagId)
        {
            using (SqlConnection connection = new SqlConnection(this._connectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_Tag_Delete]";
   					command.Parameters.Add(new SqlParameter("@tagId", ReplaceDbNulls(tagId)));
                    command.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Retrieve all rows from table [Tag]
        /// </summary>
        /// <returns>ICollection with TagData</returns>
        public System.Collections.Generic.ICollection<TagData> GetAll()
        {
            using (SqlConnection connection = new SqlConnection(this._connectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_Tag_GetAll]";
                    List<TagData> toReturn = new List<TagData>();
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
        /// Retrieve specific rows from table [Tag]
        /// </summary>
        /// <param name="filter">Filter to apply on the query.</param>
        /// <returns>ICollection with TagData</returns>
        /// <exception cref="ArgumentNullException">Thrown when filter is null.</exception>

        public System.Collections.Generic.ICollection<TagData> GetSpecific(params int[] filter)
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
                    command.CommandText = "[dbo].[GEN_Tag_GetFiltered]";
   					command.Parameters.Add(new SqlParameter("@Filter", dataTable) { SqlDbType = SqlDbType.Structured });
                    List<TagData> toReturn = new List<TagData>();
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

        public System.Collections.Generic.ICollection<TagData> GetByFK_Tags_ToTagGroup(params int[] filter)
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
                    command.CommandText = "[dbo].[GEN_Tag_GetByFK_FK_Tags_ToTagGroup]";
   					command.Parameters.Add(new SqlParameter("@Filter", dataTable) { SqlDbType = SqlDbType.Structured });
                    List<TagData> toReturn = new List<TagData>();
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
        private TagData ParseEntity(System.Data.SqlClient.SqlDataReader reader)
        {
            TagData toReturn = new TagData();
            toReturn.TagId = (int)reader.GetValue(reader.GetOrdinal("TagId"));
            var TagGroupId = reader.GetValue(reader.GetOrdinal("TagGroupId"));
            if (TagGroupId != DBNull.Value)
            {
                 toReturn.TagGroupId = (int?) TagGroupId;
            }
            toReturn.Title = (string)reader.GetValue(reader.GetOrdinal("Title"));
            return toReturn;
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


    }
}
