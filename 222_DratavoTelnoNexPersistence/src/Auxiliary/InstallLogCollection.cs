/*
 * Writes install log entries to the database through the InstallLog_Add stored procedure. Create
 * is the only working operation: reading, updating, deleting and listing all throw
 * NotSupportedException. The database handle must be given at construction and cannot be null.
 */
using System;
using System.Collections.Generic;
using Dratavo.Data.SqlClient;
using Dratavo.TelnoNex.Persistence.Abstractions;
using Dratavo.NetStandard.Abstractions.Entities;
using Dratavo.NetStandard.Entities;

namespace Dratavo.TelnoNex.Persistence.Auxiliary
{
	internal sealed class InstallLogCollection : AbstractEntityCollection<InstallLog>
	{
		private readonly IDatabase _database;

		public InstallLogCollection(IDatabase database)
		{
			_database = database ?? throw new ArgumentNullException(nameof(database));
		}

		public override string Create(InstallLog data)
		{
			if (data == null)
			{
				throw new ArgumentNullException(nameof(data));
			}

			_database
				.StoredProcedures["[dbo].[InstallLog_Add]"]
				.AddParameter("Severity", data.Severity)
				.AddParameter("ResTxt", data.Text)
				.AddParameter("Category", data.EventClass)
				.AddParameter("UserName", data.Login)
				.AddParameter("Message", data.LogEvent)
				.ExecuteNonQuery();

			// Returns null instead of an identifier because no key is read back from the
			// procedure, so callers of Create must not use its result.
			return null;
		}

		public override InstallLog SingleOrDefault(string identifier)
		{
			throw new NotSupportedException();
		}

		public override void Update(string identifier, InstallLog data)
		{
			throw new NotSupportedException();
		}

		public override bool Delete(string identifier)
		{
			throw new NotSupportedException();
		}

		public override IEnumerable<IEntity<InstallLog>> All(int take, int skip)
		{
			throw new NotSupportedException();
		}
	}
}
