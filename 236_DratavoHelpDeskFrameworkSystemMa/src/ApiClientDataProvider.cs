using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.HelpDesk.Framework.SystemManagement.Database.Interface
{

	/// <summary />
	[GeneratedCode("NG Code Generator", "1.0")]
	public sealed class ApiClientDataProvider : IApiClientDataProvider
    {
		private readonly string _connectionString;

		/// <summary />
		public ApiClientDataProvider(string connectionString)
		{
			if (connectionString == null)
				throw new ArgumentNullException(nameof(connectionString));

			_connectionString = connectionString;
		}

		/// <summary>
		///		
		/// </summary>
		public void Insert(ApiClientData value)
		{
			if (value == null)
				throw new ArgumentNullException(nameof(value));

			using(var c = new SqlConnection(_connectionString))
			{
				c.Open();
				using(var cmd = c.CreateCommand())
				{
					cmd.CommandType = CommandType.StoredProcedure;
					cmd.CommandText = "[dbo].[GEN_ApiClient_Insert]";
					cmd.Parameters.Add(new SqlParameter("@Name", ReplaceDbNulls(value.Name)) { SqlDbType = SqlDbType.NVarChar });
					cmd.Parameters.Add(new SqlParameter("@ClientId", ReplaceDbNulls(value.ClientId)) { SqlDbType = SqlDbType.NVarChar });
					cmd.Parameters.Add(new SqlParameter("@ClientSecret", ReplaceDbNulls(value.ClientSecret)) { SqlDbType = SqlDbType.NVarChar });
					cmd.Parameters.Add(new SqlParameter("@CreationUserId", ReplaceDbNulls(value.CreationUserId)) { SqlDbType = SqlDbType.Int });
					cmd.Parameters.Add(new SqlParameter("@RedirectUri", ReplaceDbNulls(value.RedirectUri)) { SqlDbType = SqlDbType.NVarChar });
					var IdOutput = new SqlParameter("@Id", SqlDbType.Int) { Size = Int32.MaxValue };
					IdOutput.Direction = ParameterDirection.Output;
					cmd.Parameters.Add(IdOutput);
					cmd.ExecuteNonQuery();
					value.Id = (int )ReplaceDbNulls(IdOutput.Value);
					
				}
			}
		}

		/// <summary>
		///		
		/// </summary>
		public async Task<int> InsertAsync(ApiClientData value, CancellationToken cancellationToken)
		{
			if (value == null)
				throw new ArgumentNullException(nameof(value));

			int result = 1;
			using(var connection = new SqlConnection(_connectionString))
			{
				await connection.OpenAsync(cancellationToken);
				using(var command = connection.CreateCommand())
				{
					command.CommandType = CommandType.StoredProcedure;
					command.CommandText = "[dbo].[GEN_ApiClient_Insert]";
					command.Parameters.Add(new SqlParameter("@Name", ReplaceDbNulls(value.Name)) { SqlDbType = SqlDbType.NVarChar });
					command.Parameters.Add(new SqlParameter("@ClientId", ReplaceDbNulls(value.ClientId)) { SqlDbType = SqlDbType.NVarChar });
					command.Parameters.Add(new SqlParameter("@ClientSecret", ReplaceDbNulls(value.ClientSecret)) { SqlDbType = SqlDbType.NVarChar });
					command.Parameters.Add(new SqlParameter("@CreationUserId", ReplaceDbNulls(value.CreationUserId)) { SqlDbType = SqlDbType.Int });
					command.Parameters.Add(new SqlParameter("@RedirectUri", ReplaceDbNulls(value.RedirectUri)) { SqlDbType = SqlDbType.NVarChar });
					var IdOutput = new SqlParameter("@Id", SqlDbType.Int) { Size = Int32.MaxValue };
					IdOutput.Direction = ParameterDirection.Output;
					command.Parameters.Add(IdOutput);
					result = await command.ExecuteNonQueryAsync(cancellationToken);
					value.Id = (int )ReplaceDbNulls(IdOutput.Value);
					
				}
			}

			return result;
		}

		/// <summary />
		public void Delete(int? id)
		{
			using (var c = new SqlConnection(_connectionString))
			{
				c.Open();
				using (var cmd = c.CreateCommand())
				{
					cmd.CommandType = CommandType.StoredProcedure;
					cmd.CommandText = "[dbo].[GEN_ApiClient_Delete]";
					cmd.Parameters.Add(new SqlParameter("@id", ReplaceDbNulls(id)));
					cmd.ExecuteNonQuery();
				}
			}
		}

		/// <summary />
		public async Task<int> DeleteAsync(int? id, CancellationToken cancellationToken)
		{
			var result = 1;
			using (var connection = new SqlConnection(_connectionString))
			{
				await connection.OpenAsync(cancellationToken);
				using (var command = connection.CreateCommand())
				{
					command.CommandType = CommandType.StoredProcedure;
					command.CommandText = "[dbo].[GEN_ApiClient_Delete]";
					command.Parameters.Add(new SqlParameter("@id", ReplaceDbNulls(id)));
					result = await command.ExecuteNonQueryAsync(cancellationToken);
				}
			}
			return result;
		}
		/// <summary />
		public ICollection<ApiClientData> GetAll()
		{
			using (var c = new SqlConnection(_connectionString))
			{
				c.Open();
				using (var cmd = c.CreateCommand())
				{
					cmd.CommandType = CommandType.StoredProcedure;
					cmd.CommandText = "[dbo].[GEN_ApiClient_GetAll]";

					var result = new List<ApiClientData>();
					using (var reader = cmd.ExecuteReader())
					{
						var mapping = GetColumnMapping(reader);
						while (reader.Read())
						{
							result.Add(ParseEntity(reader, mapping));
						}
					}
					return result;
				}
			}
		}

		/// <summary />
		public async Task<IEnumerable<ApiClientData>> GetAllAsync(CancellationToken cancellationToken)
		{
			using (var connection = new SqlConnection(_connectionString))
			{
				await connection.OpenAsync(cancellationToken);
				using (var command = connection.CreateCommand())
				{
					command.CommandType = CommandType.StoredProcedure;
					command.CommandText = "[dbo].[GEN_ApiClient_GetAll]";

					var result = new List<ApiClientData>();
					using (var reader = await command.ExecuteReaderAsync(cancellationToken))
					{
						var mapping = GetColumnMapping(reader);
						while (await reader.ReadAsync(cancellationToken))
						{
							result.Add(ParseEntity(reader, mapping));
						}
					}
					return result;
				}
			}
		}

		/// <summary />
		public ApiClientData Get(int? id)
		{
			using (var c = new SqlConnection(_connectionString))
			{
				c.Open();
				using (var cmd = c.CreateCommand())
				{
					cmd.CommandType = CommandType.StoredProcedure;
					cmd.CommandText = "[dbo].[GEN_ApiClient_Get]";
					cmd.Parameters.Add(new SqlParameter("@id", ReplaceDbNulls(id)));

					using (var reader = cmd.ExecuteReader())
					{
						var mapping = GetColumnMapping(reader);
						if (reader.Read())
						{
							return ParseEntity(reader, mapping);
						}
					}
				}
			}
			return null;
		}

		/// <summary />
		public async Task<ApiClientData> GetAsync(int? id, CancellationToken cancellationToken)
		{
			using (var connection = new SqlConnection(_connectionString))
			{
				await connection.OpenAsync(cancellationToken);
				using (var command = connection.CreateCommand())
				{
					command.CommandType = CommandType.StoredProcedure;
					command.CommandText = "[dbo].[GEN_ApiClient_Get]";
					command.Parameters.Add(new SqlParameter("@id", ReplaceDbNulls(id)));

					using (var reader = await command.ExecuteReaderAsync(cancellationToken))
					{
						var mapping = GetColumnMapping(reader);
						if (await reader.ReadAsync(cancellationToken))
						{
							return ParseEntity(reader, mapping);
						}
					}
				}
			}
			return null;
		}
		/// <summary />
		public ICollection<ApiClientData> GetByClientId(string clientId)
		{
			using (var c = new SqlConnection(_connectionString))
			{
				c.Open();
				using (var cmd = c.CreateCommand())
				{
					cmd.CommandType = CommandType.StoredProcedure;
					cmd.CommandText = "[dbo].[GEN_ApiClient_GetByIndex_ClientId]";
					cmd.Parameters.Add(new SqlParameter("@clientId", ReplaceDbNulls(clientId)));

					var result = new List<ApiClientData>();
					using (var reader = cmd.ExecuteReader())
					{
						var mapping = GetColumnMapping(reader);
						while (reader.Read())
						{
							result.Add(ParseEntity(reader, mapping));
						}
					}
					return result;
				}
			}
		}

		/// <summary />
		public async Task<IEnumerable<ApiClientData>> GetByClientIdAsync(string clientId, CancellationToken cancellationToken)
		{
			using (var connection = new SqlConnection(_connectionString))
			{
				await connection.OpenAsync(cancellationToken);
				using (var command = connection.CreateCommand())
				{
					command.CommandType = CommandType.StoredProcedure;
					command.CommandText = "[dbo].[GEN_ApiClient_GetByIndex_ClientId]";
					command.Parameters.Add(new SqlParameter("@clientId", ReplaceDbNulls(clientId)));

					var result = new List<ApiClientData>();
					using (var reader = await command.ExecuteReaderAsync(cancellationToken))
					{
						var mapping = GetColumnMapping(reader);
						while (await reader.ReadAsync(cancellationToken))
						{
							result.Add(ParseEntity(reader, mapping));
						}
					}
					return result;
				}
			}
		}

		private ApiClientData ParseEntity(SqlDataReader reader, OrdinalColumnMapping mapping)
		{
			var result = new ApiClientData();
			result.Id = (int )reader.GetValue(mapping.Id);
			result.Name = (string )reader.GetValue(mapping.Name);
			result.ClientId = (string )reader.GetValue(mapping.ClientId);
			result.ClientSecret = (string )reader.GetValue(mapping.ClientSecret);
			var nullableValue = reader.GetValue(mapping.CreationUserId);
			if (nullableValue != DBNull.Value)
				result.CreationUserId = (int? )nullableValue;
			nullableValue = reader.GetValue(mapping.RedirectUri);
			if (nullableValue != DBNull.Value)
				result.RedirectUri = (string )nullableValue;
			return result;
		}

		// ReSharper disable once UnusedMethodReturnValue.Local
		private DataTable Int32ListToDataTable(IEnumerable<int> identifiers)
		{
			DataTable result = new DataTable();
			result.Columns.Add(new DataColumn("Id", typeof(int)) { AllowDBNull = false });
			foreach (var id in identifiers)
			{
				var newId = result.NewRow();
				newId["Id"] = id;
				result.Rows.Add(newId);
			}
			return result;
		}

		private static object ReplaceDbNulls(object value)
		{
			if ((value is DateTime && (DateTime )value == DateTime.MinValue))
				return DBNull.Value;
			if (value == null)
				return DBNull.Value;
			if (value == DBNull.Value)
				return null;

			return value;
		}

		internal class OrdinalColumnMapping
		{
			public int Id;
			public int Name;
			public int ClientId;
			public int ClientSecret;
			public int CreationUserId;
			public int RedirectUri;
		}

		private static OrdinalColumnMapping GetColumnMapping(SqlDataReader reader)
		{
			return new OrdinalColumnMapping()
			{
				Id = reader.GetOrdinal("Id"),
				Name = reader.GetOrdinal("Name"),
				ClientId = reader.GetOrdinal("ClientId"),
				ClientSecret = reader.GetOrdinal("ClientSecret"),
				CreationUserId = reader.GetOrdinal("CreationUserId"),
				RedirectUri = reader.GetOrdinal("RedirectUri"),
			};
			
		}
	}
}
