namespace Dratavo.HelpDesk.Service.Ticket.Database.Interface
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;

    /// <summary>
    /// The generated data provider of the IncidentTicket table, over the GEN_IncidentTicket_* stored procedures
    /// (the wrapper <see cref="DefaultIncidentTicketDataWrapper"/> hands its generic calls to it).
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NG Code Generator", "1.0")]
    public sealed class IncidentTicketDataProvider
    {
        private readonly string _connectionString;

        /// <summary>Initializes a new instance of the <see cref="IncidentTicketDataProvider"/> class.</summary>
        /// <param name="connectionString">A SQL Server connection string.</param>
        public IncidentTicketDataProvider(string connectionString)
        {
            if (connectionString == null)
            {
                throw new ArgumentNullException("connectionString");
            }

            _connectionString = connectionString;
        }

        #region Methods

        /// <summary>Update a <see cref="IncidentTicketData"/>.</summary>
        /// <param name="value">The value to update.</param>
        /// <param name="ignoreColumns">Those columns to ignore during update.</param>
        public void Update(IncidentTicketData value, IncidentTicketDataColumns ignoreColumns)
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
                    command.CommandText = "[dbo].[GEN_IncidentTicket_Update]";
                    command.Parameters.Add(new SqlParameter("@IncidentTicketId", ReplaceDbNulls(value.IncidentTicketId)) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@PrefixedId", ReplaceDbNulls(value.PrefixedId)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@PrefixedIdHasValue", ((ignoreColumns & IncidentTicketDataColumns.PrefixedId) == IncidentTicketDataColumns.PrefixedId) ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@Title", ReplaceDbNulls(value.Title)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@TitleHasValue", ((ignoreColumns & IncidentTicketDataColumns.Title) == IncidentTicketDataColumns.Title) ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@Status", ReplaceDbNulls(value.Status)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@StatusHasValue", ((ignoreColumns & IncidentTicketDataColumns.Status) == IncidentTicketDataColumns.Status) ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@Priority", ReplaceDbNulls(value.Priority)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@PriorityHasValue", ((ignoreColumns & IncidentTicketDataColumns.Priority) == IncidentTicketDataColumns.Priority) ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@Assignee", ReplaceDbNulls(value.Assignee)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@AssigneeHasValue", ((ignoreColumns & IncidentTicketDataColumns.Assignee) == IncidentTicketDataColumns.Assignee) ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@AssigneeId", ReplaceDbNulls(value.AssigneeId)) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@AssigneeIdHasValue", ((ignoreColumns & IncidentTicketDataColumns.AssigneeId) == IncidentTicketDataColumns.AssigneeId) ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@Description", ReplaceDbNulls(value.Description)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@DescriptionHasValue", ((ignoreColumns & IncidentTicketDataColumns.Description) == IncidentTicketDataColumns.Description) ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@ReporterId", ReplaceDbNulls(value.ReporterId)) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@ReporterIdHasValue", ((ignoreColumns & IncidentTicketDataColumns.ReporterId) == IncidentTicketDataColumns.ReporterId) ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@ReportedMethod", ReplaceDbNulls(value.ReportedMethod)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@ReportedMethodHasValue", ((ignoreColumns & IncidentTicketDataColumns.ReportedMethod) == IncidentTicketDataColumns.ReportedMethod) ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@CreationDate", ReplaceDbNulls(value.CreationDate)) { SqlDbType = SqlDbType.DateTime });
                    command.Parameters.Add(new SqlParameter("@CreationDateHasValue", ((ignoreColumns & IncidentTicketDataColumns.CreationDate) == IncidentTicketDataColumns.CreationDate) ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@CreationUser", ReplaceDbNulls(value.CreationUser)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@CreationUserHasValue", ((ignoreColumns & IncidentTicketDataColumns.CreationUser) == IncidentTicketDataColumns.CreationUser) ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@CreationUserId", ReplaceDbNulls(value.CreationUserId)) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@CreationUserIdHasValue", ((ignoreColumns & IncidentTicketDataColumns.CreationUserId) == IncidentTicketDataColumns.CreationUserId) ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@UpdateDate", ReplaceDbNulls(value.UpdateDate)) { SqlDbType = SqlDbType.DateTime });
                    command.Parameters.Add(new SqlParameter("@UpdateDateHasValue", ((ignoreColumns & IncidentTicketDataColumns.UpdateDate) == IncidentTicketDataColumns.UpdateDate) ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@ActivityId", ReplaceDbNulls(value.ActivityId)) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@ActivityIdHasValue", ((ignoreColumns & IncidentTicketDataColumns.ActivityId) == IncidentTicketDataColumns.ActivityId) ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@SubmissionDate", ReplaceDbNulls(value.SubmissionDate)) { SqlDbType = SqlDbType.DateTime });
                    command.Parameters.Add(new SqlParameter("@SubmissionDateHasValue", ((ignoreColumns & IncidentTicketDataColumns.SubmissionDate) == IncidentTicketDataColumns.SubmissionDate) ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@ResolutionDate", ReplaceDbNulls(value.ResolutionDate)) { SqlDbType = SqlDbType.DateTime });
                    command.Parameters.Add(new SqlParameter("@ResolutionDateHasValue", ((ignoreColumns & IncidentTicketDataColumns.ResolutionDate) == IncidentTicketDataColumns.ResolutionDate) ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@ResolutionUser", ReplaceDbNulls(value.ResolutionUser)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@ResolutionUserHasValue", ((ignoreColumns & IncidentTicketDataColumns.ResolutionUser) == IncidentTicketDataColumns.ResolutionUser) ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@ResolutionUserId", ReplaceDbNulls(value.ResolutionUserId)) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@ResolutionUserIdHasValue", ((ignoreColumns & IncidentTicketDataColumns.ResolutionUserId) == IncidentTicketDataColumns.ResolutionUserId) ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@ResolutionTargetDate", ReplaceDbNulls(value.ResolutionTargetDate)) { SqlDbType = SqlDbType.DateTime });
                    command.Parameters.Add(new SqlParameter("@ResolutionTargetDateHasValue", ((ignoreColumns & IncidentTicketDataColumns.ResolutionTargetDate) == IncidentTicketDataColumns.ResolutionTargetDate) ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@IsDeleted", ReplaceDbNulls(value.IsDeleted)) { SqlDbType = SqlDbType.Bit });
                    command.Parameters.Add(new SqlParameter("@IsDeletedHasValue", ((ignoreColumns & IncidentTicketDataColumns.IsDeleted) == IncidentTicketDataColumns.IsDeleted) ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@IsReporterSubscribed", ReplaceDbNulls(value.IsReporterSubscribed)) { SqlDbType = SqlDbType.Bit });
                    command.Parameters.Add(new SqlParameter("@IsReporterSubscribedHasValue", ((ignoreColumns & IncidentTicketDataColumns.IsReporterSubscribed) == IncidentTicketDataColumns.IsReporterSubscribed) ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@IsAssigneeSubscribed", ReplaceDbNulls(value.IsAssigneeSubscribed)) { SqlDbType = SqlDbType.Bit });
                    command.Parameters.Add(new SqlParameter("@IsAssigneeSubscribedHasValue", ((ignoreColumns & IncidentTicketDataColumns.IsAssigneeSubscribed) == IncidentTicketDataColumns.IsAssigneeSubscribed) ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@Tag", ReplaceDbNulls(value.Tag)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@TagHasValue", ((ignoreColumns & IncidentTicketDataColumns.Tag) == IncidentTicketDataColumns.Tag) ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@GroupId", ReplaceDbNulls(value.GroupId)) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@GroupIdHasValue", ((ignoreColumns & IncidentTicketDataColumns.GroupId) == IncidentTicketDataColumns.GroupId) ? 0 : 1));

                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>Update a number of <see cref="IncidentTicketData"/> in one transaction.</summary>
        /// <param name="entities">The values to update.</param>
        public void Update(IEnumerable<IncidentTicketData> entities)
        {
            if (entities == null)
            {
                throw new ArgumentNullException("entities");
            }

            using (var scope = new System.Transactions.TransactionScope())
            {
                foreach (var entity in entities)
                {
                    Update(entity, IncidentTicketDataColumns.None);
                }

                scope.Complete();
            }
        }

        /// <summary>Insert a IncidentTicketData.</summary>
        /// <param name="value">An instance of <see cref="IncidentTicketData"/> to insert.</param>
        public void Insert(IncidentTicketData value)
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
                    command.CommandText = "[dbo].[GEN_IncidentTicket_Insert]";
                    command.Parameters.Add(new SqlParameter("@PrefixedId", ReplaceDbNulls(value.PrefixedId)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@Title", ReplaceDbNulls(value.Title)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@Status", ReplaceDbNulls(value.Status)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@Priority", ReplaceDbNulls(value.Priority)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@Assignee", ReplaceDbNulls(value.Assignee)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@AssigneeId", ReplaceDbNulls(value.AssigneeId)) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@Description", ReplaceDbNulls(value.Description)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@ReporterId", ReplaceDbNulls(value.ReporterId)) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@ReportedMethod", ReplaceDbNulls(value.ReportedMethod)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@CreationDate", ReplaceDbNulls(value.CreationDate)) { SqlDbType = SqlDbType.DateTime });
                    command.Parameters.Add(new SqlParameter("@CreationUser", ReplaceDbNulls(value.CreationUser)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@CreationUserId", ReplaceDbNulls(value.CreationUserId)) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@UpdateDate", ReplaceDbNulls(value.UpdateDate)) { SqlDbType = SqlDbType.DateTime });
                    command.Parameters.Add(new SqlParameter("@ActivityId", ReplaceDbNulls(value.ActivityId)) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@SubmissionDate", ReplaceDbNulls(value.SubmissionDate)) { SqlDbType = SqlDbType.DateTime });
                    command.Parameters.Add(new SqlParameter("@ResolutionDate", ReplaceDbNulls(value.ResolutionDate)) { SqlDbType = SqlDbType.DateTime });
                    command.Parameters.Add(new SqlParameter("@ResolutionUser", ReplaceDbNulls(value.ResolutionUser)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@ResolutionUserId", ReplaceDbNulls(value.ResolutionUserId)) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@ResolutionTargetDate", ReplaceDbNulls(value.ResolutionTargetDate)) { SqlDbType = SqlDbType.DateTime });
                    command.Parameters.Add(new SqlParameter("@IsDeleted", ReplaceDbNulls(value.IsDeleted)) { SqlDbType = SqlDbType.Bit });
                    command.Parameters.Add(new SqlParameter("@IsReporterSubscribed", ReplaceDbNulls(value.IsReporterSubscribed)) { SqlDbType = SqlDbType.Bit });
                    command.Parameters.Add(new SqlParameter("@IsAssigneeSubscribed", ReplaceDbNulls(value.IsAssigneeSubscribed)) { SqlDbType = SqlDbType.Bit });
                    command.Parameters.Add(new SqlParameter("@Tag", ReplaceDbNulls(value.Tag)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@GroupId", ReplaceDbNulls(value.GroupId)) { SqlDbType = SqlDbType.Int });
                    SqlParameter incidentTicketId = new SqlParameter("@IncidentTicketId", SqlDbType.Int) { Direction = ParameterDirection.Output };
                    command.Parameters.Add(incidentTicketId);

                    command.ExecuteNonQuery();
                    value.IncidentTicketId = (int)ReplaceDbNulls(incidentTicketId.Value);
                }
            }
        }

        /// <summary>Delete a <see cref="IncidentTicketData"/> from the database.</summary>
        /// <param name="incidentTicketId">The primary key of the incident ticket.</param>
        public void Delete(int incidentTicketId)
        {
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_IncidentTicket_Delete]";
                    command.Parameters.Add(new SqlParameter("@IncidentTicketId", incidentTicketId));

                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>Gets all <see cref="IncidentTicketData"/>.</summary>
        /// <returns>Returns the <see cref="IncidentTicketData"/> entries, empty if none found.</returns>
        public ICollection<IncidentTicketData> GetAll()
        {
            return Read("GEN_IncidentTicket_GetAll", null);
        }

        /// <summary>Gets the incidents of an assignee.</summary>
        public ICollection<IncidentTicketData> GetByAssigneeId(int assigneeId)
        {
            return Read("GEN_IncidentTicket_GetByAssigneeId", new SqlParameter("@AssigneeId", assigneeId));
        }

        /// <summary>Gets the incidents created by a user.</summary>
        public ICollection<IncidentTicketData> GetByCreationUserId(int creationUserId)
        {
            return Read("GEN_IncidentTicket_GetByCreationUserId", new SqlParameter("@CreationUserId", creationUserId));
        }

        /// <summary>Gets the incidents of a reporter.</summary>
        public ICollection<IncidentTicketData> GetByReporterId(int reporterId)
        {
            return Read("GEN_IncidentTicket_GetByReporterId", new SqlParameter("@ReporterId", reporterId));
        }

        /// <summary>Gets the incidents resolved by a user.</summary>
        public ICollection<IncidentTicketData> GetByResolutionUserId(int resolutionUserId)
        {
            return Read("GEN_IncidentTicket_GetByResolutionUserId", new SqlParameter("@ResolutionUserId", resolutionUserId));
        }

        /// <summary>Get a number of IncidentTickets.</summary>
        /// <param name="filter">The ids of the objects to process</param>
        /// <returns>IncidentTickets</returns>
        public ICollection<IncidentTicketData> GetSpecific(params int[] filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException("filter");
            }

            DataTable parameter = new DataTable();
            parameter.Columns.Add(new DataColumn("filter", typeof(int)) { AllowDBNull = false });
            foreach (var id in filter.Distinct())
            {
                DataRow row = parameter.NewRow();
                row["filter"] = id;
                parameter.Rows.Add(row);
            }

            return Read("GEN_IncidentTicket_GetFiltered", new SqlParameter("@Filter", parameter) { SqlDbType = SqlDbType.Structured });
        }

        #endregion
        #region Private section

        private ICollection<IncidentTicketData> Read(string procedure, SqlParameter parameter)
        {
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[" + procedure + "]";
                    if (parameter != null)
                    {
                        command.Parameters.Add(parameter);
                    }

                    var retVal = new List<IncidentTicketData>();
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            retVal.Add(ParseEntity(reader));
                        }
                    }

                    return retVal;
                }
            }
        }

        /// <summary>Parse a "Entity" from the <see cref="SqlDataReader"/>; NULL columns leave the property unset.</summary>
        private static IncidentTicketData ParseEntity(SqlDataReader reader)
        {
            var entity = new IncidentTicketData();
            object value;
#pragma warning disable 618 // Tag is obsolete but still stored.
                value = reader.GetValue(reader.GetOrdinal("IncidentTicketId"));
                if (value != DBNull.Value)
                {
                    entity.IncidentTicketId = (int)value;
                }
                value = reader.GetValue(reader.GetOrdinal("PrefixedId"));
                if (value != DBNull.Value)
                {
                    entity.PrefixedId = (string)value;
                }
                value = reader.GetValue(reader.GetOrdinal("Title"));
                if (value != DBNull.Value)
                {
                    entity.Title = (string)value;
                }
                value = reader.GetValue(reader.GetOrdinal("Status"));
                if (value != DBNull.Value)
                {
                    entity.Status = (string)value;
                }
                value = reader.GetValue(reader.GetOrdinal("Priority"));
                if (value != DBNull.Value)
                {
                    entity.Priority = (string)value;
                }
                value = reader.GetValue(reader.GetOrdinal("Assignee"));
                if (value != DBNull.Value)
                {
                    entity.Assignee = (string)value;
                }
                value = reader.GetValue(reader.GetOrdinal("AssigneeId"));
                if (value != DBNull.Value)
                {
                    entity.AssigneeId = (int)value;
                }
                value = reader.GetValue(reader.GetOrdinal("Description"));
                if (value != DBNull.Value)
                {
                    entity.Description = (string)value;
                }
                value = reader.GetValue(reader.GetOrdinal("ReporterId"));
                if (value != DBNull.Value)
                {
                    entity.ReporterId = (int)value;
                }
                value = reader.GetValue(reader.GetOrdinal("ReportedMethod"));
                if (value != DBNull.Value)
                {
                    entity.ReportedMethod = (string)value;
                }
                value = reader.GetValue(reader.GetOrdinal("CreationDate"));
                if (value != DBNull.Value)
                {
                    entity.CreationDate = DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc);
                }
                value = reader.GetValue(reader.GetOrdinal("CreationUser"));
                if (value != DBNull.Value)
                {
                    entity.CreationUser = (string)value;
                }
                value = reader.GetValue(reader.GetOrdinal("CreationUserId"));
                if (value != DBNull.Value)
                {
                    entity.CreationUserId = (int)value;
                }
                value = reader.GetValue(reader.GetOrdinal("UpdateDate"));
                if (value != DBNull.Value)
                {
                    entity.UpdateDate = DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc);
                }
                value = reader.GetValue(reader.GetOrdinal("ActivityId"));
                if (value != DBNull.Value)
                {
                    entity.ActivityId = (int)value;
                }
                value = reader.GetValue(reader.GetOrdinal("SubmissionDate"));
                if (value != DBNull.Value)
                {
                    entity.SubmissionDate = DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc);
                }
                value = reader.GetValue(reader.GetOrdinal("ResolutionDate"));
                if (value != DBNull.Value)
                {
                    entity.ResolutionDate = DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc);
                }
                value = reader.GetValue(reader.GetOrdinal("ResolutionUser"));
                if (value != DBNull.Value)
                {
                    entity.ResolutionUser = (string)value;
                }
                value = reader.GetValue(reader.GetOrdinal("ResolutionUserId"));
                if (value != DBNull.Value)
                {
                    entity.ResolutionUserId = (int)value;
                }
                value = reader.GetValue(reader.GetOrdinal("ResolutionTargetDate"));
                if (value != DBNull.Value)
                {
                    entity.ResolutionTargetDate = DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc);
                }
                value = reader.GetValue(reader.GetOrdinal("IsDeleted"));
                if (value != DBNull.Value)
                {
                    entity.IsDeleted = (bool)value;
                }
                value = reader.GetValue(reader.GetOrdinal("IsReporterSubscribed"));
                if (value != DBNull.Value)
                {
                    entity.IsReporterSubscribed = (bool)value;
                }
                value = reader.GetValue(reader.GetOrdinal("IsAssigneeSubscribed"));
                if (value != DBNull.Value)
                {
                    entity.IsAssigneeSubscribed = (bool)value;
                }
                value = reader.GetValue(reader.GetOrdinal("Tag"));
                if (value != DBNull.Value)
                {
                    entity.Tag = (string)value;
                }
                value = reader.GetValue(reader.GetOrdinal("GroupId"));
                if (value != DBNull.Value)
                {
                    entity.GroupId = (int)value;
                }
#pragma warning restore 618
            return entity;
        }

        /// <summary>Replaces null and DateTime.MinValue's with DBNull.Value</summary>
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

            if (value == DBNull.Value)
            {
                return null;
            }

            return value;
        }

        #endregion
    }
}
