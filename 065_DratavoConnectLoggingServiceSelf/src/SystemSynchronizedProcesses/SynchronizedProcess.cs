using System;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Serilog;

namespace Dratavo.Connect.Common.SystemSynchronizedProcesses
{
    /// <summary>
    /// Owns both connections once it is started. The app lock lives in the open transaction on the
    /// lock connection, so the lock lasts until that connection is committed or closed.
    /// </summary>
    public class SynchronizedProcess : ISynchronizedProcess
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodInfo.GetCurrentMethod()!.DeclaringType!);

        public string ProcessId { get; }
        public SqlConnection QueryDbConnection { get; private set; }

        private SqlConnection? lockDbConnection;
        private bool disposed;
        private Func<ISynchronizedProcess, SqlConnection?, Task>? stopProcessCallback;

        public SynchronizedProcess(string processId, SqlConnection? lockDbConnection, SqlConnection? queryDbConnection, Func<ISynchronizedProcess, SqlConnection?, Task>? stopProcessCallback)
        {
            ProcessId = processId;
            this.lockDbConnection = lockDbConnection;
            QueryDbConnection = queryDbConnection;
            this.stopProcessCallback = stopProcessCallback;
        }

        public async ValueTask DisposeAsync()
        {
            await DisposeInternalAsync().ConfigureAwait(false);
        }

        private async Task DisposeInternalAsync()
        {
            // Disposing twice does nothing.
            if (disposed)
            {
                return;
            }

            try
            {
                if (stopProcessCallback != null)
                {
                    // The callback commits the lock transaction, so it has to run before the lock
                    // connection is disposed.
                    await stopProcessCallback.Invoke(this, lockDbConnection).ConfigureAwait(false);
                    stopProcessCallback = null;
                }
            }
            catch (Exception e)
            {
                // Errors are logged but the connections are still closed; closing the lock
                // connection also releases the lock.
                Log.Error(e, "Failed to call 'on stop process' callback ({S})", ProcessId);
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

            disposed = true;
            Log.Debug("Synchronized process {S} is finished", ProcessId);
        }
    }
}
