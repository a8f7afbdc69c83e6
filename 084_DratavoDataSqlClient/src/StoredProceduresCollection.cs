/*
 * Lets stored procedures be reached by name, as StoredProcedures["name"]. Each access calls the
 * database's CreateStoredProcedureCommand again, and nothing is cached here.
 */
using System;

namespace Dratavo.Data.SqlClient
{
    public class StoredProceduresCollection
    {
        #region Fields

        private readonly IDatabase _database;

        #endregion

        #region Constructor(s)

        public StoredProceduresCollection(IDatabase database)
        {
            _database = database ?? throw new ArgumentNullException(nameof(database));
        }

        #endregion

        #region Indexers

        public ICommand this[string name] => _database.CreateStoredProcedureCommand(name);

        #endregion
    }
}
