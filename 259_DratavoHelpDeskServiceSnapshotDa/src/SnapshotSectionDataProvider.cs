using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Dratavo.HelpDesk.Service.Snapshot.Database.Interface
{

    [GeneratedCode("NG Code Generator", "1.0")]
    public sealed class SnapshotSectionDataProvider : ISnapshotSectionDataProvider
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the 'DRATAVO.HelpDesk.Service.Snapshot.Database.Interface.SnapshotSectionDataProvider' class.
        /// </summary>
        /// <param name="connectionString">The connection string to databse that will be used for commands.</param>
        public SnapshotSectionDataProvider(string connectionString)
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

        #region 1...1 GetAll()

        /// <summary>
        /// Returns all SnapshotSectionsData object from the database.
        /// </summary>
        /// <returns>All SnapshotSectionsData object from the database.</returns>
        public ICollection<SnapshotSectionsData> GetAll()
        {
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_SnapshotSection_GetAll]";

                    List<SnapshotSectionsData> entities = new List<SnapshotSectionsData>();
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        OrdinalColumnMapping mapping = GetColumnMapping(reader);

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

        #region 1..N GetByFK_SnapshotSection_ToSnapshot

        /// <summary>
        /// Returns all SnapshotSectionsData object from the database based on a foreign key.
        /// </summary>
        /// <returns>All SnapshotSectionsData object from the database.</returns>
        public ICollection<SnapshotSectionsData> GetByFK_SnapshotSection_ToSnapshot(params int[] filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException("filter");
            }

            DataTable tempTablefilter = new DataTable();
            tempTablefilter.Columns.Add(new DataColumn("filter", typeof(int)) { AllowDBNull = false });

            foreach (int entry in filter.Distinct())
            {
                DataRow newRow = tempTablefilter.NewRow();
                newRow["filter"] = entry;
                tempTablefilter.Rows.Add(newRow);
            }

            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_SnapshotSection_GetByFK_FK_SnapshotSection_ToSnapshot]";
                    command.Parameters.Add(new SqlParameter("@Filter", tempTablefilter) { SqlDbType = SqlDbType.Structured });

                    List<SnapshotSectionsData> entities = new List<SnapshotSectionsData>();
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        OrdinalColumnMapping mapping = GetColumnMapping(reader);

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

        #region Insert

        /// <summary>
        /// Inserts the specified SnapshotSectionsData into the database.
        /// </summary>
        /// <param name="value">The SnapshotSectionsData to insert.</param>
        public void Insert(SnapshotSectionsData value)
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
                    command.CommandText = "[dbo].[GEN_SnapshotSection_Insert]";
                    command.Parameters.Add(new SqlParameter("@SnapshotId", ReplaceDbNulls(value.SnapshotId)) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@DataKey", ReplaceDbNulls(value.DataKey)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@Data", ReplaceDbNulls(value.Data)) { SqlDbType = SqlDbType.NVarChar });
                    command.ExecuteNonQuery();
                }
            }
        }
        #endregion

        #region Delete

        /// <summary>
        /// Deletes a SnapshotSectionsData from the database.
        /// </summary>
        public void Delete(int? snapshotId)
        {
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_SnapshotSection_Delete]";
                    command.Parameters.Add(new SqlParameter("@snapshotId", ReplaceDbNulls(snapshotId)));
                    command.ExecuteNonQuery();
                }
            }
        }
        #endregion

        #region Int32ListToDataTable

        /// <summary>
        /// Converts an IEnumerable{int} to a DataTable containing all the keys.
        /// </summary>
        /// <param name="identifiers">The collection that holds all the keys.</param>
        /// <returns>A DataTable containing the IDs.</returns>
        private DataTable Int32ListToDataTable(IEnumerable<int> identifiers)
        {
            DataTable result = new DataTable();
            result.Columns.Add(new DataColumn("Id", typeof(int)) { AllowDBNull = false });

            foreach (int identifier in identifiers)
            {
                DataRow newRow = result.NewRow();
                newRow["Id"] = identifier;
                result.Rows.Add(newRow);
            }

            return result;
        }
        #endregion

        #region Parsing Entity DOM

        /// <summary>
        /// Parses the current SqlDataReader record as a SnapshotSectionsData object.
        /// </summary>
        /// <returns>SnapshotSectionsData object.</returns>
        private SnapshotSectionsData ParseEntity(SqlDataReader reader, OrdinalColumnMapping mapping)
        {
            SnapshotSectionsData entity = new SnapshotSectionsData();

            entity.SnapshotId = (int)reader.GetValue(mapping.SnapshotId);

            entity.DataKey = (string)reader.GetValue(mapping.DataKey);

            object value = reader.GetValue(mapping.Data);
            if (value != DBNull.Value)
            {
                entity.Data = (string)value;
            }

            return entity;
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
            public int DataKey;
            public int Data;
        }

        private static OrdinalColumnMapping GetColumnMapping(SqlDataReader reader)
        {
            OrdinalColumnMapping mapping = new OrdinalColumnMapping();
            mapping.SnapshotId = reader.GetOrdinal("SnapshotId");
            mapping.DataKey = reader.GetOrdinal("DataKey");
            mapping.Data = reader.GetOrdinal("Data");


            return mapping;
        }
        #endregion


        #region Update

        /// <summary>
        /// Updates the specified SnapshotSectionsData within the database. The ignoreColumns parameter specifies non-key columns that should be ignored on update.
        /// </summary>
        /// <param name="value">The SnapshotSectionsData to update.</param>
        /// <param name="ignoreColumns">Non-key columns to ignore on update.</param>
        public void Update(SnapshotSectionsData value, SnapshotSectionDataColumns ignoreColumns)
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
                    command.CommandText = "SnapshotSection_Update";
                    command.Parameters.Add(new SqlParameter("@SnapshotId", ReplaceDbNulls(value.SnapshotId)) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@DataKey", ReplaceDbNulls(value.DataKey)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@Data", ReplaceDbNulls(value.Data)) { SqlDbType = SqlDbType.NVarChar });
                    command.ExecuteNonQuery();
                }
            }
        }
        #endregion

        #region GetData

        /// <summary>
        /// Get all the Snapshot sections for the specified snapshot.
        /// </summary>
        /// <param name="snapshotId">The id of the snapshot</param>
        /// <returns>All SnapshotSectionsData</returns>
        public IEnumerable<SnapshotSectionsData> GetData(int snapshotId)
        {
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[SnapshotSection_Get]";
                    command.Parameters.Add(new SqlParameter("@snapshotId", ReplaceDbNulls(snapshotId)));

                    List<SnapshotSectionsData> results = new List<SnapshotSectionsData>();
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        OrdinalColumnMapping mapping = GetColumnMapping(reader);

                        while (reader.Read())
                        {
                            results.Add(ParseEntity(reader, mapping));
                        }
                    }

                    return results;
                }
            }
        }
        #endregion

        #region GetBySectionName

        /// <summary>
        /// Get the data for a specific column in the snapshot section data table.
        /// </summary>
        /// <param name="snapshotId">The id of the snapshot for which to get the secion data for.</param>
        /// <param name="sectionName">The name of the section data</param>
        /// <returns>The snapshot section data.</returns>
        public SnapshotSectionsData GetBySectionName(int snapshotId, string sectionName)
        {
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[SnapshotSection_Get]";
                    command.Parameters.Add(new SqlParameter("@snapshotId", ReplaceDbNulls(snapshotId)));

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        OrdinalColumnMapping mapping = GetColumnMapping(reader);

                        while (reader.Read())
                        {
                            SnapshotSectionsData entity = ParseEntity(reader, mapping);
                            if (entity.DataKey == sectionName)
                            {
                                return entity;
                            }
                        }
                    }
                }
            }

            return null;
        }
        #endregion
    }
}
