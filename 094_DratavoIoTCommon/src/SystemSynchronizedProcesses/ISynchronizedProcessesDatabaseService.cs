/*
 * Tries to start a process by id, optionally opening a query connection. wait defaults to false.
 */
using System.Threading.Tasks;

namespace Dratavo.IoT.Common.SystemSynchronizedProcesses;

public interface ISynchronizedProcessesDatabaseService
{
    Task<ISynchronizedProcess> TryStartProcessAsync(string processId, bool openQueryConnection, bool wait = false);
}
