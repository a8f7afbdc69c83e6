namespace Dratavo.HelpDesk.Service.Email.Database.Interface
{
	using System;
	using System.Data;
	using System.Xml.XPath;
	using System.Collections.Generic;
	using System.Data.SqlClient;
	using System.CodeDom.Compiler;

	/// <summary>
	///		Defines methods for a Data Access Layer about ActivityTemplatesData.
	/// </summary>
	public interface IActivityTemplatesDataProvider
	{
		/// <summary>
		///		Get a collection containing all records from the 'ActivityTemplates' table.
		/// </summary>
		System.Collections.Generic.ICollection<ActivityTemplatesData> GetAll();

		/// <summary>
		///		Get zero or more records from the 'ActivityTemplates' table
		///		which match the specified search criteria.
		/// </summary>
		/// <param name="name">
		///		<see langword="null"/> if the 'Name' column value does not narrow the search.
		/// </param>
		System.Collections.Generic.ICollection<ActivityTemplatesData> GetByName(string name);
	}

	/// <summary>
	///		Flags for ignoring columns when performing an update on 'ActivityTemplatesData'.
	/// </summary>
	[GeneratedCode("NG Code Generator", "1.0")]
	[Flags]
	public enum ActivityTemplatesDataColumns : long
	{
		/// <summary>
		///		Ignores no fields during an update.
		/// </summary>
		None = 0,

		/// <summary>
		///		Flag for the 'Id' field.
		/// </summary>
		Id = 1 << 0,

		/// <summary>
		///		Flag for the 'Name' field.
		/// </summary>
		Name = 1 << 1,

		/// <summary>
		///		Flag for the 'Body' field.
		/// </summary>
		Body = 1 << 2,

		/// <summary>
		///		Flag for the 'Assembly' field.
		/// </summary>
		Assembly = 1 << 3,
	}

	/// <summary>
	///		Provides data access methods for the 'ActivityTemplates' table.
	/// </summary>
	[GeneratedCode("NG Code Generator", "1.0")]
	public sealed class ActivityTemplatesDataProvider : IActivityTemplatesDataProvider
	{

		private readonly string _connectionString;

		/// <summary>
		///		Initializes a new instance of the 'ActivityTemplatesDataProvider' class
		///		with a connection string specifying the 'server', 'database', etc., to
		///		connect to.
		/// </summary>
		/// <param name="connectionString">
		///		The connection string specifying the 'server', 'database', username, and
		///		password to use when connecting to the database.  This value cannot be
		///		<see langref="null"/> or <see cref="string.Empty"/>.
		/// </param>
		/// <exception cref="ArgumentNullException">
		///		<paramref name="connectionString"/> is <see langword="null"/>.
		/// </exception>
		public ActivityTemplatesDataProvider(string connectionString)
		{
			if (connectionString == null)
				throw new ArgumentNullException("connectionString");

			this._connectionString = connectionString;
		}

		/// <summary>
		///		Gets a <see cref="ActivityTemplatesData"/> containing data from a record
		///		of the 'ActivityTemplates' table having the specified primary key values.
		/// </summary>
		/// <param name="id">
		///		<see langword="null"/> if the 'Id' column value does not narrow the search.
		/// </param>
		/// <returns>
		///		A <see cref="ActivityTemplatesData"/>.  If no record exists containing
		///		the specified primary key values then <see langword="null"/> is returned.
		/// </returns>
		public ActivityTemplatesData Get(int? id)
		{
			using (SqlConnection conn = new SqlConnection(this._connectionString))
			{
				conn.Open();

				using (SqlCommand comm = conn.CreateCommand())
				{
					comm.CommandType = CommandType.StoredProcedure;
					comm.CommandText = "[dbo].[GEN_ActivityTemplates_Get]";

					comm.Parameters.Add(new SqlParameter("@id", ReplaceDbNulls(id)));

					using (SqlDataReader r = comm.ExecuteReader())
					{
						if (r.Read())
							return this.ParseEntity(r);
					}
				}
			}

			return null;
		}

		/// <summary>
		///		Get a collection containing all records from the 'ActivityTemplates' table.
		/// </summary>
		/// <returns>
		///		If no match were found then <see cref="ICollection"/><see langword="&lt;"/><see cref="ActivityTemplatesData"/><see langword="&gt;"/>
		///		will contain zero items.  If 1 or more matches were encountered then the collection
		///		will contain those items.
		/// </returns>
		public System.Collections.Generic.ICollection<ActivityTemplatesData> GetAll()
		{
			using (SqlConnection conn = new SqlConnection(this._connectionString))
			{
				conn.Open();

				using (SqlCommand comm = conn.CreateCommand())
				{
					comm.CommandType = CommandType.StoredProcedure;
					comm.CommandText = "[dbo].[GEN_ActivityTemplates_GetAll]";

					List<ActivityTemplatesData> returnValue = new List<ActivityTemplatesData>();

					using (SqlDataReader r = comm.ExecuteReader())
					{
						while (r.Read())
							returnValue.Add(this.ParseEntity(r));
					}
					return returnValue;
				}
			}
		}

		/// <summary>
		///		Get zero or more records from the 'ActivityTemplates' table
		///		which match the specified search criteria.
		/// </summary>
		/// <param name="name">
		///		<see langword="null"/> if the 'Name' column value does not narrow the search.
		/// </param>
		/// <returns>
		///		If no match were found then <see cref="ICollection"/><see langword="&lt;"/><see cref="ActivityTemplatesData"/><see langword="&gt;"/>
		///		will contain zero items.  If 1 or more matches were encountered then the collection
		///		will contain those items.
		/// </returns>
		public System.Collections.Generic.ICollection<ActivityTemplatesData> GetByName(string name)
		{
			using (SqlConnection conn = new SqlConnection(this._connectionString))
			{
				conn.Open();

				using (SqlCommand comm = conn.CreateCommand())
				{
					comm.CommandType = CommandType.StoredProcedure;
					comm.CommandText = "[dbo].[GEN_ActivityTemplates_GetByIndex_Name]";

					comm.Parameters.Add(new SqlParameter("@name", ReplaceDbNulls(name)));

					List<ActivityTemplatesData> returnValue = new List<ActivityTemplatesData>();

					using (SqlDataReader r = comm.ExecuteReader())
					{
						while (r.Read())
							returnValue.Add(this.ParseEntity(r));
					}
					return returnValue;
				}
			}
		}

		private ActivityTemplatesData ParseEntity(SqlDataReader reader)
		{
			ActivityTemplatesData returnValue = new ActivityTemplatesData();

			returnValue.Id = (int)reader.GetValue(reader.GetOrdinal("Id"));
			returnValue.Name = (string)reader.GetValue(reader.GetOrdinal("Name"));
			returnValue.Body = (string)reader.GetValue(reader.GetOrdinal("Body"));

			object objAssembly = reader.GetValue(reader.GetOrdinal("Assembly"));
			if (objAssembly != DBNull.Value)
				returnValue.Assembly = (string)objAssembly;

			return returnValue;
		}

		private DataTable Int32ListToDataTable(IEnumerable<int> identifiers)
		{
			DataTable tvp = new DataTable();

			tvp.Columns.Add(new DataColumn("Id", typeof(int)) { AllowDBNull = false });

			foreach (int id in identifiers)
			{
				DataRow row = tvp.NewRow();

				row["Id"] = id;
				tvp.Rows.Add(row);
			}

			return tvp;
		}

		private static object ReplaceDbNulls(object value)
		{
			if((value is DateTime) && (DateTime)value == DateTime.MinValue)
				return DBNull.Value;

			if (value == null)
				return DBNull.Value;

			if (value == DBNull.Value)
				return null;

			return value;
		}
	}
}
