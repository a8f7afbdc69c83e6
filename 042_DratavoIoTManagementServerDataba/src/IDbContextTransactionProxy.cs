/*
 * Minimal transaction wrapper that commits or rolls back, and releases the transaction when
 * disposed.
 */
using System;

namespace Dratavo.IoT.ManagementServer.Database;
public interface IDbContextTransactionProxy : IDisposable
{
    void Commit();

    void Rollback();
}
