/*
 * Attempts to start a process by id, optionally opening a query connection.
 */
using System.Threading.Tasks;

namespace Dratavo.IoT.NetStandardCommon.SystemSynchronizedProcesses
{
    public interface ISynchronizedProcessesDatabaseService
    {
        Task<ISynchronizedProcess> TryStartProcessAsync(string processId, bool openQueryConnection);
    }
}
