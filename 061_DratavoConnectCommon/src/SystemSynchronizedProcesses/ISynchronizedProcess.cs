using Microsoft.Data.SqlClient;

namespace Dratavo.Connect.Common.SystemSynchronizedProcesses;

/// <summary>
/// Disposing the process ends it, so use await using to hold it only as long as needed.
/// </summary>
public interface ISynchronizedProcess : IAsyncDisposable
{
    /// <summary>
    /// The process ID
    /// </summary>
    string ProcessId { get; }

    /// <summary>
    /// Optional: DB connection for avoid additional SQLConnection creation in code
    /// </summary>
    SqlConnection QueryDbConnection { get; }
}
