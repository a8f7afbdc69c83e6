/*
 * Stores named text settings in the database, keyed by setting name. Create and Update both go
 * through the private Set helper, which sends a one-row table-valued parameter to a bulk-modify
 * procedure, so creating and updating a setting follow the same path. Reads and deletes call their
 * own procedures by name, and listing all settings is not supported.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Dratavo.Data.SqlClient;
using Dratavo.TelnoNex.Persistence.Abstractions;
using Dratavo.NetStandard.Abstractions.Entities;
using Dratavo.NetStandard.Entities;

namespace Dratavo.TelnoNex.Persistence.Auxiliary
{
	internal sealed class SettingCollection : AbstractEntityCollection<Setting>
	{
		/// <summary>
		/// Set enforces this limit through the Name DataColumn: a name longer than 80 characters
		/// makes the row add throw before any database call.
		/// </summary>
		public const int NameMaxLength = 80;

		/// <summary>
		/// Set enforces this limit on the setting value in the same way: a value over 16000
		/// characters fails before the procedure runs.
		/// </summary>
		private const int MaxDataSize = 16000;

		private readonly IDatabase _database;

		public SettingCollection(IDatabase database)
		{
			_database = database ?? throw new ArgumentNullException(nameof(database));
		}

		public override string Create(Setting data)
		{
			if (data == null)
			{
				throw new ArgumentNullException(nameof(data));
			}

			Set(data);

			return data.Name;
		}

		public override Setting SingleOrDefault(string identifier)
		{
			if (string.IsNullOrWhiteSpace(identifier))
			{
				throw new ArgumentException(nameof(identifier));
			}

			// The returned Setting reuses the requested name; only the Data column is read from
			// the record.
			return _database
				.StoredProcedures["[dbo].[GEN_Settings_Get]"]
				.AddParameter("Name", identifier)
				.ExecuteRecord(r => new Setting(identifier, (string)r["Data"]));
		}

		public override void Update(string identifier, Setting data)
		{
			if (string.IsNullOrWhiteSpace(identifier))
			{
				throw new ArgumentException(nameof(identifier));
			}
			if (data == null)
			{
				throw new ArgumentNullException(nameof(data));
			}
			// Set writes by data.Name alone, so the identifier must match it exactly (a
			// case-sensitive comparison) or a different setting would be changed.
			if (!identifier.Equals(data.Name))
			{
				throw new InvalidOperationException();
			}

			Set(data);
		}

		public override bool Delete(string identifier)
		{
			if (string.IsNullOrWhiteSpace(identifier))
			{
				throw new ArgumentException(nameof(identifier));
			}

			int result =
				_database
					.StoredProcedures["[dbo].[GEN_Settings_Delete]"]
					.AddParameter("Name", identifier)
					.ExecuteNonQuery();
			// A result of 1 means one row was removed, and -1 means the procedure reported no row
			// count; 0 or any other count returns false.
			return result == 1 || result == -1;
		}

		public override IEnumerable<IEntity<Setting>> All(int take, int skip)
		{
			throw new NotSupportedException();
		}

		private void Set(Setting data)
		{
			using (var parameter = new DataTable())
			{
				parameter.Columns.AddRange(new[]
				{
					new DataColumn(nameof(data.Name), typeof(string)) { MaxLength = NameMaxLength },
					new DataColumn("Data", typeof(string)) { MaxLength = MaxDataSize }
				});
				// Each call sends exactly one row, and the table is disposed once the command has
				// run.
				parameter.Rows.Add(data.Name, data.Value);

				ICommand command = _database.StoredProcedures["[dbo].[GEN_Settings_BulkModify]"];
				command.Parameters.Add("Records", parameter, SqlDbType.Structured);

				DatabaseUtils.ValidateRecordUpdateResult(command.ExecuteNonQuery(), "Settings modification failed.");
			}
		}
	}
}
