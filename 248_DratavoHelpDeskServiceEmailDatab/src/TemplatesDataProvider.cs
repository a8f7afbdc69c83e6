namespace Dratavo.HelpDesk.Service.Email.Database.Interface
{
	using System;
	using System.Data;
	using System.Xml.XPath;
	using System.Collections.Generic;
	using System.Data.SqlClient;
	using System.CodeDom.Compiler;

	/// <summary>
	///		Defines methods for a Data Access Layer about TemplatesData.
	/// </summary>
	public interface ITemplatesDataProvider
	{
		/// <summary>
		///		Update a record of the 'Templates' table using
		///		the primary key specified by the <paramref name="value"/> parameter. Only 
		///		columns which are not flagged by the corresponding <paramref name="ignoreColumns"/>
		///		parameter will be updated.
		/// </summary>
		/// <param name="value">
		///		A <see cref="TemplatesData"/> containing the primary key values to update.
		///	</param>
		/// <param name="ignoreColumns">
		///		A bitwise combination of <see cref="TemplatesDataColumns"/> specifying the columns to ignore during
		///		the update.  <see cref="TemplatesDataColumns.None"/> specifies that no columns should be ignored
		///		where as <see cref="TemplatesDataColumns.All"/> specifies that all columns should be ignored. 
		///		<p>
		///			<b>Note:</b>  The primary key columns are included whenever the update command
		///			is performed regardless of this parameter.
		///		</p>
		/// </param>
		void Update(TemplatesData value, TemplatesDataColumns ignoreColumns);


		/// <summary>
		///		Insert a record into the 'Templates' table.
		///	</summary>
		/// <param name="value">
		///		A <see cref="TemplatesData"/> containing the values to insert.
		/// </param>
		void Insert(TemplatesData value);

		/// <summary>
		///		Deletes a record from the 'Templates' table that matches
		///		the specified primary key.
		/// </summary>
		/// <param name="id">
		///		<see langword="null"/> if the 'Id' column value does not narrow the search.
		/// </param>
		void Delete(int? id);

		/// <summary>
		///		Get a collection containing all records from the 'Templates' table.
		/// </summary>
		System.Collections.Generic.ICollection<TemplatesData> GetAll();

		/// <summary>
		///		Get zero or more records from the 'Templates' table
		///		which match the specified search criteria.
		/// </summary>
		/// <param name="name">
		///		<see langword="null"/> if the 'Name' column value does not narrow the search.
		/// </param>
		System.Collections.Generic.ICollection<TemplatesData> GetByName(string name);
	}

	/// <summary>
	///		Flags for ignoring columns when performing an update on 'TemplatesData'.
	/// </summary>
	[GeneratedCode("NG Code Generator", "1.0")]
	[Flags]
	public enum TemplatesDataColumns : long
	{
		/// <summary>
		///		Includes all fields during an update.
		/// </summary>
		All = -1,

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
		///		Flag for the 'Subject' field.
		/// </summary>
		Subject = 1 << 3,

		/// <summary>
		///		Flag for the 'Assembly' field.
		/// </summary>
		Assembly = 1 << 4,
	}

	/// <summary>
	///		Provides data access methods for the 'Templates' table.
	/// </summary>
	[GeneratedCode("NG Code Generator", "1.0")]
	public sealed class TemplatesDataProvider : ITemplatesDataProvider
	{

		private readonly string _connectionString;

		/// <summary>
		///		Initializes a new instance of the 'TemplatesDataProvider' class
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
		public TemplatesDataProvider(string connectionString)
		{
			if (connectionString == null)
				throw new ArgumentNullException("connectionString");

			this._connectionString = connectionString;
		}

		/// <summary>
		///		Update a record of the 'Templates' table using
		///		the primary key specified by the <paramref name="value"/> parameter. Only 
		///		columns which are not flagged by the corresponding <paramref name="ignoreColumns"/>
		///		parameter will be updated.
		/// </summary>
		/// <param name="value">
		///		A <see cref="TemplatesData"/> containing the primary key values to update.
		///	</param>
		/// <param name="ignoreColumns">
		///		A bitwise combination of <see cref="TemplatesDataColumns"/> specifying the columns to ignore during
		///		the update.  <see cref="TemplatesDataColumns.None"/> specifies that no columns should be ignored
		///		where as <see cref="TemplatesDataColumns.All"/> specifies that all columns should be ignored. 
		///		<p>
		///			<b>Note:</b>  The primary key columns are included whenever the update command
		///			is performed regardless of this parameter.
		///		</p>
		/// </param>
		public void Update(TemplatesData value, TemplatesDataColumns ignoreColumns)
		{
			if (value == null)
				throw new ArgumentNullException("value");

			using (SqlConnection conn = new SqlConnection(this._connectionString))
			{
				conn.Open();

				using (SqlCommand comm = conn.CreateCommand())
				{
					comm.CommandType = CommandType.StoredProcedure;
					comm.CommandText = "GEN_Templates_Update";

					comm.Parameters.Add(new SqlParameter("@Id", ReplaceDbNulls(value.Id)) { SqlDbType = SqlDbType.Int });
					comm.Parameters.Add(new SqlParameter("@Name", ReplaceDbNulls(value.Name)) { SqlDbType = SqlDbType.NVarChar });
					comm.Parameters.Add(new SqlParameter("@NameHasValue", ((ignoreColumns & TemplatesDataColumns.Name) == TemplatesDataColumns.Name) ? 0 : 1));
					comm.Parameters.Add(new SqlParameter("@Body", ReplaceDbNulls(value.Body)) { SqlDbType = SqlDbType.NVarChar });
					comm.Parameters.Add(new SqlParameter("@BodyHasValue", ((ignoreColumns & TemplatesDataColumns.Body) == TemplatesDataColumns.Body) ? 0 : 1));
					comm.Parameters.Add(new SqlParameter("@Subject", ReplaceDbNulls(value.Subject)) { SqlDbType = SqlDbType.NVarChar });
					comm.Parameters.Add(new SqlParameter("@SubjectHasValue", ((ignoreColumns & TemplatesDataColumns.Subject) == TemplatesDataColumns.Subject) ? 0 : 1));
					comm.Parameters.Add(new SqlParameter("@Assembly", ReplaceDbNulls(value.Assembly)) { SqlDbType = SqlDbType.NVarChar });
					comm.Parameters.Add(new SqlParameter("@AssemblyHasValue", ((ignoreColumns & TemplatesDataColumns.Assembly) == TemplatesDataColumns.Assembly) ? 0 : 1));
					comm.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		///		Insert a record into the 'Templates' table.
		///	</summary>
		/// <param name="value">
		///		A <see cref="TemplatesData"/> containing the values to insert.
		/// </param>
		public void Insert(TemplatesData value)
		{
			if(value == null)
				throw new ArgumentNullException("value");

			using (SqlConnection conn = new SqlConnection(this._connectionString))
			{
				conn.Open();

				using (SqlCommand comm = conn.CreateCommand())
				{
					comm.CommandType = CommandType.StoredProcedure;
					comm.CommandText = "[dbo].[GEN_Templates_Insert]";

					comm.Parameters.Add(new SqlParameter("@Name", ReplaceDbNulls(value.Name)) { SqlDbType = SqlDbType.NVarChar });
					comm.Parameters.Add(new SqlParameter("@Body", ReplaceDbNulls(value.Body)) { SqlDbType = SqlDbType.NVarChar });
					comm.Parameters.Add(new SqlParameter("@Subject", ReplaceDbNulls(value.Subject)) { SqlDbType = SqlDbType.NVarChar });
					comm.Parameters.Add(new SqlParameter("@Assembly", ReplaceDbNulls(value.Assembly)) { SqlDbType = SqlDbType.NVarChar });

					SqlParameter paramId = new SqlParameter("@Id", System.Data.SqlDbType.Int);
					paramId.Size = int.MaxValue;
					paramId.Direction = System.Data.ParameterDirection.Output;
					comm.Parameters.Add(paramId);
					comm.ExecuteNonQuery();
					value.Id = (int)ReplaceDbNulls(paramId.Value);
				}
			}
		}

		/// <summary>
		///		Deletes a record from the 'Templates' table that matches
		///		the specified primary key.
		/// </summary>
		/// <param name="id">
		///		<see langword="null"/> if the 'Id' column value does not narrow the search.
		/// </param>
		public void Delete(int? id)
		{
			using (SqlConnection conn = new SqlConnection(this._connectionString))
			{
				conn.Open();

				using (SqlCommand comm = conn.CreateCommand())
				{
					comm.CommandType = CommandType.StoredProcedure;
					comm.CommandText = "[dbo].[GEN_Templates_Delete]";

					comm.Parameters.Add(new SqlParameter("@id", ReplaceDbNulls(id)));
					comm.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		///		Get a collection containing all records from the 'Templates' table.
		/// </summary>
		/// <returns>
		///		If no match were found then <see cref="ICollection"/><see langword="&lt;"/><see cref="TemplatesData"/><see langword="&gt;"/>
		///		will contain zero items.  If 1 or more matches were encountered then the collection
		///		will contain those items.
		/// </returns>
		public System.Collections.Generic.ICollection<TemplatesData> GetAll()
		{
			using (SqlConnection conn = new SqlConnection(this._connectionString))
			{
				conn.Open();

				using (SqlCommand comm = conn.CreateCommand())
				{
					comm.CommandType = CommandType.StoredProcedure;
					comm.CommandText = "[dbo].[GEN_Templates_GetAll]";

					List<TemplatesData> returnValue = new List<TemplatesData>();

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
		///		Gets a <see cref="TemplatesData"/> containing data from a record
		///		of the 'Templates' table having the specified primary key values.
		/// </summary>
		/// <param name="id">
		///		<see langword="null"/> if the 'Id' column value does not narrow the search.
		/// </param>
		/// <returns>
		///		A <see cref="TemplatesData"/>.  If no record exists containing
		///		the specified primary key values then <see langword="null"/> is returned.
		/// </returns>
		public TemplatesData Get(int? id)
		{
			using (SqlConnection conn = new SqlConnection(this._connectionString))
			{
				conn.Open();

				using (SqlCommand comm = conn.CreateCommand())
				{
					comm.CommandType = CommandType.StoredProcedure;
					comm.CommandText = "[dbo].[GEN_Templates_Get]";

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
		///		Get zero or more records from the 'Templates' table
		///		which match the specified search criteria.
		/// </summary>
		/// <param name="name">
		///		<see langword="null"/> if the 'Name' column value does not narrow the search.
		/// </param>
		/// <returns>
		///		If no match were found then <see cref="ICollection"/><see langword="&lt;"/><see cref="TemplatesData"/><see langword="&gt;"/>
		///		will contain zero items.  If 1 or more matches were encountered then the collection
		///		will contain those items.
		/// </returns>
		public System.Collections.Generic.ICollection<TemplatesData> GetByName(string name)
		{
			using (SqlConnection conn = new SqlConnection(this._connectionString))
			{
				conn.Open();

				using (SqlCommand comm = conn.CreateCommand())
				{
					comm.CommandType = CommandType.StoredProcedure;
					comm.CommandText = "[dbo].[GEN_Templates_GetByIndex_Name]";

					comm.Parameters.Add(new SqlParameter("@name", ReplaceDbNulls(name)));

					List<TemplatesData> returnValue = new List<TemplatesData>();

					using (SqlDataReader r = comm.ExecuteReader())
					{
						while (r.Read())
							returnValue.Add(this.ParseEntity(r));
					}
					return returnValue;
				}
			}
		}

		private TemplatesData ParseEntity(SqlDataReader reader)
		{
			TemplatesData returnValue = new TemplatesData();

			returnValue.Id = (int)reader.GetValue(reader.GetOrdinal("Id"));
			returnValue.Name = (string)reader.GetValue(reader.GetOrdinal("Name"));
			returnValue.Body = (string)reader.GetValue(reader.GetOrdinal("Body"));
			returnValue.Subject = (string)reader.GetValue(reader.GetOrdinal("Subject"));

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
