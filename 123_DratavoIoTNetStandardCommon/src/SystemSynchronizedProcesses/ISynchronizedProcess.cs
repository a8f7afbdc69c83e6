/*
 * Started-process handle exposing its id and a SQL connection, disposable synchronously or
 * asynchronously.
 */
using System;
using System.Data.SqlClient;

namespace Dratavo.IoT.NetStandardCommon.SystemSynchronizedProcesses
{
    public interface ISynchronizedProcess : IAsyncDisposable, IDisposable
    {
        string ProcessId { get; }
        SqlConnection QueryDbConnection { get; }
    }
}
