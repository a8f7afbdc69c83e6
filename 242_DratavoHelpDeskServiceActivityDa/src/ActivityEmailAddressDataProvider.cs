using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Dratavo.HelpDesk.Service.Activity.Database.Interface
{
    /// <summary>
    /// Enhanced data provider implementation for ActivityEmailAddress records.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NG Code Generator", "1.0")]
    public sealed class ActivityEmailAddressDataProvider : IActivityEmailAddressDataProvider
    {
        /// <summary>
        /// The connection string.
        /// </summary>
        private readonly string _connectionString;

        /// <summary>
        /// Initializes a new instance of the Dratavo.HelpDesk.Service.Activity.Database.Interface.ActivityEmailAddressDataProvider class.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        public ActivityEmailAddressDataProvider(string connectionString)
        {
            if (connectionString == null)
            {
                throw new ArgumentNullException("connectionString");
            }

            _connectionString = connectionString;
        }

        /// <summary>
        /// Updates the specified Dratavo.HelpDesk.Service.Activity.Database.Interface.ActivityEmailAddressData.
        /// </summary>
        /// <param name="value">The Dratavo.HelpDesk.Service.Activity.Database.Interface.ActivityEmailAddressData to update.</param>
        /// <param name="ignoreColumns">Columns that should be ignored.</param>
        public void Update(ActivityEmailAddressData value, ActivityEmailAddressDataColumns ignoreColumns)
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
                    command.CommandText = "GEN_ActivityEmailAddress_Update";

                    command.Parameters.Add(new SqlParameter("@ActivityEmailAddressId", ReplaceDbNulls(value.ActivityEmailAddressId)) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@ActivityId", ReplaceDbNulls(value.ActivityId)) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@ActivityIdHasValue", (ignoreColumns & ActivityEmailAddressDataColumns.ActivityId) == ActivityEmailAddressDataColumns.ActivityId ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@EmailAddress", ReplaceDbNulls(value.EmailAddress)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@EmailAddressHasValue", (ignoreColumns & ActivityEmailAddressDataColumns.EmailAddress) == ActivityEmailAddressDataColumns.EmailAddress ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@RecipientId", ReplaceDbNulls(value.RecipientId)) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@RecipientIdHasValue", (ignoreColumns & ActivityEmailAddressDataColumns.RecipientId) == ActivityEmailAddressDataColumns.RecipientId ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@Role", ReplaceDbNulls(value.Role)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@RoleHasValue", (ignoreColumns & ActivityEmailAddressDataColumns.Role) == ActivityEmailAddressDataColumns.Role ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@RecipientType", ReplaceDbNulls(value.RecipientType)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@RecipientTypeHasValue", (ignoreColumns & ActivityEmailAddressDataColumns.RecipientType) == ActivityEmailAddressDataColumns.RecipientType ? 0 : 1));

                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Inserts the specified Dratavo.HelpDesk.Service.Activity.Database.Interface.ActivityEmailAddressData.
        /// </summary>
        /// <param name="value">The Dratavo.HelpDesk.Service.Activity.Database.Interface.ActivityEmailAddressData to insert.</param>
        public void Insert(ActivityEmailAddressData value)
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
                    command.CommandText = "[dbo].[GEN_ActivityEmailAddress_Insert]";

                    command.Parameters.Add(new SqlParameter("@ActivityId", ReplaceDbNulls(value.ActivityId)) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@EmailAddress", ReplaceDbNulls(value.EmailAddress)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@RecipientId", ReplaceDbNulls(value.RecipientId)) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@Role", ReplaceDbNulls(value.Role)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@RecipientType", ReplaceDbNulls(value.RecipientType)) { SqlDbType = SqlDbType.NVarChar });
                    SqlParameter activityEmailAddressIdParameter = new SqlParameter("@ActivityEmailAddressId", SqlDbType.Int) { Size = int.MaxValue };
                    activityEmailAddressIdParameter.Direction = ParameterDirection.Output;
                    command.Parameters.Add(activityEmailAddressIdParameter);

                    command.ExecuteNonQuery();
                    value.ActivityEmailAddressId = (int)ReplaceDbNulls(activityEmailAddressIdParameter.Value);
                }
            }
        }

        /// <summary>
        /// Delete one ActivityEmailAddress records.
        /// </summary>
        /// <param name="activityEmailAddressId">The identifier of the record to delete.</param>
        public void Delete(int? activityEmailAddressId)
        {
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_ActivityEmailAddress_Delete]";

                    command.Parameters.Add(new SqlParameter("@activityEmailAddressId", ReplaceDbNulls(activityEmailAddressId)));

                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Gets all ActivityEmailAddress records based on the given criteria.
        /// </summary>
        /// <returns>A collection of Dratavo.HelpDesk.Service.Activity.Database.Interface.ActivityEmailAddressData which satifies the given criteria.</returns>
        public ICollection<ActivityEmailAddressData> GetAll()
        {
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {

                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_ActivityEmailAddress_GetAll]";

                    List<ActivityEmailAddressData> resultCollection = new List<ActivityEmailAddressData>();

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
        /// Gets an ActivityEmailAddress record matching the specified criteria.
        /// </summary>
        /// <param name="recipientId">The recipientId.</param>
        /// <returns>A collection of Dratavo.HelpDesk.Service.Activity.Database.Interface.ActivityEmailAddressData which satifies the given criteria.</returns>
        public ICollection<ActivityEmailAddressData> GetByRecipientId(int? recipientId)
        {
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {

                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_ActivityEmailAddress_GetByIndex_RecipientId]";
                    command.Parameters.Add(new SqlParameter("@recipientId", ReplaceDbNulls(recipientId)));

                    List<ActivityEmailAddressData> resultCollection = new List<ActivityEmailAddressData>();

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
        /// Gets an ActivityEmailAddress record matching the specified criteria.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns>A collection of Dratavo.HelpDesk.Service.Activity.Database.Interface.ActivityEmailAddressData which satifies the given criteria.</returns>
        public ICollection<ActivityEmailAddressData> GetByfk_ActivityEmail_Activity(params int[] filter)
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
                    command.CommandText = "[dbo].[GEN_ActivityEmailAddress_GetByFK_fk_ActivityEmail_Activity]";
                    command.Parameters.Add(new SqlParameter("@Filter", udtFilter) { SqlDbType = SqlDbType.Structured });

                    List<ActivityEmailAddressData> resultCollection = new List<ActivityEmailAddressData>();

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
        /// Delete Many ActivityEmailAddress records.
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
                    command.CommandText = "[dbo].[GEN_ActivityEmailAddress_BulkDelete]";
                    command.Parameters.Add(new SqlParameter("@Records", udtRecords) { SqlDbType = SqlDbType.Structured });

                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Update Many ActivityEmailAddress records.
        /// </summary>
        /// <param name="entities">The entities.</param>
        /// <exception cref="ArgumentNullException">entities</exception>
        public void Update(IEnumerable<ActivityEmailAddressData> entities)
        {
            if (entities == null)
            {
                throw new ArgumentNullException("entities");
            }

            DataTable udtRecords = this.ActivityEmailAddressDataListToDataTable((IEnumerable<ActivityEmailAddressData>)entities);

            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_ActivityEmailAddress_BulkModify]";
                    command.Parameters.Add(new SqlParameter("@Records", udtRecords) { SqlDbType = SqlDbType.Structured });

                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Parse the data reader converting it to a ActivityEmailAddress record.
        /// </summary>
        /// <param name="reader">The sql reader.</param>
        /// <returns>A Dratavo.HelpDesk.Service.Activity.Database.Interface.ActivityEmailAddressData.</returns>
        private ActivityEmailAddressData ParseEntity(SqlDataReader reader)
        {
            ActivityEmailAddressData record = new ActivityEmailAddressData();
            record.ActivityEmailAddressId = (int)reader.GetValue(reader.GetOrdinal("ActivityEmailAddressId"));
            record.ActivityId = (int)reader.GetValue(reader.GetOrdinal("ActivityId"));

            object fieldValue;

            fieldValue = reader.GetValue(reader.GetOrdinal("RecipientId"));
            if (fieldValue != DBNull.Value)
            {
                record.RecipientId = (int?)fieldValue;
            }

            fieldValue = reader.GetValue(reader.GetOrdinal("EmailAddress"));
            if (fieldValue != DBNull.Value)
            {
                record.EmailAddress = (string)fieldValue;
            }

            record.Role = (string)reader.GetValue(reader.GetOrdinal("Role"));
            record.RecipientType = (string)reader.GetValue(reader.GetOrdinal("RecipientType"));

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
        /// Parses a collection of Dratavo.HelpDesk.Service.Activity.Database.Interface.ActivityEmailAddressData returning a localized DataTable.
        /// </summary>
        /// <param name="entities">Collection of Dratavo.HelpDesk.Service.Activity.Database.Interface.ActivityEmailAddressData.</param>
        /// <returns>A filled DataTable with one row per entity.</returns>
        private DataTable ActivityEmailAddressDataListToDataTable(IEnumerable<ActivityEmailAddressData> entities)
        {
            DataTable udtRecords = new DataTable();
            udtRecords.Columns.Add(new DataColumn("ActivityEmailAddressId", typeof(int)) { AllowDBNull = false });
            udtRecords.Columns.Add(new DataColumn("ActivityId", typeof(int)) { AllowDBNull = false });
            udtRecords.Columns.Add(new DataColumn("RecipientId", typeof(int)) { AllowDBNull = true });
            udtRecords.Columns.Add(new DataColumn("EmailAddress", typeof(string)) { AllowDBNull = true });
            udtRecords.Columns.Add(new DataColumn("Role", typeof(string)) { AllowDBNull = false });
            udtRecords.Columns.Add(new DataColumn("RecipientType", typeof(string)) { AllowDBNull = false });

            foreach (ActivityEmailAddressData entity in entities)
            {
                DataRow newRow = udtRecords.NewRow();
                newRow["ActivityEmailAddressId"] = ReplaceDbNulls(entity.ActivityEmailAddressId);
                newRow["ActivityId"] = ReplaceDbNulls(entity.ActivityId);
                newRow["RecipientId"] = ReplaceDbNulls(entity.RecipientId);
                newRow["EmailAddress"] = ReplaceDbNulls(entity.EmailAddress);
                newRow["Role"] = ReplaceDbNulls(entity.Role);
                newRow["RecipientType"] = ReplaceDbNulls(entity.RecipientType);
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
    }
}
