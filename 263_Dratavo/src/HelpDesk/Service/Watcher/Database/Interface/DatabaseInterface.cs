namespace Dratavo.HelpDesk.Service.Watcher.Database.Interface
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;

    #pragma warning disable 1591

    /// <summary>
    /// Object representing schema of <see cref="WatcherData"/>.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NG Code Generator", "1.0")]
    public class WatcherData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WatcherData"/> class.
        /// </summary>
        public WatcherData()
        {    
        }

        /// <summary>
        /// Gets or sets the WatcherId.
        /// </summary>
        /// <returns>The WatcherId <see cref="int"/>.</returns>
        public int WatcherId 
        { 
            get; 
            set; 
        }
        
        /// <summary>
        /// Gets or sets the UserInfoId.
        /// </summary>
        /// <returns>The UserInfoId <see cref="int"/>.</returns>
        public int UserInfoId 
        { 
            get; 
            set; 
        }
        
        /// <summary>
        /// Gets or sets the ElementId.
        /// </summary>
        /// <returns>The ElementId <see cref="string"/>.</returns>
        public string ElementId 
        { 
            get; 
            set; 
        }
        
        /// <summary>
        /// Gets or sets the ElementType.
        /// </summary>
        /// <returns>The ElementType <see cref="string"/>.</returns>
        public string ElementType 
        { 
            get; 
            set; 
        }
    }
    
    /// <summary>
    /// Default implementation of database layer for entity <see cref="WatcherData"/>
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NG Code Generator", "1.0")]
    public sealed class WatcherDataProvider: IWatcherDataProvider
    {
        /// <summary>
        /// Connection string to access database server.
        /// </summary>
        private readonly string _connectionString;

        /// <summary>
        /// Initializes a new instance of the <see cref="WatcherDataProvider"/> class.
        /// </summary>
        /// <param name="connectionString">Connection string to access database server.</param>
        public WatcherDataProvider(string connectionString)
        {
            if (connectionString == null)
            {
                throw new ArgumentNullException("connectionString");
            }

            _connectionString = connectionString;
        }

        /// <summary>
        /// Updates existing entity in the database with new properties, ignoring optional fields provided in ignoreColumns.
        /// </summary>
        /// <param name="value"><see cref="WatcherData"/> to update.</param>
        /// <param name="ignoreColumns">List of columns to ignore in update action.</param>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("NG Code Generator", "1.0")]
        public void Update(WatcherData value, WatcherDataColumns ignoreColumns)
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
                    command.CommandText = "GEN_Watcher_Update";

                    command.Parameters.Add(new SqlParameter("@WatcherId", ReplaceDbNulls(value.WatcherId)) { SqlDbType = SqlDbType.Int, });
                    command.Parameters.Add(new SqlParameter("@UserInfoId", ReplaceDbNulls(value.UserInfoId)) { SqlDbType = SqlDbType.Int, });
                    command.Parameters.Add(new SqlParameter("@UserInfoIdHasValue", (ignoreColumns & WatcherDataColumns.UserInfoId) == WatcherDataColumns.UserInfoId ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@ElementId", ReplaceDbNulls(value.ElementId)) { SqlDbType = SqlDbType.NVarChar, });
                    command.Parameters.Add(new SqlParameter("@ElementIdHasValue", (ignoreColumns & WatcherDataColumns.ElementId) == WatcherDataColumns.ElementId ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@ElementType", ReplaceDbNulls(value.ElementType)) { SqlDbType = SqlDbType.NVarChar, });
                    command.Parameters.Add(new SqlParameter("@ElementTypeHasValue", (ignoreColumns & WatcherDataColumns.ElementType) == WatcherDataColumns.ElementType ? 0 : 1));
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Inserts the provided entity into the database.
        /// </summary>
        /// <param name="value"><see cref="WatcherData"/> To be inserted into the database.</param>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("NG Code Generator", "1.0")]
        public void Insert(WatcherData value)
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
                    command.CommandText = "[dbo].[GEN_Watcher_Insert]";

                    command.Parameters.Add(new SqlParameter("@UserInfoId", ReplaceDbNulls(value.UserInfoId)) { SqlDbType = SqlDbType.Int, });
                    command.Parameters.Add(new SqlParameter("@ElementId", ReplaceDbNulls(value.ElementId)) { SqlDbType = SqlDbType.NVarChar, });
                    command.Parameters.Add(new SqlParameter("@ElementType", ReplaceDbNulls(value.ElementType)) { SqlDbType = SqlDbType.NVarChar, });
                    SqlParameter watcherId = new SqlParameter("@WatcherId", SqlDbType.Int) { Size = int.MaxValue };
                    watcherId.Direction = ParameterDirection.Output;
                    command.Parameters.Add(watcherId);
                    command.ExecuteNonQuery();
                    
                    value.WatcherId = (int)ReplaceDbNulls(watcherId.Value);
                }
            }
        }

        /// <summary>
        /// Deletes the specified entity from the database.
        /// </summary>
        /// <param name="watcherId">Identifier of the <see cref="WatcherData"/> to be deleted from the database.</param>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("NG Code Generator", "1.0")]
        public void Delete(int? watcherId)
        {
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_Watcher_Delete]";

                    command.Parameters.Add(new SqlParameter("@watcherId", ReplaceDbNulls(watcherId)));
                    command.ExecuteNonQuery();
                }
            }
        }
        
        /// <summary>
        /// Gets all entities from the database.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("NG Code Generator", "1.0")]
        public ICollection<WatcherData> GetAll()
        {
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_Watcher_GetAll]";

                    List<WatcherData> entities = new List<WatcherData>();
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            entities.Add(ParseEntity(reader));
                        }
                    }

                    return entities;
                }
            }
        }

        /// <summary>
        /// Gets the provided entity from the database.
        /// </summary>
        /// <param name="watcherId">Identifier of the <see cref="WatcherData"/> to be retrieved from the database.</param>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("NG Code Generator", "1.0")]
        public WatcherData Get(int? watcherId)
        {
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_Watcher_Get]";

                    command.Parameters.Add(new SqlParameter("@watcherId", ReplaceDbNulls(watcherId)));
                    using (SqlDataReader reader = command.ExecuteReader())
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
        /// Gets list of specific entity types from the database.
        /// </summary>
        /// <param name="filter">List of specific ids to retrieve.</param>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("NG Code Generator", "1.0")]
        public ICollection<WatcherData> GetSpecific(params int[] filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException("filter");
            }

            DataTable filterDataTable = new DataTable();
            filterDataTable.Columns.Add(new DataColumn("filter", typeof(int)) { AllowDBNull = false });
            foreach (int value in filter.Distinct())
            {
                DataRow dataRow = filterDataTable.NewRow();
                dataRow["filter"] = value;
                filterDataTable.Rows.Add(dataRow);
            }

            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_Watcher_GetFiltered]";

                    command.Parameters.Add(new SqlParameter("@Filter", filterDataTable) { SqlDbType = SqlDbType.Structured, });
                    List<WatcherData> entities = new List<WatcherData>();
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            entities.Add(ParseEntity(reader));
                        }
                    }

                    return entities;
                }
            }
        }

        /// <summary>
        /// Gets list of entities based on values of their indices.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("NG Code Generator", "1.0")]
        public ICollection<WatcherData> GetByElementIdElementType(string elementId, string elementType)
        {
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_Watcher_GetByIndex_ElementIdElementType]";

                    command.Parameters.Add(new SqlParameter("@elementId", ReplaceDbNulls(elementId)));
                    command.Parameters.Add(new SqlParameter("@elementType", ReplaceDbNulls(elementType)));
                    List<WatcherData> entities = new List<WatcherData>();
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            entities.Add(ParseEntity(reader));
                        }
                    }

                    return entities;
                }
            }
        }

        /// <summary>
        /// Gets list of entities based on values of their indices.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("NG Code Generator", "1.0")]
        public ICollection<WatcherData> GetByUserInfoId(int? userInfoId)
        {
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_Watcher_GetByIndex_UserInfoId]";

                    command.Parameters.Add(new SqlParameter("@userInfoId", ReplaceDbNulls(userInfoId)));
                    List<WatcherData> entities = new List<WatcherData>();
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            entities.Add(ParseEntity(reader));
                        }
                    }

                    return entities;
                }
            }
        }

        /// <summary>
        /// Gets list of entities based on values of their indices.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("NG Code Generator", "1.0")]
        public ICollection<WatcherData> GetByUserInfoIdElementIdElementType(int? userInfoId, string elementId, string elementType)
        {
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_Watcher_GetByIndex_UserInfoIdElementIdElementType]";

                    command.Parameters.Add(new SqlParameter("@userInfoId", ReplaceDbNulls(userInfoId)));
                    command.Parameters.Add(new SqlParameter("@elementId", ReplaceDbNulls(elementId)));
                    command.Parameters.Add(new SqlParameter("@elementType", ReplaceDbNulls(elementType)));
                    List<WatcherData> entities = new List<WatcherData>();
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            entities.Add(ParseEntity(reader));
                        }
                    }

                    return entities;
                }
            }
        }

        /// <summary>
        /// Updates existing list of entities in the database with new properties.
        /// </summary>
        /// <param name="entities">List of <see cref="WatcherData"/> to update.</param>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("NG Code Generator", "1.0")]
        public void Update(IEnumerable<WatcherData> entities)
        {
            if (entities == null)
            {
                throw new ArgumentNullException("entities");
            }

            DataTable entitiesParameter = WatcherDataListToDataTable(entities);

            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_Watcher_BulkModify]";

                    command.Parameters.Add(new SqlParameter("@Records", entitiesParameter) { SqlDbType = SqlDbType.Structured, });
                    command.ExecuteNonQuery();
                }
            }
        }
        
        /// <summary>
        /// Parses SqlDataReader into collection of <see cref="WatcherData"/> objects.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("NG Code Generator", "1.0")]
        private WatcherData ParseEntity(SqlDataReader reader)
        {
            WatcherData entity = new WatcherData();
            entity.WatcherId = (int)reader.GetValue(reader.GetOrdinal("WatcherId"));
            entity.UserInfoId = (int)reader.GetValue(reader.GetOrdinal("UserInfoId"));
            entity.ElementId = (string)reader.GetValue(reader.GetOrdinal("ElementId"));
            object valueElementType = reader.GetValue(reader.GetOrdinal("ElementType"));
            if (valueElementType != DBNull.Value)
            {
                entity.ElementType = (string)valueElementType;
            }

            return entity;
        }
        
        /// <summary>
        /// Constructs DataTable based on list of int objects.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("NG Code Generator", "1.0")]
        private DataTable Int32ListToDataTable(IEnumerable<int> identifiers)
        {
            DataTable entitiesParameter = new DataTable();
            entitiesParameter.Columns.Add(new DataColumn("Id", typeof(int)) { AllowDBNull = false });
            foreach (int identifier in identifiers)
            {
                DataRow dataRow = entitiesParameter.NewRow();
                dataRow["Id"] = identifier;
                entitiesParameter.Rows.Add(dataRow);
            }

            return entitiesParameter;
        }
        
        /// <summary>
        /// Constructs DataTable based on list of <see cref="WatcherData"/> objects.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("NG Code Generator", "1.0")]
        private DataTable WatcherDataListToDataTable(IEnumerable<WatcherData> entities)
        {
            DataTable entitiesParameter = new DataTable();
            entitiesParameter.Columns.Add(new DataColumn("WatcherId", typeof(int)) { AllowDBNull = false });
            entitiesParameter.Columns.Add(new DataColumn("UserInfoId", typeof(int)) { AllowDBNull = false });
            entitiesParameter.Columns.Add(new DataColumn("ElementId", typeof(string)) { AllowDBNull = false });
            entitiesParameter.Columns.Add(new DataColumn("ElementType", typeof(string)) { AllowDBNull = true });
            foreach (WatcherData entity in entities)
            {
                DataRow dataRow = entitiesParameter.NewRow();
                dataRow["WatcherId"] = ReplaceDbNulls(entity.WatcherId);
                dataRow["UserInfoId"] = ReplaceDbNulls(entity.UserInfoId);
                dataRow["ElementId"] = ReplaceDbNulls(entity.ElementId);
                dataRow["ElementType"] = ReplaceDbNulls(entity.ElementType);
                entitiesParameter.Rows.Add(dataRow);
            }

            return entitiesParameter;
        }

        /// <summary>
        /// Converts null values and minimal dates to database nulls, and database nulls to null.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("NG Code Generator", "1.0")]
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

        /// <summary>
        /// Inserts the provided list of entities into the database.
        /// </summary>
        /// <param name="entities">List of <see cref="WatcherData"/> to insert.</param>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("NG Code Generator", "1.0")]
        public void Insert(IEnumerable<WatcherData> entities)
        {
            if (entities == null)
            {
                throw new ArgumentNullException("entities");
            }

            DataTable entitiesParameter = WatcherDataListToDataTable(entities);
            List<int> identifiers = new List<int>();

            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[Watcher_BulkInsert]";

                    command.Parameters.Add(new SqlParameter("@Records", entitiesParameter) { SqlDbType = SqlDbType.Structured, });
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            identifiers.Add((int)reader.GetValue(reader.GetOrdinal("id")));
                        }
                    }
                }
            }

            SetWatcherDataIds(entities.ToArray(), identifiers.ToArray());
        }

        /// <summary>
        /// Assigns the provided identifiers to the entities in the same order.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("NG Code Generator", "1.0")]
        private void SetWatcherDataIds(WatcherData[] entities, int[] ids)
        {
            int count = Math.Min(entities.Length, ids.Length);
            for (int index = 0; index < count; index++)
            {
                entities[index].WatcherId = ids[index];
            }
        }
    }
    
    /// <summary>
    /// Interface that lists possible entity methods declared in <see cref="WatcherDataProvider"/>
    /// </summary>
    public interface IWatcherDataProvider
    {
		/// <summary>
        /// Updates existing entity in the database with new properties, ignoring optional fields provided in ignoreColumns.
        /// </summary>
        /// <param name="value"><see cref="WatcherData"/> to update.</param>
        /// <param name="ignoreColumns">List of columns to ignore in update action.</param>
		void Update(WatcherData value, WatcherDataColumns ignoreColumns);

		/// <summary>
        /// Updates existing list of entities in the database with new properties.
        /// </summary>
        /// <param name="entities">List of <see cref="WatcherData"/> to update.</param>
		void Update(IEnumerable<WatcherData> entities);

		/// <summary>
        /// Inserts the provided entity into the database.
        /// </summary>
        /// <param name="value"><see cref="WatcherData"/> To be inserted into the database.</param>
		void Insert(WatcherData value);

		/// <summary>
        /// Gets all entities from the database.
        /// </summary>
		ICollection<WatcherData> GetAll();

		/// <summary>
        /// Gets list of entities based on values of their indices.
        /// </summary>
		ICollection<WatcherData> GetByElementIdElementType(string elementId, string elementType);

		/// <summary>
        /// Gets list of entities based on values of their indices.
        /// </summary>
		ICollection<WatcherData> GetByUserInfoId(int? userInfoId);

		/// <summary>
        /// Gets list of entities based on values of their indices.
        /// </summary>
		ICollection<WatcherData> GetByUserInfoIdElementIdElementType(int? userInfoId, string elementId, string elementType);

		/// <summary>
        /// Gets the provided entity from the database.
        /// </summary>
        /// <param name="watcherId">Identifier of the <see cref="WatcherData"/> to be retrieved from the database.</param>
		WatcherData Get(int? watcherId);

		/// <summary>
        /// Deletes the specified entity from the database.
        /// </summary>
        /// <param name="watcherId">Identifier of the <see cref="WatcherData"/> to be deleted from the database.</param>
		void Delete(int? watcherId);

		/// <summary>
        /// Gets list of specific entity types from the database.
        /// </summary>
        /// <param name="filter">List of specific ids to retrieve.</param>
		ICollection<WatcherData> GetSpecific(params int[] filter);

		/// <summary>
        /// Inserts the provided list of entities into the database.
        /// </summary>
        /// <param name="entities">List of <see cref="WatcherData"/> to insert.</param>
		void Insert(IEnumerable<WatcherData> entities);
    }
    
    /// <summary>
    /// Enumeration that lists available columns for column-specific methods declared in <see cref="WatcherDataProvider"/>
    /// </summary>
    [System.FlagsAttribute]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NG Code Generator", "1.0")]
    public enum WatcherDataColumns : long
    {
        All = -1,

        None = 0,

        WatcherId = 1,

        UserInfoId = 2,

        ElementId = 4,

        ElementType = 8
    }
}
