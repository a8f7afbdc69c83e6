using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Dratavo.HelpDesk.Service.Activity.Database.Interface
{
    /// <summary>
    /// Enhanced data provider implementation for AttachmentActivity records.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NG Code Generator", "1.0")]
    public sealed class AttachmentActivityDataProvider : IAttachmentActivityDataProvider, IActivityTypeDataProvider
    {
        /// <summary>
        /// The connection string.
        /// </summary>
        private readonly string _connectionString;

        /// <summary>
        /// Initializes a new instance of the Dratavo.HelpDesk.Service.Activity.Database.Interface.AttachmentActivityDataProvider class.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        public AttachmentActivityDataProvider(string connectionString)
        {
            if (connectionString == null)
            {
                throw new ArgumentNullException("connectionString");
            }

            _connectionString = connectionString;
        }

        /// <summary>
        /// Inserts the specified Dratavo.HelpDesk.Service.Activity.Database.Interface.AttachmentActivityData.
        /// </summary>
        /// <param name="value">The Dratavo.HelpDesk.Service.Activity.Database.Interface.AttachmentActivityData to insert.</param>
        public void Insert(AttachmentActivityData value)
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
                    command.CommandText = "[dbo].[GEN_AttachmentActivity_Insert]";

                    command.Parameters.Add(new SqlParameter("@ActivityId", ReplaceDbNulls(value.ActivityId)) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@FileId", ReplaceDbNulls(value.FileId)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@FileName", ReplaceDbNulls(value.FileName)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@FileSize", ReplaceDbNulls(value.FileSize)) { SqlDbType = SqlDbType.BigInt });
                    command.Parameters.Add(new SqlParameter("@DisplayName", ReplaceDbNulls(value.DisplayName)) { SqlDbType = SqlDbType.NVarChar });

                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Delete one AttachmentActivity records.
        /// </summary>
        /// <param name="activityId">The identifier of the record to delete.</param>
        public void Delete(int? activityId)
        {
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_AttachmentActivity_Delete]";

                    command.Parameters.Add(new SqlParameter("@activityId", ReplaceDbNulls(activityId)));

                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Gets an AttachmentActivity record matching the specified criteria.
        /// </summary>
        /// <param name="activityId">The activityId.</param>
        /// <returns>The Dratavo.HelpDesk.Service.Activity.Database.Interface.AttachmentActivityData which satifies the given criteria, or null.</returns>
        public AttachmentActivityData Get(int? activityId)
        {
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {

                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_AttachmentActivity_Get]";
                    command.Parameters.Add(new SqlParameter("@activityId", ReplaceDbNulls(activityId)));

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            return this.ParseEntity(reader);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets a list of AttachmentActivity records matching the specified criteria.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns>A collection of Dratavo.HelpDesk.Service.Activity.Database.Interface.AttachmentActivityData which satifies the given criteria.</returns>
        public ICollection<AttachmentActivityData> GetSpecific(params int[] filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException("filter");
            }

            DataTable udtFilter = new DataTable();
            udtFilter.Columns.Add(new DataColumn("filter", typeof(int)) { AllowDBNull = false });

            foreach (int filterItem in filter.Distinct())
            {
                DataRow newRow = udtFilter.NewRow();
                newRow["filter"] = filterItem;
                udtFilter.Rows.Add(newRow);
            }

            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {

                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_AttachmentActivity_GetFiltered]";
                    command.Parameters.Add(new SqlParameter("@Filter", udtFilter) { SqlDbType = SqlDbType.Structured });

                    List<AttachmentActivityData> resultCollection = new List<AttachmentActivityData>();

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            resultCollection.Add(this.ParseEntity(reader));
                        }
                    }

                    return resultCollection;
                }
            }
        }

        /// <summary>
        /// Gets attachment activity identifiers matching the specified criteria.
        /// </summary>
        /// <param name="fileId">The file identifier.</param>
        /// <returns>A collection of identifiers which satifies the given criteria.</returns>
        public ICollection<int> FindByFileId(string fileId)
        {
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_AttachmentActivity_FindBy_FileId]";
                    command.Parameters.Add(new SqlParameter("@fileId", ReplaceDbNulls(fileId)));
                    List<int> resultCollection = new List<int>();
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            resultCollection.Add(reader.GetInt32(0));
                        }
                    }
                    return resultCollection;
                }
            }
        }

        /// <summary>
        /// Delete Many AttachmentActivity records.
        /// </summary>
        /// <param name="entities">The entities.</param>
        /// <exception cref="ArgumentNullException">entities</exception>
        public void Delete(IEnumerable<int> entities)
        {
            if (entities == null)
            {
                throw new ArgumentNullException("entities");
            }

            DataTable udtRecords = this.Int32ListToDataTable((IEnumerable<int>)entities);

            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_AttachmentActivity_BulkDelete]";
                    command.Parameters.Add(new SqlParameter("@Records", udtRecords) { SqlDbType = SqlDbType.Structured });

                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Parse the data reader converting it to a AttachmentActivity record.
        /// </summary>
        /// <param name="reader">The sql reader.</param>
        /// <returns>A Dratavo.HelpDesk.Service.Activity.Database.Interface.AttachmentActivityData.</returns>
        private AttachmentActivityData ParseEntity(SqlDataReader reader)
        {
            AttachmentActivityData record = new AttachmentActivityData();
            record.ActivityId = (int)reader.GetValue(reader.GetOrdinal("ActivityId"));
            record.FileSize = (long)reader.GetValue(reader.GetOrdinal("FileSize"));
            record.FileId = (string)reader.GetValue(reader.GetOrdinal("FileId"));
            record.FileName = (string)reader.GetValue(reader.GetOrdinal("FileName"));

            object fieldValue;

            fieldValue = reader.GetValue(reader.GetOrdinal("DisplayName"));
            if (fieldValue != DBNull.Value)
            {
                record.DisplayName = (string)fieldValue;
            }

            return record;
        }

        /// <summary>
        /// Parses a collection of integers returning a localized DataTable.
        /// </summary>
        /// <param name="identifiers">Collection of integers.</param>
        /// <returns>A filled DataTable with the integers represented in "Id".</returns>
        private DataTable Int32ListToDataTable(IEnumerable<int> identifiers)
        {
            DataTable udtRecords = new DataTable();
            udtRecords.Columns.Add(new DataColumn("Id", typeof(int)) { AllowDBNull = false });

            foreach (int identifier in identifiers)
            {
                DataRow newRow = udtRecords.NewRow();
                newRow["Id"] = identifier;
                udtRecords.Rows.Add(newRow);
            }

            return udtRecords;
        }

        /// <summary>
        /// Replaces any null values with DbNull.
        /// </summary>
        /// <param name="value">The value to check.</param>
        /// <returns>DBNull if the value is null, otherwise the calue.</returns>
        private static object ReplaceDbNulls(object value)
        {
            if (value is DateTime
                && (DateTime)value == DateTime.MinValue)
            {
                return DBNull.Value;
            }

            //If null then we want to insert DBNull value instead
            if (value == null)
            {
                return DBNull.Value;
            }

            //If DBNull then we want to return .Net null value
            if (value == DBNull.Value)
            {
                return null;
            }

            return value;
        }

        public bool CanUpdate
        {
            get
            {
                return false;
            }
        }

        public bool CanDelete
        {
            get
            {
                return true;
            }
        }

        public void Insert(IActivityTypeData value)
        {
            this.Insert((AttachmentActivityData) (object) value);
        }

        public void Update(IActivityTypeData value)
        {
            throw new NotSupportedException();
        }

        IActivityTypeData IActivityTypeDataProvider.Get(int? activityId, bool forUpdate)
        {
            return this.Get(activityId);
        }

        ICollection<IActivityTypeData> IActivityTypeDataProvider.GetSpecific(params int[] filter)
        {
            ICollection<AttachmentActivityData> result = this.GetSpecific(filter);
            ICollection<IActivityTypeData> translatedResult = null;

            if (result != null)
            {
                translatedResult = new List<IActivityTypeData>(result.Count);

                foreach (AttachmentActivityData activity in result)
                {
                    translatedResult.Add(activity);
                }
            }

            return translatedResult;
        }
    }
}
