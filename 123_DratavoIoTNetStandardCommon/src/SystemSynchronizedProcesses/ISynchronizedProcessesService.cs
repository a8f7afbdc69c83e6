using System.Threading.Tasks;

namespace Dratavo.IoT.NetStandardCommon.SystemSynchronizedProcesses
{
    public interface ISynchronizedProcessesService
    {
        /// <summary>
        /// This method attempts to start a process with the specified <paramref name="processId"/> by
        /// advising for a synchronization mutex in the database.
        /// </summary>
        Task<ISynchronizedProcess> TryStartProcessAsync(string processId, bool openQueryConnection);
    }
}
