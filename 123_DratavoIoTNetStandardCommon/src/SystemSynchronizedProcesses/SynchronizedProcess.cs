/*
 * Holds a process id with a lock connection and a query connection and tears both down exactly
 * once. Sync or async disposal runs the stop callback with the lock connection, then disposes the
 * lock connection, then the query connection, and sets a flag so later calls return at once. The
 * synchronous Dispose blocks on the same async path through AsyncHelper.RunSync.
 */
using System;
using System.Data.SqlClient;
using System.Reflection;
using System.Threading.Tasks;
using log4net;
using Dratavo.IoT.Common;

namespace Dratavo.IoT.NetStandardCommon.SystemSynchronizedProcesses
{
    public class SynchronizedProcess : ISynchronizedProcess
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public string ProcessId { get; }

        /// <summary>
        /// Null after disposal; callers must not use it once the process is disposed.
        /// </summary>
        public SqlConnection QueryDbConnection { get; private set; }

        private SqlConnection lockDbConnection;

        /// <summary>
        /// Is called when processes can no longer run.
        /// For example, this can be while disposing this object or when major error occurs.
        /// </summary>
        private Func<ISynchronizedProcess, SqlConnection, Task> stopProcessCallback;

        /// <summary>
        /// Is set to true while Dispose
        /// </summary>
        private bool disposed;

        public SynchronizedProcess(
            string processId,
            SqlConnection lockDbConnection,
            SqlConnection queryDbConnection,
            Func<ISynchronizedProcess, SqlConnection, Task> stopProcessCallback)
        {
            ProcessId = processId;
            this.lockDbConnection = lockDbConnection;
            QueryDbConnection = queryDbConnection;
            this.stopProcessCallback = stopProcessCallback;
        }

        public async ValueTask DisposeAsync() => await DisposeInternalAsync().ConfigureAwait(false);

        public void Dispose() => AsyncHelper.RunSync(() => DisposeInternalAsync());

        private async Task DisposeInternalAsync()
        {
            if (disposed)
            {
                return;
            }

            try
            {
                if (stopProcessCallback != null)
                {
                    // The callback runs before the lock connection is disposed, because it is
                    // handed that connection.
                    await stopProcessCallback(this, lockDbConnection).ConfigureAwait(false);
                    // Cleared only after the callback completes, so a second pass could not invoke
                    // it again.
                    stopProcessCallback = null;
                }
            }
            catch (Exception e)
            {
                // A failing callback is logged and not rethrown, so both connections are still
                // disposed.
                Log.Error($"Failed to call 'on stop process' callback ({ProcessId})", e);
            }

            if (lockDbConnection != null)
            {
                lockDbConnection.Dispose();
                lockDbConnection = null;
            }

            if (QueryDbConnection != null)
            {
                QueryDbConnection.Dispose();
                QueryDbConnection = null;
            }

            // Set after cleanup, so a repeat call to either Dispose returns early.
            disposed = true;
            Log.Debug($"Synchronized process {ProcessId} is finished");
        }
    }
}
