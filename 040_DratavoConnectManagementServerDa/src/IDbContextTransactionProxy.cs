using System;

namespace Dratavo.Connect.ManagementServer.Database
{
    /// <summary>
    /// Disposable so the transaction is released when the proxy's scope ends, whether or not Commit
    /// ran.
    /// </summary>
    public interface IDbContextTransactionProxy : IDisposable
    {
        /// <summary>
        /// Commit the current transaction
        /// </summary>
        void Commit();

        /// <summary>
        /// Rollback the current transaction
        /// </summary>
        void Rollback();
    }
}
