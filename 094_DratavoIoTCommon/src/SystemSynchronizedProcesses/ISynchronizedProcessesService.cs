/*
 * Has the same TryStartProcessAsync signature as ISynchronizedProcessesDatabaseService: the
 * process id, whether to open a query connection, and wait, defaulting to false.
 */
using System.Threading.Tasks;

namespace Dratavo.IoT.Common.SystemSynchronizedProcesses;

public interface ISynchronizedProcessesService
{
    Task<ISynchronizedProcess> TryStartProcessAsync(string processId, bool openQueryConnection, bool wait = false);
}
