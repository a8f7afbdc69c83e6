using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Dratavo.HelpDesk.Service.Activity.Database.Interface
{
	[System.CodeDom.Compiler.GeneratedCode("NG Code Generator", "1.0")]
	public sealed partial class NoteActivityDataProvider : INoteActivityDataProvider, IActivityTypeDataProvider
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
			Insert((NoteActivityData)value);
		}

		public void Update(IActivityTypeData value)
		{
			Update((NoteActivityData)value, NoteActivityDataColumns.None);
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

	public sealed partial class NoteActivityDataProvider
	{
		private readonly string _connectionString;

		public NoteActivityDataProvider(string connectionString)
		{
			if (connectionString == null) {
				throw new ArgumentNullException("connectionString");
			}

			_connectionString = connectionString;
		}

		public void Update(NoteActivityData value, NoteActivityDataColumns ignoreColumns)
		{
			if (value == null) {
				throw new ArgumentNullException("value");
			}

			using (var connection = new SqlConnection(_connectionString)) {
				connection.Open();
				using (var command = connection.CreateCommand()) {
					command.CommandType = CommandType.StoredProcedure;
					command.CommandText = "GEN_NoteActivity_Update";
					command.Parameters.Add(new SqlParameter("@ActivityId", ReplaceDbNulls(value.ActivityId)) {
						SqlDbType = SqlDbType.Int
					});
					command.Parameters.Add(new SqlParameter("@IsPrivate", ReplaceDbNulls(value.IsPrivate)) {
						SqlDbType = SqlDbType.Bit
					});
					command.Parameters.Add(new SqlParameter("@IsPrivateHasValue", ((ignoreColumns & NoteActivityDataColumns.IsPrivate) == NoteActivityDataColumns.IsPrivate ? 0 : 1)));
					command.Parameters.Add(new SqlParameter("@NoteText", ReplaceDbNulls(value.NoteText)) {
						SqlDbType = SqlDbType.NVarChar
					});
					command.Parameters.Add(new SqlParameter("@NoteTextHasValue", ((ignoreColumns & NoteActivityDataColumns.NoteText) == NoteActivityDataColumns.NoteText ? 0 : 1)));
					command.ExecuteNonQuery();
				}
			}
		}

		public void Insert(NoteActivityData value)
		{
			if (value == null) {
				throw new ArgumentNullException("value");
			}

			using (var connection = new SqlConnection(_connectionString)) {
				connection.Open();
				using (var command = connection.CreateCommand()) {
					command.CommandType = CommandType.StoredProcedure;
					command.CommandText = "[dbo].[GEN_NoteActivity_Insert]";
					command.Parameters.Add(new SqlParameter("@ActivityId", ReplaceDbNulls(value.ActivityId)) {
						SqlDbType = SqlDbType.Int
					});
					command.Parameters.Add(new SqlParameter("@IsPrivate", ReplaceDbNulls(value.IsPrivate)) {
						SqlDbType = SqlDbType.Bit
					});
					command.Parameters.Add(new SqlParameter("@NoteText", ReplaceDbNulls(value.NoteText)) {
						SqlDbType = SqlDbType.NVarChar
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
					command.CommandText = "[dbo].[GEN_NoteActivity_Delete]";
					command.Parameters.Add(new SqlParameter("@activityId", ReplaceDbNulls(activityId)));
					command.ExecuteNonQuery();
				}
			}
		}

		public NoteActivityData Get(int? activityId)
		{
			using (var connection = new SqlConnection(_connectionString)) {
				connection.Open();
				using (var command = connection.CreateCommand()) {
					command.CommandType = CommandType.StoredProcedure;
					command.CommandText = "[dbo].[GEN_NoteActivity_Get]";
					command.Parameters.Add(new SqlParameter("@activityId", ReplaceDbNulls(activityId)));
					using (var reader = command.ExecuteReader()) {
						if (reader.Read()) {
							return ParseEntity(reader);
						}
					}

					return null;
				}
			}
		}

		public ICollection<NoteActivityData> GetSpecific(params int[] filter)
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
					command.CommandText = "[dbo].[GEN_NoteActivity_GetFiltered]";
					command.Parameters.Add(new SqlParameter("@Filter", filterTable) {
						SqlDbType = SqlDbType.Structured
					});
					var result = new List<NoteActivityData>();
					using (var reader = command.ExecuteReader()) {
						while (reader.Read()) {
							result.Add(ParseEntity(reader));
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
					command.CommandText = "[dbo].[GEN_NoteActivity_BulkDelete]";
					command.Parameters.Add(new SqlParameter("@Records", idTable) {
						SqlDbType = SqlDbType.Structured
					});
					command.ExecuteNonQuery();
				}
			}
		}

		private NoteActivityData ParseEntity(SqlDataReader reader)
		{
			var value = new NoteActivityData();
			value.ActivityId = (Int32)reader.GetValue(reader.GetOrdinal("ActivityId"));
			value.IsPrivate = (Boolean)reader.GetValue(reader.GetOrdinal("IsPrivate"));
			value.NoteText = (String)reader.GetValue(reader.GetOrdinal("NoteText"));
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
	}
}
