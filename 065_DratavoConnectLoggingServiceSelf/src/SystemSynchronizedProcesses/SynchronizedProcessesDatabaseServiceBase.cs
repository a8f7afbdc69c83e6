/*
 * Lets one holder at a time run a named process by taking a SQL Server application lock owned by a
 * transaction left open on its own connection, and records the process status in the
 * SynchronizedProcesses table. TryStartProcessAsync opens a lock connection and a query connection
 * from CreateDbConnection. When the lock is granted, it hands them to a SynchronizedProcess along
 * with FinishProcessInternalAsync as the finish callback. That callback commits the transaction to
 * release the lock and then marks the row finished. Any failure before a successful start disposes
 * every connection opened so far, and the exception propagates.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Serilog;

namespace Dratavo.Connect.Common.SystemSynchronizedProcesses
{
    public abstract class SynchronizedProcessesDatabaseServiceBase : ISynchronizedProcessesDatabaseService
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodInfo.GetCurrentMethod()!.DeclaringType!);

        /// <summary>
        /// Supplies an unopened connection. It is called twice per start attempt and sometimes
        /// again at finish, and each connection is either disposed here or passed to
        /// SynchronizedProcess.
        /// </summary>
        protected abstract SqlConnection CreateDbConnection();

        public async Task<ISynchronizedProcess?> TryStartProcessAsync(string processId, bool openQueryConnection, bool wait = false)
        {
            // Stays false if any step throws or the lock is refused, which makes the finally block
            // dispose both connections.
            bool started = false;
            SqlConnection? sqlQueryConnection = null;
            SqlConnection? sqlLockConnection = null;
            try
            {
                sqlLockConnection = CreateDbConnection();
                await sqlLockConnection.OpenAsync().ConfigureAwait(false);

                sqlQueryConnection = CreateDbConnection();
                await sqlQueryConnection.OpenAsync().ConfigureAwait(false);

                var lockResult = await TrySetLockInternalAsync(sqlLockConnection, sqlQueryConnection, processId, wait).ConfigureAwait(false);

                // -1   DEADLOCK_VICTIM: The lock request was terminated as a deadlock victim.
                // -2   TIMEOUT: The lock request timed out.
                // -3   CANCELED: The lock request was canceled.
                // -999 PARAMETER_ERROR: Indicates a parameter validation, compatibility, or other call error.
                started = lockResult >= 0;

                if (started)
                {
                    // The query connection is handed over only when openQueryConnection is true.
                    // Otherwise the finally block disposes it, and the finish step opens its own.
                    return new SynchronizedProcess(processId, sqlLockConnection, openQueryConnection ? sqlQueryConnection : null, FinishProcessInternalAsync);
                }
            }
            finally
            {
                if (!started)
                {
                    sqlLockConnection?.Dispose();
                }

                // Both connections are kept only when the process started and the caller asked for
                // the query connection. When it started without that request, only the query
                // connection is disposed.
                if (!started || !openQueryConnection)
                {
                    sqlQueryConnection?.Dispose();
                }
            }

            // Reached when the lock is refused. For example, when another holder has it and wait
            // is false, the zero timeout makes sp_getapplock return a negative code at once.
            return null;
        }

        private async Task<int> TrySetLockInternalAsync(SqlConnection lockDbConnection, SqlConnection queryDbConnection, string processId, bool wait)
        {
            const int noResourceTimeoutImmediately = 0;
            const int noResourceTimeoutWaitForever = -1;
            // 0 gives up at once and -1 waits without limit.
            int resourceWaitToutMs = noResourceTimeoutImmediately;
            if (wait)
            {
                resourceWaitToutMs = noResourceTimeoutWaitForever;
            }

            // The transaction begun here is left open on the lock connection, and @LockOwner =
            // 'Transaction' ties the lock to it. The lock therefore lasts until
            // FinishProcessInternalAsync commits. If the batch reaches CATCH, nothing is selected,
            // so the scalar result is null and the cast below throws. That exception is logged and
            // rethrown.
            string cmdText =
                @"
                BEGIN TRANSACTION;
                BEGIN TRY 

                    DECLARE @result int;
                    EXEC @result = sp_getapplock @Resource = @ProcessId, @LockOwner = 'Transaction', @LockMode = 'Exclusive', @LockTimeout = @Timeout;
                    SELECT @result;

                END TRY  
                BEGIN CATCH  
                    ROLLBACK TRANSACTION;
                END CATCH";

            int lockCode;
            try
            {
                using (SqlCommand cmd = lockDbConnection.CreateCommand())
                {
                    cmd.CommandText = cmdText;
                    SqlParameter processIdParam = new SqlParameter
                    {
                        ParameterName = "@ProcessId",
                        SqlDbType = System.Data.SqlDbType.NVarChar,
                        Direction = System.Data.ParameterDirection.Input,
                        Value = processId
                    };

                    SqlParameter timeoutParam = new SqlParameter("@Timeout", System.Data.SqlDbType.Int) { Value = resourceWaitToutMs };
                    cmd.Parameters.Add(processIdParam);

                    cmd.Parameters.Add(timeoutParam);

                    var result = await cmd.ExecuteScalarAsync().ConfigureAwait(false);
                    lockCode = (int)result!;
                }

                Log.Debug("Lock for the process {ProcessId} was requested, result = {LockCode}", processId, lockCode);
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to establish an app lock ({ProcessId})", processId);
                throw;
            }

            // The status row is written on the second connection, outside the lock's open
            // transaction, so the write commits on its own instead of waiting for the process to
            // finish.
            if (lockCode >= 0)
            {
                // a lock has been set

                try
                {
                    // This is an upsert. An existing row is marked in progress with its finish
                    // time cleared, and a missing row is inserted.
                    await ExecuteNonQueryAsync(queryDbConnection, @"
	                IF EXISTS (SELECT 1 FROM [dbo].[SynchronizedProcesses] WHERE ProcessId = @ProcessId)
		                UPDATE [dbo].[SynchronizedProcesses]
		                SET InProgress = 1, LastStartTime = GETUTCDATE(), LastFInishTime = NULL
		                WHERE ProcessId = @ProcessId 
	                ELSE 
		                INSERT INTO [dbo].[SynchronizedProcesses] (ProcessId, InProgress, LastStartTime, LastFInishTime)
		                VALUES (@ProcessId, 1, GETUTCDATE(), NULL)        
            ", processId);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Failed to update process status ({ProcessId})", processId);
                    // The exception propagates, started stays false, and TryStartProcessAsync
                    // disposes both connections.
                    throw;
                }
            }

            return lockCode;
        }

        private async Task FinishProcessInternalAsync(ISynchronizedProcess process, SqlConnection lockDbConnection)
        {
            // Committing ends the transaction begun in TrySetLockInternalAsync, which releases the
            // transaction-owned app lock. If the commit fails, CATCH rolls back instead, which
            // ends the transaction as well.
            await ExecuteNonQueryAsync(lockDbConnection, @"
                BEGIN TRY  
                    COMMIT TRANSACTION;
                END TRY  
                BEGIN CATCH  
                    ROLLBACK TRANSACTION
                END CATCH").ConfigureAwait(false);

            Log.Debug("DB app lock released for processId ({ProcessProcessId})", process.ProcessId);

            // This is null when the caller did not ask for a query connection. In that case a
            // temporary one is opened and disposed in the finally block.
            SqlConnection? connection = process.QueryDbConnection;
            bool disposeQueryConnection = false;
            try
            {
                if (connection == null)
                {
                    connection = CreateDbConnection();
                    await connection.OpenAsync().ConfigureAwait(false);
                    disposeQueryConnection = true;
                }

                // Only an UPDATE, so if the row does not exist, no row changes.
                await ExecuteNonQueryAsync(connection, @"
                UPDATE[dbo].[SynchronizedProcesses]
                SET InProgress = 0, LastFinishTime = GETUTCDATE()
                WHERE ProcessId = @ProcessId
            ", process.ProcessId);
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to update synchronized process status ({ProcessProcessId})", process.ProcessId);
                throw;
            }
            finally
            {
                // The flag is set only after connection has been assigned and opened, so the
                // dispose below is called on that temporary connection.
                if (disposeQueryConnection)
                {
                    connection.Dispose();
                }
            }
        }

        private async Task ExecuteNonQueryAsync(SqlConnection connection, string query, string? processId = null)
        {
            using (SqlCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = query;
                // A null or empty processId adds no parameter. The COMMIT batch does not use one,
                // but a query that references @ProcessId would then fail at the server.
                if (!string.IsNullOrEmpty(processId))
                {
                    SqlParameter processIdParam = new SqlParameter
                    {
                        ParameterName = "@ProcessId",
                        SqlDbType = System.Data.SqlDbType.NVarChar,
                        Direction = System.Data.ParameterDirection.Input,
                        Value = processId
                    };

                    cmd.Parameters.Add(processIdParam);
                }

                await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
            }
        }
    }
}
