using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Dratavo.HelpDesk.Service.Activity.Database.Interface
{
	[System.CodeDom.Compiler.GeneratedCode("NG Code Generator", "1.0")]
	public sealed partial class InboundEmailActivityDataProvider : IInboundEmailActivityDataProvider, IActivityTypeDataProvider
	{
		public bool CanUpdate
		{
			get
			{
				return true;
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
			Insert((InboundEmailActivityData)value);
		}

		public void Update(IActivityTypeData value, InboundEmailActivityDataColumns excludedActivityDataColumns)
		{
			Update((InboundEmailActivityData)value, excludedActivityDataColumns);
		}

		public void Update(IActivityTypeData value)
		{
			Update((InboundEmailActivityData)value, InboundEmailActivityDataColumns.ActivityId);
		}

		IActivityTypeData IActivityTypeDataProvider.Get(int? activityId, bool forUpdate)
		{
			return Get(activityId);
		}

		ICollection<IActivityTypeData> IActivityTypeDataProvider.GetSpecific(params Int32[] filter)
		{
			var items = GetSpecific(filter);
			ICollection<IActivityTypeData> result = null;
			if (items != null) {
				result = new List<IActivityTypeData>(items.Count);
				foreach (var item in items) {
					result.Add(item);
				}
			}

			return result;
		}
	}

	public sealed partial class InboundEmailActivityDataProvider
	{
		private readonly string _connectionString;

		public InboundEmailActivityDataProvider(string connectionString)
		{
			if (connectionString == null) {
				throw new ArgumentNullException("connectionString");
			}

			_connectionString = connectionString;
		}

		public void Update(InboundEmailActivityData value, InboundEmailActivityDataColumns ignoreColumns)
		{
			if (value == null) {
				throw new ArgumentNullException("value");
			}

			using (var connection = new SqlConnection(_connectionString)) {
				connection.Open();
				using (var command = connection.CreateCommand()) {
					command.CommandType = CommandType.StoredProcedure;
					command.CommandText = "GEN_InboundEmailActivity_Update";
					command.Parameters.Add(new SqlParameter("@ActivityId", ReplaceDbNulls(value.ActivityId)) {
						SqlDbType = SqlDbType.Int
					});
					command.Parameters.Add(new SqlParameter("@Status", ReplaceDbNulls(value.Status)) {
						SqlDbType = SqlDbType.NVarChar
					});
					command.Parameters.Add(new SqlParameter("@StatusHasValue", ((ignoreColumns & InboundEmailActivityDataColumns.Status) == InboundEmailActivityDataColumns.Status ? 0 : 1)));
					command.Parameters.Add(new SqlParameter("@Sender", ReplaceDbNulls(value.Sender)) {
						SqlDbType = SqlDbType.NVarChar
					});
					command.Parameters.Add(new SqlParameter("@SenderHasValue", ((ignoreColumns & InboundEmailActivityDataColumns.Sender) == InboundEmailActivityDataColumns.Sender ? 0 : 1)));
					command.Parameters.Add(new SqlParameter("@Subject", ReplaceDbNulls(value.Subject)) {
						SqlDbType = SqlDbType.NVarChar
					});
					command.Parameters.Add(new SqlParameter("@SubjectHasValue", ((ignoreColumns & InboundEmailActivityDataColumns.Subject) == InboundEmailActivityDataColumns.Subject ? 0 : 1)));
					command.Parameters.Add(new SqlParameter("@Body", ReplaceDbNulls(value.Body)) {
						SqlDbType = SqlDbType.NVarChar
					});
					command.Parameters.Add(new SqlParameter("@BodyHasValue", ((ignoreColumns & InboundEmailActivityDataColumns.Body) == InboundEmailActivityDataColumns.Body ? 0 : 1)));
					command.Parameters.Add(new SqlParameter("@IsHtml", ReplaceDbNulls(value.IsHtml)) {
						SqlDbType = SqlDbType.Bit
					});
					command.Parameters.Add(new SqlParameter("@IsHtmlHasValue", ((ignoreColumns & InboundEmailActivityDataColumns.IsHtml) == InboundEmailActivityDataColumns.IsHtml ? 0 : 1)));
					command.ExecuteNonQuery();
				}
			}
		}

		public void Insert(InboundEmailActivityData value)
		{
			if (value == null) {
				throw new ArgumentNullException("value");
			}

			using (var connection = new SqlConnection(_connectionString)) {
				connection.Open();
				using (var command = connection.CreateCommand()) {
					command.CommandType = CommandType.StoredProcedure;
					command.CommandText = "[dbo].[GEN_InboundEmailActivity_Insert]";
					command.Parameters.Add(new SqlParameter("@ActivityId", ReplaceDbNulls(value.ActivityId)) {
						SqlDbType = SqlDbType.Int
					});
					command.Parameters.Add(new SqlParameter("@Status", ReplaceDbNulls(value.Status)) {
						SqlDbType = SqlDbType.NVarChar
					});
					command.Parameters.Add(new SqlParameter("@Sender", ReplaceDbNulls(value.Sender)) {
						SqlDbType = SqlDbType.NVarChar
					});
					command.Parameters.Add(new SqlParameter("@Subject", ReplaceDbNulls(value.Subject)) {
						SqlDbType = SqlDbType.NVarChar
					});
					command.Parameters.Add(new SqlParameter("@Body", ReplaceDbNulls(value.Body)) {
						SqlDbType = SqlDbType.NVarChar
					});
					command.Parameters.Add(new SqlParameter("@IsHtml", ReplaceDbNulls(value.IsHtml)) {
						SqlDbType = SqlDbType.Bit
					});
					command.ExecuteNonQuery();
				}
			}
		}

		public void Delete(Int32? activityId)
		{
			using (var connection = new SqlConnection(_connectionString)) {
				connection.Open();
				using (var command = connection.CreateCommand()) {
					command.CommandType = CommandType.StoredProcedure;
					command.CommandText = "[dbo].[GEN_InboundEmailActivity_Delete]";
					command.Parameters.Add(new SqlParameter("@activityId", ReplaceDbNulls(activityId)));
					command.ExecuteNonQuery();
				}
			}
		}

		public ICollection<InboundEmailActivityData> GetAll()
		{
			using (var connection = new SqlConnection(_connectionString)) {
				connection.Open();
				using (var command = connection.CreateCommand()) {
					command.CommandType = CommandType.StoredProcedure;
					command.CommandText = "[dbo].[GEN_InboundEmailActivity_GetAll]";
					var result = new List<InboundEmailActivityData>();
					using (var reader = command.ExecuteReader()) {
						var mapping = GetColumnMapping(reader);
						while (reader.Read()) {
							result.Add(ParseEntity(reader, mapping));
						}
					}

					return result;
				}
			}
		}

		public InboundEmailActivityData Get(int? activityId)
		{
			using (var connection = new SqlConnection(_connectionString)) {
				connection.Open();
				using (var command = connection.CreateCommand()) {
					command.CommandType = CommandType.StoredProcedure;
					command.CommandText = "[dbo].[GEN_InboundEmailActivity_Get]";
					command.Parameters.Add(new SqlParameter("@activityId", ReplaceDbNulls(activityId)));
					using (var reader = command.ExecuteReader()) {
						var mapping = GetColumnMapping(reader);
						if (reader.Read()) {
							return ParseEntity(reader, mapping);
						}
					}

					return null;
				}
			}
		}

		public ICollection<InboundEmailActivityData> GetSpecific(params int[] filter)
		{
			if (filter == null) {
				throw new ArgumentNullException("filter");
			}

			var filterTable = new DataTable();
			filterTable.Columns.Add(new DataColumn("filter", typeof(Int32)) {
				AllowDBNull = false
			});
			foreach (var identifier in filter.Distinct()) {
				var row = filterTable.NewRow();
				row["filter"] = identifier;
				filterTable.Rows.Add(row);
			}

			using (var connection = new SqlConnection(_connectionString)) {
				connection.Open();
				using (var command = connection.CreateCommand()) {
					command.CommandType = CommandType.StoredProcedure;
					command.CommandText = "[dbo].[GEN_InboundEmailActivity_GetFiltered]";
					command.Parameters.Add(new SqlParameter("@Filter", filterTable) {
						SqlDbType = SqlDbType.Structured
					});
					var result = new List<InboundEmailActivityData>();
					using (var reader = command.ExecuteReader()) {
						var mapping = GetColumnMapping(reader);
						while (reader.Read()) {
							result.Add(ParseEntity(reader, mapping));
						}
					}

					return result;
				}
			}
		}

		public void Delete(IEnumerable<Int32> entities)
		{
			if (entities == null) {
				throw new ArgumentNullException("entities");
			}

			var idTable = Int32ListToDataTable(entities);
			using (var connection = new SqlConnection(_connectionString)) {
				connection.Open();
				using (var command = connection.CreateCommand()) {
					command.CommandType = CommandType.StoredProcedure;
					command.CommandText = "[dbo].[GEN_InboundEmailActivity_BulkDelete]";
					command.Parameters.Add(new SqlParameter("@Records", idTable) {
						SqlDbType = SqlDbType.Structured
					});
					command.ExecuteNonQuery();
				}
			}
		}

		private InboundEmailActivityData ParseEntity(SqlDataReader reader, OrdinalColumnMapping mapping)
		{
			var value = new InboundEmailActivityData();
			value.ActivityId = (Int32)reader.GetValue(mapping.ActivityId);
			value.IsHtml = (Boolean)reader.GetValue(mapping.IsHtml);
			var temp = reader.GetValue(mapping.Status);
			if (temp != DBNull.Value) {
				value.Status = (String)temp;
			}

			temp = reader.GetValue(mapping.Sender);
			if (temp != DBNull.Value) {
				value.Sender = (String)temp;
			}

			temp = reader.GetValue(mapping.Subject);
			if (temp != DBNull.Value) {
				value.Subject = (String)temp;
			}

			temp = reader.GetValue(mapping.Body);
			if (temp != DBNull.Value) {
				value.Body = (String)temp;
			}

			return value;
		}

		private DataTable Int32ListToDataTable(IEnumerable<Int32> identifiers)
		{
			var result = new DataTable();
			result.Columns.Add(new DataColumn("Id", typeof(Int32)) {
				AllowDBNull = false
			});
			foreach (var identifier in identifiers) {
				var row = result.NewRow();
				row["Id"] = identifier;
				result.Rows.Add(row);
			}

			return result;
		}

		private static object ReplaceDbNulls(object value)
		{
			if (value is DateTime && (DateTime)value == DateTime.MinValue) {
				return DBNull.Value;
			}

			if (value == null) {
				return DBNull.Value;
			}

			if (value == DBNull.Value) {
				return null;
			}

			return value;
		}

		private static OrdinalColumnMapping GetColumnMapping(SqlDataReader reader)
		{
			return new OrdinalColumnMapping() {
				ActivityId = reader.GetOrdinal("ActivityId"),
				IsHtml = reader.GetOrdinal("IsHtml"),
				Status = reader.GetOrdinal("Status"),
				Sender = reader.GetOrdinal("Sender"),
				Subject = reader.GetOrdinal("Subject"),
				Body = reader.GetOrdinal("Body")
			};
		}

		internal class OrdinalColumnMapping
		{
			public Int32 ActivityId;
			public Int32 IsHtml;
			public Int32 Status;
			public Int32 Sender;
			public Int32 Subject;
			public Int32 Body;
		}
	}
}
