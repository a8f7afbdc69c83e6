namespace Dratavo.HelpDesk.Service.Email.Database.Interface
{
	using System;
	using System.Data;
	using System.Xml.XPath;
	using System.Collections.Generic;
	using System.Data.SqlClient;
	using System.CodeDom.Compiler;

	/// <summary>
	///		Defines methods for a Data Access Layer about LayoutTemplatesData.
	/// </summary>
	public interface ILayoutTemplatesDataProvider
	{
		/// <summary>
		///		Get a collection containing all records from the 'LayoutTemplates' table.
		/// </summary>
		System.Collections.Generic.ICollection<LayoutTemplatesData> GetAll();

		/// <summary>
		///		Get zero or more records from the 'LayoutTemplates' table
		///		which match the specified search criteria.
		/// </summary>
		/// <param name="name">
		///		<see langword="null"/> if the 'Name' column value does not narrow the search.
		/// </param>
		System.Collections.Generic.ICollection<LayoutTemplatesData> GetByName(string name);
	}

	/// <summary>
	///		Provides data access methods for the 'LayoutTemplates' table.
	/// </summary>
	[GeneratedCode("NG Code Generator", "1.0")]
	public sealed class LayoutTemplatesDataProvider : ILayoutTemplatesDataProvider
	{

		private readonly string _connectionString;

		/// <summary>
		///		Initializes a new instance of the 'LayoutTemplatesDataProvider' class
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
		public LayoutTemplatesDataProvider(string connectionString)
		{
			if (connectionString == null)
				throw new ArgumentNullException("connectionString");

			this._connectionString = connectionString;
		}

		/// <summary>
		///		Get a collection containing all records from the 'LayoutTemplates' table.
		/// </summary>
		/// <returns>
		///		If no match were found then <see cref="ICollection"/><see langword="&lt;"/><see cref="LayoutTemplatesData"/><see langword="&gt;"/>
		///		will contain zero items.  If 1 or more matches were encountered then the collection
		///		will contain those items.
		/// </returns>
		public System.Collections.Generic.ICollection<LayoutTemplatesData> GetAll()
		{
			using (SqlConnection conn = new SqlConnection(this._connectionString))
			{
				conn.Open();

				using (SqlCommand comm = conn.CreateCommand())
				{
					comm.CommandType = CommandType.StoredProcedure;
					comm.CommandText = "[dbo].[GEN_LayoutTemplates_GetAll]";

					List<LayoutTemplatesData> returnValue = new List<LayoutTemplatesData>();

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
		///		Get zero or more records from the 'LayoutTemplates' table
		///		which match the specified search criteria.
		/// </summary>
		/// <param name="name">
		///		<see langword="null"/> if the 'Name' column value does not narrow the search.
		/// </param>
		/// <returns>
		///		If no match were found then <see cref="ICollection"/><see langword="&lt;"/><see cref="LayoutTemplatesData"/><see langword="&gt;"/>
		///		will contain zero items.  If 1 or more matches were encountered then the collection
		///		will contain those items.
		/// </returns>
		public System.Collections.Generic.ICollection<LayoutTemplatesData> GetByName(string name)
		{
			using (SqlConnection conn = new SqlConnection(this._connectionString))
			{
				conn.Open();

				using (SqlCommand comm = conn.CreateCommand())
				{
					comm.CommandType = CommandType.StoredProcedure;
					comm.CommandText = "[dbo].[GEN_LayoutTemplates_GetByIndex_Name]";

					comm.Parameters.Add(new SqlParameter("@name", ReplaceDbNulls(name)));

					List<LayoutTemplatesData> returnValue = new List<LayoutTemplatesData>();

					using (SqlDataReader r = comm.ExecuteReader())
					{
						while (r.Read())
							returnValue.Add(this.ParseEntity(r));
					}
					return returnValue;
				}
			}
		}


		private LayoutTemplatesData ParseEntity(SqlDataReader reader)
		{
			return new LayoutTemplatesData {
				Id = (int)reader.GetValue(reader.GetOrdinal("Id")),
				Name = (string)reader.GetValue(reader.GetOrdinal("Name")),
				Body = (string)reader.GetValue(reader.GetOrdinal("Body"))
			};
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
