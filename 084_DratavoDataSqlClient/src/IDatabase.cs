/*
 * Hands out commands built either from SQL text or from a stored procedure name, and exposes
 * StoredProcedures as a by-name view of the latter.
 */
namespace Dratavo.Data.SqlClient
{
    public interface IDatabase
    {
        #region Properties

        StoredProceduresCollection StoredProcedures { get; }

        #endregion

        #region Methods

        ICommand CreateCommand(string text);

        ICommand CreateStoredProcedureCommand(string name);

        #endregion
    }
}
