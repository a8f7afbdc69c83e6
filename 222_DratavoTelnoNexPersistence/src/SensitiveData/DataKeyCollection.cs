/*
 * Persists data keys through stored procedures: Create inserts one row and returns the id the
 * procedure writes to an output parameter, and All reads every row into entities. Single-key
 * reads, updates and deletes throw NotSupportedException, so callers can only add keys and list
 * them. Each row is mapped to a DataKey whose creation time is marked as UTC.
 */
using Dratavo.Data.SqlClient;
using Dratavo.TelnoNex.Persistence.Abstractions;
using Dratavo.NetStandard.Abstractions.Entities;
using Dratavo.NetStandard.Entities;
using System;
using System.Collections.Generic;
using System.Data;

namespace Dratavo.TelnoNex.Persistence.SensitiveData
{
    internal sealed class DataKeyCollection : AbstractEntityCollection<IEntity<int, DataKey>, int, DataKey>
    {
#nullable enable

        private readonly IDatabase _database;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataKeyCollection"/> class with the provided <paramref name="database"/>.
        /// </summary>
        /// <param name="database">The database the collection should connect to.</param>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="database"/> is null.</exception>
        public DataKeyCollection(IDatabase database)
        {
            _database = database ?? throw new ArgumentNullException(nameof(database));
        }

#nullable restore

        public override int Create(DataKey data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // DataKeyId is an output parameter, so id is only read after ExecuteNonQuery has run
            // and the procedure has set it.
            var result = _database.StoredProcedures["[dbo].[GEN_DataKey_Insert]"]
                .AddParameter("EncryptionKey", data.EncryptionKey)
                .AddParameter("EncryptionAlgorithmId", data.EncryptionAlgorithm)
                .AddParameter("MasterKeyId", data.MasterKeyId)
                .AddParameter("CreationTime", data.CreationTime)
                .AddParameter("DataKeyId", out var id)
                .ExecuteNonQuery();

            // A returned count other than -1 or 1 throws here, before the output id is read.
            DatabaseUtils.ValidateRecordUpdateResult(result, $"Unable to create '{nameof(DataKey)}' entry.");

            return (int)id;
        }

        public override DataKey? SingleOrDefault(int identifier) => throw new NotSupportedException();

        public override void Update(int identifier, DataKey data) => throw new NotSupportedException();

        public override bool Delete(int identifier) => throw new NotSupportedException();

        /// <summary>
        /// take and skip are not passed to the procedure, so every stored key is returned whatever
        /// paging the caller asks for.
        /// </summary>
        public override IEnumerable<IEntity<int, DataKey>> All(int take, int skip)
        {
            return _database.StoredProcedures["[dbo].[GEN_DataKey_GetAll]"]
                .ExecuteCollection(RecordToDataKey);
        }

        private static IEntity<int, DataKey> RecordToDataKey(IDataRecord record)
        {
#nullable enable
            // SpecifyKind relabels the stored time as UTC without converting it; a row holding
            // 10:00 yields 10:00 with Kind set to Utc.
            var result = new DataKey(
                (byte[])record["EncryptionKey"],
                (short)record["EncryptionAlgorithmId"],
                DateTime.SpecifyKind((DateTime)record["CreationTime"], DateTimeKind.Utc),
                (int?)record["MasterKeyId"]);
#nullable restore

            // The data delegate returns the DataKey already built above, so each row is mapped
            // once here rather than on every access to Data.
            return new Entity<int, DataKey>((int)record["DataKeyId"], () => result);
        }
    }
}
