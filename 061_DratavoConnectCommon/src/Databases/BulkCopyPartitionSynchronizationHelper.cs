using System.Data;
using Microsoft.Data.SqlClient;

namespace Dratavo.Connect.Common.Databases;

/// <summary>
/// Keeps bulk writes and partition maintenance (split, merge, truncate, re-index) of one set of
/// partitioned tables apart with a SQL Server application lock named by the lock id. Bulk writes
/// take it shared, so they run side by side; partition operations take it exclusive. The lock is
/// owned by the transaction, so it lasts until the transaction ends or the context is disposed.
/// </summary>
public static class BulkCopyPartitionSynchronizationHelper
{
    private const int LockTimeoutMs = 60_000;

    /// <summary>
    /// Takes the lock shared inside the caller's transaction; it is released when that transaction
    /// commits or rolls back.
    /// </summary>
    public static Task SynchronizePartitionOperationInTransactionAsync(string lockId, SqlConnection connection, SqlTransaction transaction)
        => GetAppLockAsync(lockId, connection, transaction, "Shared");

    /// <summary>
    /// Takes the lock exclusive (shared when asked) in the given transaction, or in a new one on the
    /// connection when none is given. Disposing the context releases the lock, and commits the
    /// transaction if the context began it.
    /// </summary>
    public static async Task<SynchronizationContext> SynchronizePartitionOperationTryReuseTransactionAsync(
        string lockId, SqlConnection connection, SqlTransaction transaction = null, bool shared = false)
    {
        var ownsTransaction = transaction == null;
        transaction ??= (SqlTransaction)await connection.BeginTransactionAsync().ConfigureAwait(false);
        try
        {
            await GetAppLockAsync(lockId, connection, transaction, shared ? "Shared" : "Exclusive").ConfigureAwait(false);
        }
        catch
        {
            if (ownsTransaction)
                await transaction.DisposeAsync().ConfigureAwait(false);
            throw;
        }
        return new SynchronizationContext(lockId, connection, transaction, ownsTransaction);
    }

    private static async Task GetAppLockAsync(string lockId, SqlConnection connection, SqlTransaction transaction, string lockMode)
    {
        const string query = @"
            DECLARE @result int;
            EXEC @result = sp_getapplock @Resource = @LockId, @LockMode = @LockMode, @LockOwner = 'Transaction', @LockTimeout = @Timeout;
            SELECT @result;";
        await using var cmd = new SqlCommand(query, connection, transaction);
        cmd.CommandTimeout = 0;
        cmd.Parameters.Add("@LockId", SqlDbType.NVarChar, 255).Value = lockId;
        cmd.Parameters.Add("@LockMode", SqlDbType.NVarChar, 32).Value = lockMode;
        cmd.Parameters.Add("@Timeout", SqlDbType.Int).Value = LockTimeoutMs;
        // 0 and 1 mean granted; negative values are timeout, cancel, deadlock or error.
        var result = Convert.ToInt32(await cmd.ExecuteScalarAsync().ConfigureAwait(false));
        if (result < 0)
            throw new TimeoutException($"Could not take the partition lock '{lockId}' ({lockMode}): sp_getapplock returned {result}");
    }

    public sealed class SynchronizationContext : IAsyncDisposable
    {
        private readonly string lockId;
        private readonly bool ownsTransaction;
        private bool disposed;

        internal SynchronizationContext(string lockId, SqlConnection connection, SqlTransaction transaction, bool ownsTransaction)
        {
            this.lockId = lockId;
            Connection = connection;
            Transaction = transaction;
            this.ownsTransaction = ownsTransaction;
        }

        public SqlConnection Connection { get; }

        public SqlTransaction Transaction { get; }

        public async ValueTask DisposeAsync()
        {
            if (disposed)
                return;
            disposed = true;
            if (ownsTransaction)
            {
                // Committing ends the transaction and with it the lock.
                await Transaction.CommitAsync().ConfigureAwait(false);
                await Transaction.DisposeAsync().ConfigureAwait(false);
                return;
            }
            await using var cmd = new SqlCommand("EXEC sp_releaseapplock @Resource = @LockId, @LockOwner = 'Transaction';", Connection, Transaction);
            cmd.Parameters.Add("@LockId", SqlDbType.NVarChar, 255).Value = lockId;
            await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
        }
    }
}
