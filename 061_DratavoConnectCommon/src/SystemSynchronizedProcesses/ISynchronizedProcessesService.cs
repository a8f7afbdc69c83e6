namespace Dratavo.Connect.Common.SystemSynchronizedProcesses;

/// <summary>
/// Providing of syncronization proceses using Sql Table
/// </summary>
public interface ISynchronizedProcessesService
{
    /// <summary>
    /// Tries to start a process with the provided process ID and database name.
    /// </summary>
    /// <param name="processId">Process identifiers</param>
    /// <param name="openQueryConnection">If it's necessary to create SQL connection immediately after start</param>
    /// <param name="wait">Should be waited while process will be started (default: no, return null)</param>
    /// <returns>A task that represents the asynchronous operation, which returns an object of type <see cref="ISynchronizedProcess"/> if the process is successfully started, or null if the process could not be started.</returns>
    Task<ISynchronizedProcess?> TryStartProcessAsync(string processId, bool openQueryConnection, bool wait = false);
}
