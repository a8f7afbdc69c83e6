/*
 * A handle to a started synchronized process, exposing its id and a SQL query connection, and
 * disposed asynchronously.
 */
using System;
using Microsoft.Data.SqlClient;

namespace Dratavo.IoT.Common.SystemSynchronizedProcesses;

public interface ISynchronizedProcess : IAsyncDisposable
{
    string ProcessId { get; }
    SqlConnection QueryDbConnection { get; }
}
